// Stand-in for ServiceStack's self host: Init collects the routes of the services in the given
// assemblies, Start serves them over HttpListener on the given URL prefix (e.g.
// "http://*:1337/"); the answer is the service method's result as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ServiceStack
{
    public abstract class ServiceStackHost : IDisposable
    {
        private static readonly string[] ServiceMethodNames = { "Any", "Get", "Post", "Put", "Delete" };

        private readonly Assembly[] _assemblies;
        private readonly List<RouteInfo> _routes = new List<RouteInfo>();
        private HttpListener _listener;

        public string ServiceName { get; private set; }

        protected ServiceStackHost(string serviceName, params Assembly[] assembliesWithServices)
        {
            ServiceName = serviceName;
            _assemblies = assembliesWithServices;
        }

        public abstract void Configure(Funq.Container container);

        /// <summary>
        /// Configures the host and collects the routes of every service method.
        /// </summary>
        public ServiceStackHost Init()
        {
            Configure(new Funq.Container());
            foreach (Type serviceType in _assemblies.SelectMany(GetLoadableTypes).Where(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract))
            {
                foreach (MethodInfo method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (!ServiceMethodNames.Contains(method.Name) || parameters.Length != 1)
                    {
                        continue;
                    }
                    Type requestType = parameters[0].ParameterType;
                    foreach (RouteAttribute route in requestType.GetCustomAttributes(typeof(RouteAttribute), true))
                    {
                        _routes.Add(new RouteInfo(route, requestType, serviceType, method));
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// The types of the assembly that can be loaded here.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Listens on the URL prefix and answers the requests in the background.
        /// </summary>
        public ServiceStackHost Start(string urlBase)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(urlBase);
            _listener.Start();
            Task.Run(() => Listen(_listener));
            return this;
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body = null;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                Dictionary<string, string> values = null;
                RouteInfo route = _routes.FirstOrDefault(r => r.AllowsVerb(context.Request.HttpMethod) && (values = r.Match(path)) != null);
                if (route == null)
                {
                    status = 404;
                    body = JsonConvert.SerializeObject(new { Message = "No route for " + context.Request.HttpMethod + " " + path });
                }
                else
                {
                    foreach (string key in context.Request.QueryString.AllKeys.Where(k => k != null))
                    {
                        values[key] = context.Request.QueryString[key];
                    }
                    object result = route.Method.Invoke(Activator.CreateInstance(route.ServiceType), new[] { route.CreateRequest(values) });
                    if (result == null)
                    {
                        status = 204;
                    }
                    else
                    {
                        body = JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception ex)
            {
                status = 500;
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                body = JsonConvert.SerializeObject(new { Message = inner.Message });
            }
            context.Response.StatusCode = status;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        /// <summary>
        /// One path of a request type and the service method that serves it.
        /// </summary>
        private class RouteInfo
        {
            private readonly string[] _segments;
            private readonly string[] _verbs;

            public Type RequestType { get; private set; }
            public Type ServiceType { get; private set; }
            public MethodInfo Method { get; private set; }

            public RouteInfo(RouteAttribute route, Type requestType, Type serviceType, MethodInfo method)
            {
                _segments = route.Path.Trim('/').Split('/');
                _verbs = string.IsNullOrEmpty(route.Verbs) ? new string[0] : route.Verbs.Split(',').Select(v => v.Trim().ToUpperInvariant()).ToArray();
                RequestType = requestType;
                ServiceType = serviceType;
                Method = method;
            }

            public bool AllowsVerb(string verb)
            {
                return _verbs.Length == 0 || _verbs.Contains(verb.ToUpperInvariant());
            }

            /// <summary>
            /// The placeholder values when the path fits the route (literal parts compared
            /// ignoring case); null otherwise.
            /// </summary>
            public Dictionary<string, string> Match(string path)
            {
                string[] parts = path.Trim('/').Split('/');
                if (parts.Length != _segments.Length)
                {
                    return null;
                }
                Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < parts.Length; i++)
                {
                    string segment = _segments[i];
                    string part = Uri.UnescapeDataString(parts[i]);
                    if (segment.StartsWith("{") && segment.EndsWith("}"))
                    {
                        values[segment.Substring(1, segment.Length - 2)] = part;
                    }
                    else if (!string.Equals(segment, part, StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }
                }
                return values;
            }

            /// <summary>
            /// A request object with its properties set from the values (invariant culture).
            /// </summary>
            public object CreateRequest(Dictionary<string, string> values)
            {
                object request = Activator.CreateInstance(RequestType);
                foreach (KeyValuePair<string, string> value in values)
                {
                    PropertyInfo property = RequestType.GetProperty(value.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property != null && property.CanWrite)
                    {
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        object converted = type.IsEnum ? Enum.Parse(type, value.Value, true) : Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture);
                        property.SetValue(request, converted);
                    }
                }
                return request;
            }
        }
    }

    /// <summary>
    /// A host serving the services of the given assemblies itself, over HttpListener.
    /// </summary>
    public abstract class AppSelfHostBase : ServiceStackHost
    {
        protected AppSelfHostBase(string serviceName, params Assembly[] assembliesWithServices)
            : base(serviceName, assembliesWithServices)
        {
        }
    }
}
