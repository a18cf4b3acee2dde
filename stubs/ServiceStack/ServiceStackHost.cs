// Stand-in for ServiceStack's self-hosted service host, which no package serves. It really serves
// the routes: Init finds the Service subclasses and the [Route] request classes in the given
// assemblies; Start listens with System.Net.HttpListener on the given URL (e.g. "http://*:1337/"),
// matches the request path against the route templates (literal segments before placeholders),
// binds each {Placeholder} segment to the request's property of that name, calls the service's
// method for the verb (Get, Post, ...) or Any, and writes the result as JSON (Newtonsoft, enums as
// names); a null result gives 204, an unknown path 404, a wrong verb 405, a placeholder that does
// not convert 400, an exception in the service 500. It does not read query strings or request
// bodies, offers no other formats, plugins, authentication or IoC, and serves no metadata pages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ServiceStack
{
    /// <summary>
    /// Host of the services: finds them at Init, serves them over HTTP from Start until Dispose.
    /// </summary>
    public abstract class ServiceStackHost : IDisposable
    {
        private readonly string _serviceName;
        private readonly Assembly[] _assemblies;
        private readonly List<Route> _routes = new List<Route>();
        private readonly Dictionary<Type, List<MethodInfo>> _handlers = new Dictionary<Type, List<MethodInfo>>();
        private readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings();
        private HttpListener _listener;
        private string _basePath = "/";

        /// <summary>
        /// A host for the services in the given assemblies.
        /// </summary>
        protected ServiceStackHost(string serviceName, params Assembly[] assembliesWithServices)
        {
            _serviceName = serviceName;
            _assemblies = assembliesWithServices ?? new Assembly[0];
            _jsonSettings.Converters.Add(new StringEnumConverter());
        }

        /// <summary>
        /// Called by Init before the services are looked up.
        /// </summary>
        public abstract void Configure(Funq.Container container);

        /// <summary>
        /// Configures the host and collects the services' request methods and the routes of their
        /// request classes.
        /// </summary>
        public virtual ServiceStackHost Init()
        {
            Configure(new Funq.Container());

            foreach (Type type in _assemblies.SelectMany(LoadableTypes).Where(IsLoadable))
            {
                if (typeof(Service).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length == 1 && method.DeclaringType != typeof(object))
                        {
                            Type requestType = parameters[0].ParameterType;
                            if (!_handlers.TryGetValue(requestType, out List<MethodInfo> methods))
                            {
                                methods = new List<MethodInfo>();
                                _handlers[requestType] = methods;
                            }
                            methods.Add(method);
                        }
                    }
                }

                foreach (RouteAttribute route in type.GetCustomAttributes(typeof(RouteAttribute), false))
                {
                    _routes.Add(new Route(route, type));
                }
            }

            return this;
        }

        /// <summary>
        /// Starts listening on urlBase (an HttpListener prefix such as "http://*:1337/"); the
        /// route paths are relative to its path.
        /// </summary>
        public virtual ServiceStackHost Start(string urlBase)
        {
            string prefix = urlBase.EndsWith("/") ? urlBase : urlBase + "/";
            int hostStart = prefix.IndexOf("://", StringComparison.Ordinal);
            _basePath = prefix.Substring(prefix.IndexOf('/', hostStart < 0 ? 0 : hostStart + 3));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            _listener = listener;

            Thread thread = new Thread(() => Listen(listener)) { IsBackground = true, Name = _serviceName };
            thread.Start();
            return this;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public virtual void Dispose()
        {
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Close();
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types whose base cannot be loaded (e.g. views where WPF is absent) serve nothing.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// False for a type that cannot be loaded, e.g. one with a field of a view type where WPF
        /// is absent; such a type serves nothing.
        /// </summary>
        private static bool IsLoadable(Type type)
        {
            try
            {
                typeof(Service).IsAssignableFrom(type);
                type.GetCustomAttributes(typeof(RouteAttribute), false);
                return true;
            }
            catch (Exception e) when (e is TypeLoadException || e is System.IO.IOException)
            {
                return false;
            }
        }

        private void Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Closed by Dispose.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            object body;
            try
            {
                status = Serve(context.Request, out body);
            }
            catch (Exception e)
            {
                status = 500;
                body = Error(e.GetType().Name, e.Message);
            }

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = status;
                if (status != 204)
                {
                    byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, _jsonSettings));
                    response.ContentType = "application/json; charset=utf-8";
                    response.ContentLength64 = data.Length;
                    response.OutputStream.Write(data, 0, data.Length);
                }
                response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private int Serve(HttpListenerRequest httpRequest, out object body)
        {
            string path = httpRequest.Url.AbsolutePath;
            if (path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(_basePath.Length);
            }
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(Uri.UnescapeDataString)
                                    .ToArray();

            List<Route> matching = _routes.Where(r => r.Matches(segments))
                                          .OrderByDescending(r => r.LiteralCount)
                                          .ToList();
            if (matching.Count == 0)
            {
                body = Error("NotFound", "No route for " + httpRequest.Url.AbsolutePath);
                return 404;
            }

            string verb = httpRequest.HttpMethod;
            Route route = matching.FirstOrDefault(r => r.Allows(verb));
            MethodInfo method = route == null ? null : FindHandler(route.RequestType, verb);
            if (method == null)
            {
                body = Error("MethodNotAllowed", verb + " is not served for " + httpRequest.Url.AbsolutePath);
                return 405;
            }

            object request = Activator.CreateInstance(route.RequestType);
            foreach (KeyValuePair<string, string> value in route.Bind(segments))
            {
                PropertyInfo property = route.RequestType.GetProperty(value.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }
                try
                {
                    property.SetValue(request, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.Value));
                }
                catch (Exception e)
                {
                    body = Error("BadRequest", value.Key + ": " + (e.InnerException ?? e).Message);
                    return 400;
                }
            }

            object service = Activator.CreateInstance(method.DeclaringType);
            try
            {
                body = method.Invoke(service, new[] { request });
            }
            catch (TargetInvocationException e)
            {
                body = Error(e.InnerException.GetType().Name, e.InnerException.Message);
                return 500;
            }
            finally
            {
                (service as IDisposable)?.Dispose();
            }

            return body == null ? 204 : 200;
        }

        private MethodInfo FindHandler(Type requestType, string verb)
        {
            if (!_handlers.TryGetValue(requestType, out List<MethodInfo> methods))
            {
                return null;
            }
            return methods.FirstOrDefault(m => string.Equals(m.Name, verb, StringComparison.OrdinalIgnoreCase))
                   ?? methods.FirstOrDefault(m => m.Name == "Any");
        }

        private static object Error(string errorCode, string message)
        {
            return new { ErrorCode = errorCode, Message = message };
        }

        /// <summary>
        /// One route template of a request class.
        /// </summary>
        private class Route
        {
            private readonly string[] _segments;
            private readonly string[] _verbs;

            public Route(RouteAttribute attribute, Type requestType)
            {
                RequestType = requestType;
                _segments = (attribute.Path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                _verbs = (attribute.Verbs ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                LiteralCount = _segments.Count(s => !IsPlaceholder(s));
            }

            public Type RequestType { get; }

            public int LiteralCount { get; }

            public bool Matches(string[] segments)
            {
                if (segments.Length != _segments.Length)
                {
                    return false;
                }
                for (int i = 0; i < segments.Length; i++)
                {
                    if (!IsPlaceholder(_segments[i]) && !string.Equals(_segments[i], segments[i], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }

            public bool Allows(string verb)
            {
                return _verbs.Length == 0 || _verbs.Any(v => string.Equals(v, verb, StringComparison.OrdinalIgnoreCase));
            }

            public IEnumerable<KeyValuePair<string, string>> Bind(string[] segments)
            {
                for (int i = 0; i < _segments.Length; i++)
                {
                    if (IsPlaceholder(_segments[i]))
                    {
                        yield return new KeyValuePair<string, string>(_segments[i].Substring(1, _segments[i].Length - 2), segments[i]);
                    }
                }
            }

            private static bool IsPlaceholder(string segment)
            {
                return segment.Length > 2 && segment[0] == '{' && segment[segment.Length - 1] == '}';
            }
        }
    }

    /// <summary>
    /// Host that serves the services itself, over HttpListener.
    /// </summary>
    public abstract class AppSelfHostBase : ServiceStackHost
    {
        /// <summary>
        /// A self-host for the services in the given assemblies.
        /// </summary>
        protected AppSelfHostBase(string serviceName, params Assembly[] assembliesWithServices)
            : base(serviceName, assembliesWithServices)
        {
        }
    }
}
