/*
 * Web API model binder that picks the concrete type to deserialize from the "$type" property in
 * the JSON body.
 */
using System.IO;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using Newtonsoft.Json.Linq;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Web.Infrastructure
{
    public class JsonDerivedBinder<T> : IModelBinder
    {
        readonly Assembly _assembly = typeof (T).Assembly;

        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            // A non-JSON or missing content type returns false and leaves the model unbound.
            if (!CaseInsensitive.AreEqual(actionContext.Request.Content.Headers.ContentType?.MediaType, "application/json"))
                return false;

            // Blocks on .Result to read the whole body synchronously before parsing.
            using (var stream = actionContext.Request.Content.ReadAsStreamAsync().Result)
            using (var reader = new StreamReader(stream))
            {
                var content = reader.ReadToEnd();
                bindingContext.Model = Parse(content);
            }

            return true;
        }

        internal T Parse(string bodyText)
        {
            var json = JObject.Parse(bodyText);
            var name = json["$type"].Value<string>();
            // The name is looked up only in T's assembly. If the resolved type is not assignable
            // to T, the cast below throws InvalidCastException.
            var type = _assembly.GetTypeByName(name);
            return (T)json.ToObject(type);
        }
    }
}
