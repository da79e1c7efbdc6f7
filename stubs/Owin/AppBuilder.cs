// Stands in for the Owin package (IAppBuilder) and Katana's app builder: a pipeline of OwinMiddleware.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Shared values of the app (e.g. the OAuth token store).</summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware type; it is made with (next, args...).</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) => app.Use(typeof(T), args);
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> _middlewares = new List<Tuple<Type, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("Only OwinMiddleware types can be used: " + middleware);
            _middlewares.Add(Tuple.Create(type, args));
            return this;
        }

        /// <summary>Chains the middlewares in the order they were added; the end of the chain answers 404.</summary>
        public OwinMiddleware Build()
        {
            OwinMiddleware next = new NotFoundEnd();
            for (int i = _middlewares.Count - 1; i >= 0; i--)
            {
                var args = new object[_middlewares[i].Item2.Length + 1];
                args[0] = next;
                _middlewares[i].Item2.CopyTo(args, 1);
                next = (OwinMiddleware)Activator.CreateInstance(_middlewares[i].Item1, args);
            }
            return next;
        }

        private class NotFoundEnd : OwinMiddleware
        {
            public NotFoundEnd() : base(null) { }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}
