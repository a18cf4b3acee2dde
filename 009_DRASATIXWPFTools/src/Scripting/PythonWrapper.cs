/*
 * Runs IronPython code that defines a function named executeByCSharp, passes it a string
 * dictionary and returns that function's result as a double. ExecuteScript runs source text and
 * ExecuteFile runs a script file, each in a fresh engine and scope, and both finish by calling
 * ExecuteScriptScope, which looks the function up on the scope and casts its return value. The out
 * overloads hand back the scope, so the function already defined there can be called again with
 * new data without re-running the script. Test drives all three paths, waiting for console input
 * between calls.
 */
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System.Collections.Generic;
using System.IO;
using System;
using Microsoft.Scripting;

namespace DRASATIX.WPF.Tools.Scripting
{
    public class PythonWrapper
    {
        public static void Test()
        {
            // The sample function converts both dictionary values with float() and returns their
            // quotient; with 10.5 and 3.4 below that is about 3.088.
            const string python = "def executeByCSharp(data):\r\n  value1 = float(data['value1'])\r\n  value2 = float(data['value2'])\r\n  print(value1)\r\n  print(value2)\r\n  division = value1 / value2\r\n  return division";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("value1", "10.5");
            data.Add("value2", "3.4");

            ScriptScope scriptScope;
            double result;
            
            result = ExecuteScript(python, data);
            Console.WriteLine("ExecuteScript - Result: " + result);
            Console.WriteLine("Press any key to finish...");
            Console.ReadLine();

            // Keeping the scope from this call lets the following ExecuteScriptScope calls reuse
            // the function the file defined without loading it again.
            result = ExecuteFile(@"c:\___\test.py", data, out scriptScope);
            Console.WriteLine("ExecuteFile - Result: " + result);
            Console.WriteLine("Press any key to finish...");
            Console.ReadLine();

            result = ExecuteScriptScope(scriptScope, data);
            Console.WriteLine("ExecuteScriptScope - Result: " + result);
            Console.WriteLine("Press any key to finish...");
            Console.ReadLine();            
            
            result = ExecuteScriptScope(scriptScope, data);
            Console.WriteLine("ExecuteScriptScope - Result: " + result);
            Console.WriteLine("Press any key to finish...");
            Console.ReadLine();

            result = ExecuteScriptScope(scriptScope, data);
            Console.WriteLine("ExecuteScriptScope - Result: " + result);
            Console.WriteLine("Press any key to finish...");
            Console.ReadLine();
        }

        public static double ExecuteScript(string pythonScript, Dictionary<string, string> data)
        {
            ScriptScope scriptScope;
            return ExecuteScript(pythonScript, data, out scriptScope);
        }
        public static double ExecuteScript(string pythonScript, Dictionary<string, string> data, out ScriptScope scriptScope)
        {            
            var engine = Python.CreateEngine();
            scriptScope = engine.CreateScope();
            // Running the source is what defines executeByCSharp inside the scope; without it the
            // later dynamic lookup on the scope finds no such member.
            engine.Execute(pythonScript, scriptScope); // important !!

            return ExecuteScriptScope(scriptScope, data);
        }
        /// <param name="pythonPath">Insert path to pythin script</param>
        public static double ExecuteFile(string pythonPath, Dictionary<string, string> data)
        {
            if (!System.IO.File.Exists(pythonPath))
            {
                // When the path does not exist, this returns -999.999 without creating an engine
                // or running anything.
                return -999.999;
            }

            ScriptScope scriptScope;
            return ExecuteFile(pythonPath, data, out scriptScope);
        }
        /// <param name="pythonPath">Insert path to pythin script</param>
        public static double ExecuteFile(string pythonPath, Dictionary<string, string> data, out ScriptScope scriptScope)
        {
            var engine = Python.CreateEngine();            
            // ExecuteFile both runs the file and returns the scope it ran in, so no separate
            // CreateScope call is needed here.
            scriptScope = engine.ExecuteFile(pythonPath);

            return ExecuteScriptScope(scriptScope, data);
        }

        /// <summary>
        /// The scope is typed dynamic so that member access resolves to the Python variable of that
        /// name; the dictionary is passed as is, so the script indexes it with string keys and gets
        /// strings back, which is why the sample script calls float() on them.
        /// </summary>
        public static double ExecuteScriptScope(dynamic scriptScope, Dictionary<string, string> data)
        {
            // The first way to call the function is to call it directly off the ScriptScope returned from calling ExecuteFile.
            var result = scriptScope.executeByCSharp(data);
            // the second line converts it into a double. I feel like there should be an easier way of doing this, but I didnt find one.
            var convertedResult = (double)result;

            return convertedResult;
        }
        
        /// <summary>
        /// Thin helpers for callers that want their own engine and scope; once code defining
        /// executeByCSharp has run in such a scope, it can be passed to ExecuteScriptScope.
        /// </summary>
        public static ScriptEngine CreateEngine()
        {
            return Python.CreateEngine();
        }

        public static ScriptScope CreateScriptScope(ScriptEngine engine) 
        {
            return engine.CreateScope();
        }
    }
}
