// Stand-in for ServiceStack, which no package serves. This file: the base class of the services and
// the [Route] attribute of the request classes, as the program's API declares them. See
// ServiceStackHost.cs for what the stand-in serves and what it leaves out.
using System;

namespace ServiceStack
{
    /// <summary>
    /// Base class of a service. The host creates one instance per request and calls its public
    /// method named after the HTTP verb (Get, Post, ...) or Any, whose one parameter has the type
    /// of the request.
    /// </summary>
    public abstract class Service
    {
    }

    /// <summary>
    /// Path template under which a request class is served, e.g. "/instrument/{ModelKey}/{SN}".
    /// A whole segment in braces is bound to the request's property of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class RouteAttribute : Attribute
    {
        /// <summary>
        /// A route for the given path and HTTP verbs (comma separated, e.g. "GET,POST"; null or
        /// empty for every verb).
        /// </summary>
        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        /// <summary>
        /// Path template, relative to the URL the host listens on.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// HTTP verbs the route answers, comma separated; null or empty for all.
        /// </summary>
        public string Verbs { get; }
    }
}
