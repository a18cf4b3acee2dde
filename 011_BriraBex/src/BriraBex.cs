/*
 * Provides a small REST client layer over RestSharp, JSON lookup helpers and request DTOs for an
 * API whose payloads carry equipment channel and data point fields. JsonAccess parses a JSON
 * string once and then walks it by key paths such as "Subs|sub3|#1", where segments carrying a
 * number prefix become array indices. RESTBase builds URLs from server, command and argument
 * pieces, and turns responses into strings, JsonAccess or JObject. The GET, POST, PUT and DELETE
 * subclasses each build a base Url from server and command, and send one request per call on a
 * fresh RestClient, echoing the response body to the console. Operations that can fail append a
 * "Type.Method(): message" string to a caller-owned errors list passed by ref and return null or
 * false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BriraBex.Command;
using BriraBex.Custom;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BriraBex
{
    /// <summary>
    /// Holds one parsed JSON object and its source text. SetJsonString must succeed before any
    /// GetValue call, because every lookup starts from JsonObject; a lookup through a null
    /// JsonObject fails inside its try, is logged, and returns null.
    /// </summary>
    public class JsonAccess
    {
        public JObject JsonObject { get; private set; }

        public string JsonString { get; private set; }

        /// <summary>
        /// Parse runs before either assignment, so a parse failure leaves JsonObject and JsonString
        /// at their previous values (null on a fresh instance), records the message in errors and
        /// returns false.
        /// </summary>
        public bool SetJsonString(string jsonString, ref List<string> errors)
        {
            var ret = true;
            try
            {
                JsonObject = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
                JsonString = jsonString;
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Convenience overload using "#" as the marker for array-index segments.
        /// </summary>
        public object GetValue(string keys, char delimiter, ref List<string> errors)
        {
            return GetValue(keys, delimiter, "#", ref errors);
        }

        /// <summary>
        /// Splits a delimited path into string keys and integer indices, then delegates to the
        /// List&lt;object&gt; overload. A segment counts as an index when it contains numPrefix
        /// anywhere, because the pattern is unanchored and \d* also matches zero digits; the prefix
        /// is removed and the rest must parse as an int. Example: "Subs|sub3|#1" with '|' and "#"
        /// becomes ["Subs", "sub3", 1]. A bare "#" leaves an empty string, so int.Parse throws, the
        /// error is logged and null is returned. numPrefix is used as a regex pattern, so
        /// metacharacters in it are not literal.
        /// </summary>
        public object GetValue(string keys, char delimiter, string numPrefix, ref List<string> errors)
        {
            object ret = null;
            try
            {
                var key = keys.Split(delimiter).ToList();
                List<object> objectValues = new List<object>();
                foreach (var itemKey in key)
                {
                    Regex regex = new Regex(numPrefix + "\\d*");
                    if (regex.Match(itemKey).Success)
                    {
                        objectValues.Add(int.Parse(itemKey.Replace(numPrefix, "")));
                    }
                    else
                    {
                        objectValues.Add(itemKey);
                    }
                }
                ret = GetValue(objectValues, ref errors);
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Walks the token tree one key at a time using JToken's indexer: string keys select object
        /// properties and int keys select array elements. A missing final property leaves value
        /// null and returns null without an error; a missing intermediate key makes the next step
        /// index into null, which lands in the catch. The leaf goes through an explicit string
        /// cast, so only scalar values come back; an array or object leaf fails the conversion and
        /// is logged, as does an empty key list, which reaches the cast with the whole object.
        /// Example: ["Drives", 0] on the DoTest sample yields "DVD read/writer".
        /// </summary>
        public object GetValue(List<object> keys, ref List<string> errors)
        {
            object ret = null;
            try
            {
                JToken value = JsonObject;
                foreach (var itemKey in keys)
                {
                    value = value[itemKey];
                }
                if (value != null)
                {
                    ret = (string)value;
                }
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns the raw top-level token for key without converting it. Arrays and objects come
        /// back as JArray or JObject, as with "Drives" in DoTest, and a missing key gives null with
        /// no error. Only top-level properties are reachable here; nested values need a path
        /// overload.
        /// </summary>
        public object GetValue(string key, ref List<string> errors)
        {
            object ret = null;
            try
            {
                ret = JsonObject[key];
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }
    }

    public class BriraBex
    {
        /// <summary>
        /// Smoke test. It resolves several paths against an inline JSON sample, then runs each
        /// command class's DoTest against one API server. All steps share one errors list, which is
        /// printed only at the end, so failures recorded in the list do not halt the sequence.
        /// </summary>
        public static void DoTest()
        {
            Console.WriteLine(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): START");
            List<string> errors = new List<string>();
            // The verbatim string mixes single- and double-quoted names; Json.NET's parser accepts
            // both quote styles.
            var jsonString = @"   {
                                'CPU': 'Intel',
                                'Drives': [
                                    'DVD read/writer',
                                    '500 gigabyte hard drive'
                                ],
                                'Subs': {
                                    'sub1': 'SUB1',
                                    'sub2': 'SUB2',
                                    ""sub3"": [""SUB3_1"",""SUB3_2"",""SUB_3""],
                                }
                            }";
            {
                var jsonHandler = new JsonAccess();
                // Lookups run only after a successful parse. Each line exercises a different
                // overload: a top-level token, an explicit index list, and delimited paths with an
                // explicit or default prefix.
                if (jsonHandler.SetJsonString(jsonString, ref errors))
                {
                    var vCPU = jsonHandler.GetValue("CPU", ref errors);
                    var vDrives = jsonHandler.GetValue("Drives", ref errors);
                    var vDrive1 = jsonHandler.GetValue(new List<object>() { "Drives", 0 }, ref errors);
                    var vDrive2 = jsonHandler.GetValue("Drives|#1", '|', "#", ref errors);
                    var vSubs1 = jsonHandler.GetValue("Subs|sub1", '|', ref errors);
                    var vSubs2 = jsonHandler.GetValue("Subs|sub2", '|', ref errors);
                    // Resolves to "SUB3_2", because index 1 is the second element of the sub3
                    // array.
                    var vSubs3_1 = jsonHandler.GetValue("Subs|sub3|#1", '|', "#", ref errors);
                }
            }

            var apiServer = "http://server.example:5000/";
            Connection.IsAvailable(apiServer, ref errors);
            GETEquipment.DoTest(apiServer, ref errors);
            POSTEquipment.DoTest(apiServer, ref errors);
            PUTEquipment.DoTest(apiServer, ref errors);
            GETDataPoints.DoTest(apiServer, ref errors);
            GETEquipmentFamilies.DoTest(apiServer, ref errors);
            GETManufacturers.DoTest(apiServer, ref errors);
            GETEquipmentModels.DoTest(apiServer, ref errors);
            GETEquipmentChannelTypes.DoTest(apiServer, ref errors);
            GETEquipmentChannelCoeffs.DoTest(apiServer, ref errors);

            if (errors.Count > 0)
            {
                Console.WriteLine(string.Join(Environment.NewLine, errors));
            }
            Console.WriteLine(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): FINISHED");
        }
    }

    /// <summary>
    /// Issues GET requests. Url is the bare resource address (server plus command, no argument).
    /// Each SendRequest overload builds a fresh URL per call, optionally replacing the instance's
    /// server and/or command, and all of them funnel into SendRequestUrl. Overloads taking an int
    /// append "/{id}"; overloads taking a string append the argument exactly as given, so it must
    /// carry its own "/" or "?" separator.
    /// </summary>
    public class GET : RESTBase
    {
        public string Url { get; private set; }

        public enum ArgTypeE
        {
            Filter,
            Exact
        }

        /// <summary>
        /// The base constructor sets MethodMode to GET. Url comes from ToUrl, so a command that
        /// already is a full URL replaces the server. Example: server "srv/" and command
        /// "/Equipment" give "srv/Equipment".
        /// </summary>
        public GET(string apiServer, string command) : base(Method.GET, apiServer, command)
        {
            Url = ToUrl(ApiServer, this.Command, "");
        }

        /// <summary>
        /// Uses the instance's server and command; id 7 gives "srv/Equipment/7" for the example
        /// above.
        /// </summary>
        public IRestResponse SendRequest(int id, ref List<string> errors)
        {
            var url = ToUrl(ApiServer, this.Command, string.Format("/{0}", id));
            return SendRequestUrl(url, ref errors);
        }
        /// <summary>
        /// Keeps the instance's server but targets another command; a command that IsUrl accepts is
        /// used whole.
        /// </summary>
        public IRestResponse SendRequest(string command, int id, ref List<string> errors)
        {
            var url = ToUrl(ApiServer, command, string.Format("/{0}", id));
            return SendRequestUrl(url, ref errors);
        }
        public IRestResponse SendRequest(string apiServer, string command, int id, ref List<string> errors)
        {
            var url = ToUrl(apiServer, command, string.Format("/{0}", id));
            return SendRequestUrl(url, ref errors);
        }

        /// <summary>
        /// The argument is appended verbatim; for example, "?name=x" gives "srv/Equipment?name=x".
        /// </summary>
        public IRestResponse SendRequest(string argument, ref List<string> errors)
        {
            var url = ToUrl(ApiServer, this.Command, argument);
            return SendRequestUrl(url, ref errors);
        }
        public IRestResponse SendRequest(string command, string argument, ref List<string> errors)
        {
            var url = ToUrl(ApiServer, command, argument);
            return SendRequestUrl(url, ref errors);
        }
        public IRestResponse SendRequest(string apiServer, string command, string argument, ref List<string> errors)
        {
            var url = ToUrl(apiServer, command, argument);
            return SendRequestUrl(url, ref errors);
        }

        /// <summary>
        /// Creates a new RestClient per call, executes a GET with no body, echoes the response
        /// content and returns the response. Null is returned only when an exception is caught.
        /// RestSharp's Execute normally reports HTTP and network failures through the returned
        /// response (status fields, ErrorException) rather than throwing, so callers must inspect
        /// the response as well as errors.
        /// </summary>
        public IRestResponse SendRequestUrl(string url, ref List<string> errors)
        {
            IRestResponse ret = null;
            try
            {
                var client = new RestClient(url);
                client.Timeout = -1;
                var request = new RestRequest(RestSharp.Method.GET);
                ret = client.Execute(request);
                Console.WriteLine(ret.Content);
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }
    }

    /// <summary>
    /// Sends JSON bodies to the fixed Url (server plus command, no id). The overloads differ in
    /// serialization. The object-only overload uses the runtime type and drops null properties, so
    /// unset nullable DTO fields are omitted. The Type overload uses default settings, which write
    /// nulls as JSON null.
    /// </summary>
    public class POST : RESTBase
    {
        public string Url { get; private set; }

        public POST(string apiServer, string command) : base(Method.POST, apiServer, command)
        {
            Url = ToUrl(ApiServer, this.Command, "");
        }

        /// <summary>
        /// jsonObject must not be null: GetType runs outside any try, so a null throws to the
        /// caller instead of being recorded in errors.
        /// </summary>
        public IRestResponse SendRequest(Object jsonObject, ref List<string> errors)
        {
            return SendRequest(
                JsonConvert.SerializeObject(
                    jsonObject,
                    jsonObject.GetType(),
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }), ref errors);
        }
        public IRestResponse SendRequest(Object jsonObject, Type type, ref List<string> errors)
        {
            return SendRequest(JsonConvert.SerializeObject(jsonObject, type, null), ref errors);
        }
        /// <summary>
        /// Posts the string unchanged as an application/json body; it is not validated as JSON
        /// here. The content type is set both as a header and as the body parameter's name.
        /// </summary>
        public IRestResponse SendRequest(string dataAsJsonString, ref List<string> errors)
        {
            IRestResponse ret = null;
            try
            {
                var client = new RestClient(Url);
                client.Timeout = -1;
                var request = new RestRequest(RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", dataAsJsonString, ParameterType.RequestBody);
                ret = client.Execute(request);
                Console.WriteLine(ret.Content);
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }
    }

    /// <summary>
    /// Like PUT, targets "&lt;Url&gt;/&lt;id&gt;" and sends a JSON body with the request. The verb
    /// comes from MethodMode, which this class's constructor sets to DELETE through the base.
    /// </summary>
    public class DELETE : RESTBase
    {
        public string Url { get; private set; }

        public DELETE(string apiServer, string command) : base(Method.DELETE, apiServer, command)
        {
            Url = ToUrl(ApiServer, this.Command, "");
        }

        public IRestResponse SendRequest(int? id, Object jsonObject, ref List<string> errors)
        {
            return SendRequest(
                id,
                JsonConvert.SerializeObject(jsonObject, jsonObject.GetType(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }),
                ref errors);
        }
        public IRestResponse SendRequest(int? id, object jsonObject, Type type, ref List<string> errors)
        {
            return SendRequest(id, JsonConvert.SerializeObject(jsonObject, type, null), ref errors);
        }
        /// <summary>
        /// A null id is recorded as an error and returns null without sending anything. Example:
        /// Url "srv/Equipment" and id 4 give "srv/Equipment/4".
        /// </summary>
        public IRestResponse SendRequest(int? id, string dataAsJsonString, ref List<string> errors)
        {
            IRestResponse ret = null;
            try
            {
                if (id == null)
                {
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): id = null");
                }
                else
                {
                    var client = new RestClient(string.Format("{0}/{1}", Url, id));
                    client.Timeout = -1;
                    // MethodMode.Value cannot fail here: the only constructor sets it to DELETE,
                    // and the protected Initialize methods accept only a non-null Method.
                    var request = new RestRequest(MethodMode.Value);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddParameter("application/json", dataAsJsonString, ParameterType.RequestBody);
                    ret = client.Execute(request);
                    Console.WriteLine(ret.Content);
                }
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }
    }

    /// <summary>
    /// Updates one resource at "&lt;Url&gt;/&lt;id&gt;" with a JSON body. The serialization
    /// overloads mirror POST's, so with the object-only overload, unset nullable fields are left
    /// out of the body rather than sent as null.
    /// </summary>
    public class PUT : RESTBase
    {
        public string Url { get; private set; }

        public PUT(string apiServer, string command) : base(Method.PUT, apiServer, command)
        {
            Url = ToUrl(ApiServer, this.Command, "");
        }

        public IRestResponse SendRequest(int? id, Object jsonObject, ref List<string> errors)
        {
            return SendRequest(
                id, 
                JsonConvert.SerializeObject(jsonObject, jsonObject.GetType(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }),
                ref errors);
        }
        public IRestResponse SendRequest(int? id, Object jsonObject, Type type, ref List<string> errors)
        {
            return SendRequest(id, JsonConvert.SerializeObject(jsonObject, type, null), ref errors);
        }
        /// <summary>
        /// A null id is logged and nothing is sent. The verb here is fixed as PUT rather than read
        /// from MethodMode.
        /// </summary>
        public IRestResponse SendRequest(int? id, string dataAsJsonString, ref List<string> errors)
        {
            IRestResponse ret = null;
            try
            {
                if (id == null)
                {
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): id = null");
                }
                else
                {
                    var client = new RestClient(string.Format("{0}/{1}", Url, id));
                    client.Timeout = -1;
                    var request = new RestRequest(Method.PUT);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddParameter("application/json", dataAsJsonString, ParameterType.RequestBody);
                    ret = client.Execute(request);
                    Console.WriteLine(ret.Content);
                }
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }
    }

    /// <summary>
    /// Two construction styles coexist. The full-request constructors compose FullUrl, Arguments,
    /// DataFormatMode and Body for the parameterless SendRequest. The (method, server, command) and
    /// server-only constructors set just ApiServer, Command and possibly MethodMode; the verb
    /// subclasses combine these with ToUrl into their own Url. Static helpers cover URL tests,
    /// response conversion and choosing a subclass by verb name.
    /// </summary>
    public class RESTBase : JsonExtensions
    {
        /// <summary>
        /// Nullable because an instance built with only a server has no method; IsValid rejects
        /// that case.
        /// </summary>
        public Method? MethodMode { get; private set; }

        public string FullUrl { get; private set; }

        public string ApiServer { get; private set; }
        public string Command { get; private set; }
        public string Arguments { get; private set; }

        /// <summary>
        /// Decides whether Body is attached in SendRequest: only Json and Xml attach it.
        /// </summary>
        public DataFormat? DataFormatMode { get; private set; }
        public string Body { get; private set; }

        /// <summary>
        /// Null, or any format other than Json and Xml, yields an empty string.
        /// </summary>
        public static string ToContentType(DataFormat? dataFormat)
        {
            var ret = "";
            if (dataFormat != null)
            {
                switch (dataFormat)
                {
                    case DataFormat.Json:
                        ret = "application/json";
                        break;
                    case DataFormat.Xml:
                        ret = "text/xml";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Splits at the last '?', because the first group is greedy: "srv/a?x=1?y=2" gives command
        /// "srv/a?x=1" and arguments "y=2". The command part includes the server. Without a '?',
        /// the whole string becomes the command only if IsUrl accepts it; otherwise both outputs
        /// stay empty and false is returned.
        /// </summary>
        public static bool SplitFullUrl(string fullUrl, out string command, out string arguments)
        {
            command = "";
            arguments = "";
            var regex = new Regex(@"(?<apiserverandcommand>.*)\?(?<arguments>.*)");
            var match = regex.Match(fullUrl);
            if (match.Success)
            {
                command = match.Groups["apiserverandcommand"].Value;
                arguments = match.Groups["arguments"].Value;
                return true;
            }
            else if (IsUrl(fullUrl))
            {
                command = fullUrl;
                arguments = "";
                return true;
            }
            return false;
        }

        /// <summary>
        /// When SplitFullUrl returns false, Initialize is skipped and every property stays null. A
        /// later SendRequest then fails IsValid with both "FullUrl not defined." and "Method not
        /// defined." The server is passed as "" because the split command already holds it.
        /// </summary>
        public RESTBase(Method method, string fullUrl, DataFormat dataFormat, string body = "")
        {
            string command;
            string arguments;
            if (SplitFullUrl(fullUrl, out command, out arguments))
            {
                Initialize(method, "", command, arguments, dataFormat, body);
            }
        }
        public RESTBase(Method method, string apiServer, string command, string arguments, DataFormat dataFormat, string body = "")
        {
            Initialize(method, apiServer, command, arguments, dataFormat, body);
        }
        /// <summary>
        /// Composes FullUrl as server, "/", command, "?", arguments. Each separator is added only
        /// when something precedes it and it is not already there. Example: "srv", "Equipment",
        /// "id=3" gives "srv/Equipment?id=3"; "" and "srv/Equipment" give "srv/Equipment" with no
        /// leading slash. ApiServer itself is not stored on this path.
        /// </summary>
        protected void Initialize(Method method, string apiServer, string command, string arguments, DataFormat dataFormat, string body)
        {
            var fullurl = apiServer;
            this.Command = command;
            if (!string.IsNullOrEmpty(command))
            {
                if (!string.IsNullOrEmpty(fullurl) && !fullurl.EndsWith("/"))
                {
                    fullurl += "/";
                }
                fullurl += command;
            }
            this.Arguments = arguments;
            if (!string.IsNullOrEmpty(arguments))
            {
                if (!string.IsNullOrEmpty(fullurl) && !fullurl.EndsWith("?"))
                {
                    fullurl += "?";
                }
                fullurl += arguments;
            }
            Initialize(method, fullurl, dataFormat, body);
        }
        protected void Initialize(Method method, string fullUrl, DataFormat dataFormat, string body)
        {
            this.MethodMode = method;
            this.FullUrl = fullUrl;
            this.DataFormatMode = dataFormat;
            this.Body = body;
        }

        /// <summary>
        /// Runs every check before returning, so one call can add both messages.
        /// </summary>
        public static bool IsValid(string fullUrl, Method? methodMode, DataFormat? dataFormatMode, ref List<string> errors)
        {
            var ret = true;
            if (string.IsNullOrEmpty(fullUrl))
            {
                errors.Add("FullUrl not defined.");
                ret = false;
            }
            if (methodMode == null)
            {
                errors.Add("Method not defined.");
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Sends the request described by FullUrl, MethodMode, DataFormatMode and Body. A body is
        /// attached only for Json or Xml, with the matching content type as the body parameter
        /// name; any other format sends no body. Instances built by the (method, server, command)
        /// constructor, including the verb subclasses, have no FullUrl, so this call reports
        /// "FullUrl not defined." for them.
        /// </summary>
        public IRestResponse SendRequest(ref List<string> errors)
        {
            IRestResponse ret = null;
            try
            {
                if (IsValid(FullUrl, MethodMode, DataFormatMode, ref errors))
                {
                    var client = new RestClient(FullUrl);
                    client.Timeout = -1;
                    var request = new RestRequest(MethodMode.Value);
                    switch (DataFormatMode)
                    {
                        case DataFormat.Json:
                        case DataFormat.Xml:
                            {
                                var contentType = ToContentType(DataFormatMode);
                                request.AddParameter(contentType, Body, ParameterType.RequestBody);
                            }
                            break;
                    }

                    ret = client.Execute(request);
                    Console.WriteLine(ret.Content);
                }
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Leaves MethodMode and FullUrl null, so IsValid rejects this instance unless a derived
        /// class calls Initialize.
        /// </summary>
        public RESTBase(string apiServer)
        {
            ApiServer = apiServer;
        }

        /// <summary>
        /// Sets only the verb, server and command; FullUrl, Arguments, DataFormatMode and Body stay
        /// null.
        /// </summary>
        public RESTBase(Method method, string apiServer, string command)
        {
            MethodMode = method;
            ApiServer = apiServer;
            Command = command;
        }

        /// <summary>
        /// Case-insensitive prefix test for "http" (which also covers "https") or "localhost", plus
        /// a case-sensitive "//" prefix. Nothing else about the string is checked, so "httpx" also
        /// passes. ToLower is called directly on url, so a null throws.
        /// </summary>
        public static bool IsUrl(string url)
        {
            var ret = false;
            if (url.ToLower().StartsWith("http") || url.ToLower().StartsWith("localhost") || url.StartsWith("//"))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// A command that IsUrl accepts is used whole and apiServer is ignored. Otherwise the
        /// server without trailing slashes and the command without leading slashes are joined by
        /// exactly one "/". The argument is then appended verbatim with no separator. Example:
        /// ("srv//", "/Equipment", "/5") gives "srv/Equipment/5". An empty command leaves just the
        /// trimmed server.
        /// </summary>
        public static string ToUrl(string apiServer, string command, string argument)
        {
            var ret = "";
            if (IsUrl(command))
            {
                ret = command;
            }
            else
            {
                ret = apiServer.TrimEnd('/') ?? "";
                if (!string.IsNullOrEmpty(command))
                {
                    ret = ret + "/" + command.TrimStart('/');
                }
            }
            if (!string.IsNullOrEmpty(argument))
            {
                ret = ret + argument;
            }
            return ret;
        }

        /// <summary>
        /// Returns "" for a null response; otherwise echoes Content and returns it, which may
        /// itself be null or empty.
        /// </summary>
        public static string IRestResponseToString(RestSharp.IRestResponse response, ref List<string> errors)
        {
            string ret = "";
            if (response != null)
            {
                ret = response.Content;
                Console.WriteLine(ret);
            }
            return ret;
        }

        /// <summary>
        /// Returns null when there is no content. When content is present but not a JSON object,
        /// SetJsonString logs the error and the returned JsonAccess still has a null JsonObject, so
        /// callers must check errors as well as null.
        /// </summary>
        public static JsonAccess IRestResponseToJsonAccess(RestSharp.IRestResponse response, ref List<string> errors)
        {
            JsonAccess ret = null;
            var content = IRestResponseToString(response, ref errors);
            if (!string.IsNullOrEmpty(content))
            {
                ret = new JsonAccess();
                ret.SetJsonString(content, ref errors);
            }
            return ret;
        }

        /// <summary>
        /// Any parse failure is logged and yields null, including empty content from a null
        /// response and a top-level JSON array.
        /// </summary>
        public static JObject IRestResponseToJObject(RestSharp.IRestResponse response, ref List<string> errors)
        {
            JObject ret = null;
            try
            {
                ret = JObject.Parse(IRestResponseToString(response, ref errors));
            }
            catch (Exception ex)
            {
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Uppercases and then parses by name, so "get" and "Get" both map to GET. A null or
        /// unknown name is swallowed and gives null. A numeric string is accepted by Enum.Parse and
        /// yields the enum value with that number.
        /// </summary>
        public static Method? ToRestSharpMethod(string commandType)
        {
            try
            {
                return (Method?)Enum.Parse(typeof(Method), commandType.ToUpper());
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Only GET, POST, PUT and DELETE produce an instance; other verbs and unparseable names
        /// return null. The two strings are passed positionally into the subclass constructor's
        /// apiServer and command parameters.
        /// </summary>
        public static RESTBase Create(string commandType, string fullUrl, string body)
        {
            RESTBase ret = null;
            var restSharpMethod = ToRestSharpMethod(commandType);
            if (restSharpMethod != null)
            {
                switch ((Method)restSharpMethod)
                {
                    case Method.GET: ret = new GET(fullUrl, body); break;
                    case Method.POST: ret = new POST(fullUrl, body); break;
                    case Method.PUT: ret = new PUT(fullUrl, body); break;
                    case Method.DELETE: ret = new DELETE(fullUrl, body); break;
                    case Method.HEAD: break;
                    case Method.OPTIONS: break;
                    case Method.PATCH: break;
                    case Method.MERGE: break;
                    case Method.COPY: break;
                    default: break;
                }
            }
            return ret;
        }
    }
}
namespace BriraBex.Command
{
    /// <summary>
    /// JSON payload for one data point. Every property is nullable, so with the null-ignoring
    /// serialization of the object overloads of POST, PUT and DELETE, unset properties are omitted
    /// from the body. JsonProperty pins each wire name, so renaming a C# property does not change
    /// the JSON.
    /// </summary>
    public class DataPointBase : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelCoefID")]
        public int? EquipmentChannelCoefID { get; set; }
        [JsonProperty(PropertyName = "CalibrationPointID")]
        public int? CalibrationPointID { get; set; }
        [JsonProperty(PropertyName = "RefChannelDataPointEquipmentChannelID")]
        public int? RefChannelDataPointEquipmentChannelID { get; set; }
        [JsonProperty(PropertyName = "Timestamp")]
        public DateTime? Timestamp { get; set; }
        [JsonProperty(PropertyName = "RawValue")]
        public double? RawValue { get; set; }
        [JsonProperty(PropertyName = "Value")]
        public double? Value { get; set; }
        [JsonProperty(PropertyName = "Deviation")]
        public double? Deviation { get; set; }
        [JsonProperty(PropertyName = "Uncertainty")]
        public double? Uncertainty { get; set; }
        [JsonProperty(PropertyName = "UseValue")]
        public bool? UseValue { get; set; }
        [JsonProperty(PropertyName = "UseValueForFit")]
        public bool? UseValueForFit { get; set; }
        [JsonProperty(PropertyName = "UseValueForMonitoring")]
        public bool? UseValueForMonitoring { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelName")]
        public string EquipmentChannelName { get; set; }
    }

    /// <summary>
    /// Adds DataPointID to the base fields, so the same payload can also carry its identifier.
    /// </summary>
    public class DataPoint : DataPointBase
    {
        [JsonProperty(PropertyName = "DataPointID")]
        public int? DataPointID { get; set; }
    }

    /// <summary>
    /// Carries only DataPointID, which serializes on its own.
    /// </summary>
    public class DataPointKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "DataPointID")]
        public int? DataPointID { get; set; }
    }

    /// <summary>
    /// Create-request body holding only name, type and equipment. The private parameterless
    /// constructor means callers must supply a name (possibly null) or a
    /// POSTorPUTEquipmentChannelsDataReq.
    /// </summary>
    public class POSTEquipmentChannelsDataReq : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelName")]
        public string EquipmentChannelName { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }
        [JsonProperty(PropertyName = "EquipmentID")]
        public int? EquipmentID { get; set; }

        private POSTEquipmentChannelsDataReq() { }

        public POSTEquipmentChannelsDataReq(
            string equipmentChannelName,
            int? equipmentChannelTypeID = null,
            int? equipmentID = null)
        {
            this.EquipmentChannelName = equipmentChannelName;
            this.EquipmentChannelTypeID = equipmentChannelTypeID;
            this.EquipmentID = equipmentID;
        }
        /// <summary>
        /// Copies only the three fields this request carries; the source's ID, flags and alias are
        /// dropped. A null data throws.
        /// </summary>
        public POSTEquipmentChannelsDataReq(POSTorPUTEquipmentChannelsDataReq data)
        {
            this.EquipmentChannelName = data.EquipmentChannelName;
            this.EquipmentChannelTypeID = data.EquipmentChannelTypeID;
            this.EquipmentID = data.EquipmentID;
        }
    }

    /// <summary>
    /// Update body with the channel ID and every editable field. The public parameterless
    /// constructor allows building it field by field.
    /// </summary>
    public class PUTEquipmentChannelsDataReq : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelName")]
        public string EquipmentChannelName { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }
        [JsonProperty(PropertyName = "EquipmentID")]
        public int? EquipmentID { get; set; }
        [JsonProperty(PropertyName = "IsMonitoredChannel")]
        public bool? IsMonitoredChannel { get; set; }
        [JsonProperty(PropertyName = "IsReferenceChannel")]
        public bool? IsReferenceChannel { get; set; }
        [JsonProperty(PropertyName = "IsActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelNameAlias")]
        public string EquipmentChannelNameAlias { get; set; }

        public PUTEquipmentChannelsDataReq() { }

        /// <summary>
        /// Copies all eight same-named properties one to one, so a fetched channel can be edited
        /// and sent back through PUT.
        /// </summary>
        public PUTEquipmentChannelsDataReq(GETEquipmentChannelsData data)
        {
            this.EquipmentChannelID = data.EquipmentChannelID;
            this.EquipmentChannelName = data.EquipmentChannelName;
            this.EquipmentChannelTypeID = data.EquipmentChannelTypeID;
            this.EquipmentID = data.EquipmentID;
            this.IsMonitoredChannel = data.IsMonitoredChannel;
            this.IsReferenceChannel = data.IsReferenceChannel;
            this.IsActive = data.IsActive;
            this.EquipmentChannelNameAlias = data.EquipmentChannelNameAlias;
        }

        /// <summary>
        /// Same eight-field copy from the combined request type; a null data throws.
        /// </summary>
        public PUTEquipmentChannelsDataReq(POSTorPUTEquipmentChannelsDataReq data)
        {
            this.EquipmentChannelID = data.EquipmentChannelID;
            this.EquipmentChannelName = data.EquipmentChannelName;
            this.EquipmentChannelTypeID = data.EquipmentChannelTypeID;
            this.EquipmentID = data.EquipmentID;
            this.IsMonitoredChannel = data.IsMonitoredChannel;
            this.IsReferenceChannel = data.IsReferenceChannel;
            this.IsActive = data.IsActive;
            this.EquipmentChannelNameAlias = data.EquipmentChannelNameAlias;
        }
    }

    /// <summary>
    /// Superset of the create and update fields. The constructors of POSTEquipmentChannelsDataReq
    /// and PUTEquipmentChannelsDataReq convert it to either shape; the create shape keeps only
    /// name, type and equipment.
    /// </summary>
    public class POSTorPUTEquipmentChannelsDataReq : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelName")]
        public string EquipmentChannelName { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }
        [JsonProperty(PropertyName = "EquipmentID")]
        public int? EquipmentID { get; set; }
        [JsonProperty(PropertyName = "IsMonitoredChannel")]
        public bool? IsMonitoredChannel { get; set; }
        [JsonProperty(PropertyName = "IsReferenceChannel")]
        public bool? IsReferenceChannel { get; set; }
        [JsonProperty(PropertyName = "IsActive")]
        public bool? IsActive { get; set; }
        [JsonProperty(PropertyName = "EquipmentChannelNameAlias")]
        public string EquipmentChannelNameAlias { get; set; }
    }
}
