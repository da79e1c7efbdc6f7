// Stand-in for Mail.dll's template engine (Limilabs.Mail.Templates.Template), our own small language:
//   {{Name}} or {{Arm.MachineName}}  a value (null gives nothing); {{Name:html}} the value HTML-escaped;
//   {{.}}  the current item of a loop;
//   {{#if Name}}...{{else}}...{{/if}}  true, a non-empty string or list, or any other non-null value;
//   {{#each Name}}...{{/each}}  once per item; names are looked up in the item, then in the outer data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Limilabs.Mail.Templates
{
    public class Template
    {
        private static readonly Regex _tag = new Regex(
            @"^\{\{\s*(?:(#if|#each)\s+([\w.]+)|(/if|/each|else)|([\w.]+)(:html)?)\s*\}\}$");

        private readonly Action<StringBuilder, Scope> _root;
        private readonly object _data;

        private Template(Action<StringBuilder, Scope> root, object data)
        {
            _root = root;
            _data = data;
        }

        /// <summary>
        /// Parses the text; throws FormatException on a malformed or unbalanced tag.
        /// </summary>
        public static Template Create(string text)
        {
            var tokens = new Queue<string>(Regex.Split(text, @"(\{\{.*?\}\})"));
            var root = Parse(tokens, out var end);
            Expect(end, null);
            return new Template(root, null);
        }

        /// <summary>
        /// The same template bound to the data, leaving this one as it is.
        /// </summary>
        public Template DataFrom(object data)
        {
            return new Template(_root, data);
        }

        public string Render()
        {
            var output = new StringBuilder();
            _root(output, new Scope(_data, null));
            return output.ToString();
        }

        private static Action<StringBuilder, Scope> Parse(Queue<string> tokens, out string end)
        {
            var parts = new List<Action<StringBuilder, Scope>>();
            end = null;
            while (tokens.Count > 0 && end == null)
            {
                var token = tokens.Dequeue();
                if (!token.StartsWith("{{"))
                {
                    parts.Add((o, s) => o.Append(token));
                    continue;
                }

                var tag = _tag.Match(token);
                if (!tag.Success)
                {
                    throw new FormatException("Bad template tag " + token);
                }

                var path = tag.Groups[2].Value;
                if (tag.Groups[3].Success)
                {
                    end = tag.Groups[3].Value;
                }
                else if (tag.Groups[1].Value == "#if")
                {
                    var then = Parse(tokens, out var e);
                    Action<StringBuilder, Scope> otherwise = (o, s) => { };
                    if (e == "else")
                    {
                        otherwise = Parse(tokens, out e);
                    }
                    Expect(e, "/if");
                    parts.Add((o, s) => (IsTrue(Find(s, path)) ? then : otherwise)(o, s));
                }
                else if (tag.Groups[1].Value == "#each")
                {
                    var body = Parse(tokens, out var e);
                    Expect(e, "/each");
                    parts.Add((o, s) =>
                    {
                        foreach (var item in (IEnumerable)Find(s, path) ?? new object[0])
                        {
                            body(o, new Scope(item, s));
                        }
                    });
                }
                else
                {
                    var value = tag.Groups[4].Value;
                    var html = tag.Groups[5].Success;
                    parts.Add((o, s) =>
                    {
                        var text = Convert.ToString(Find(s, value));
                        o.Append(html ? WebUtility.HtmlEncode(text) : text);
                    });
                }
            }
            return (o, s) => parts.ForEach(part => part(o, s));
        }

        private static void Expect(string end, string expected)
        {
            if (end != expected)
            {
                throw new FormatException("Template expected " + (expected ?? "end") + " but found " + (end ?? "end") + ".");
            }
        }

        private static bool IsTrue(object value)
        {
            return value is bool b ? b
                : value is string s ? s.Length > 0
                : value is IEnumerable e ? e.Cast<object>().Any()
                : value != null;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name the data does not have.
        /// </summary>
        private static object Find(Scope scope, string path)
        {
            if (path == ".")
            {
                return scope.Item;
            }

            var names = path.Split('.');
            while (scope.Outer != null && scope.Item?.GetType().GetProperty(names[0]) == null)
            {
                scope = scope.Outer;
            }

            var value = scope.Item;
            foreach (var name in names)
            {
                if (value == null)
                {
                    return null;
                }
                var property = value.GetType().GetProperty(name)
                    ?? throw new KeyNotFoundException("Template data has no '" + path + "'.");
                value = property.GetValue(value, null);
            }
            return value;
        }

        private class Scope
        {
            public Scope(object item, Scope outer)
            {
                Item = item;
                Outer = outer;
            }

            public object Item { get; }
            public Scope Outer { get; }
        }
    }
}
