// Stand-in for ServiceStack's service base class and route attribute.
using System;

namespace ServiceStack
{
    /// <summary>
    /// Base of the classes whose public Any/Get/Post/Put/Delete methods serve request types.
    /// </summary>
    public abstract class Service
    {
    }

    /// <summary>
    /// A path of a request type, with {Property} placeholders filled from the path, and the
    /// verbs (comma separated; none means all) it answers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public string Path { get; set; }
        public string Verbs { get; set; }

        public RouteAttribute(string path)
            : this(path, null)
        {
        }

        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }
    }
}
