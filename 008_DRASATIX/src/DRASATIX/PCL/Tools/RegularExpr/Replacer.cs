/*
 * Applies regex replacements in sequence. Each ReplaceData subclass holds a pattern and options
 * and supplies either a fixed replacement string or a MatchEvaluator. Replace feeds the output of
 * one entry into the next, in list order. DoTest does the same kind of chaining directly on a
 * space-aligned text table, aiming at semicolon-separated rows.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRASATIX.PCL.Tools.RegularExpr
{
  public class Replacer
    {
        /// <summary>
        /// Base for one replacement step; the chaining loop calls only Replace(string), so the
        /// position of an entry in the list decides which text its pattern sees.
        /// </summary>
        public abstract class ReplaceData
        {
            public string Pattern { get; set; }
            public RegexOptions Options { get; set; }

            public ReplaceData(string pattern, RegexOptions options)
            {
                Pattern = pattern;
                Options = options;
            }

            public abstract string Replace(string input);
        }

        public class ReplaceDataReplacement : ReplaceData
        {
            public string Replacement { get; }

            public ReplaceDataReplacement(string pattern, string replacement, RegexOptions options = RegexOptions.None) : base(pattern, options)
            {
                Replacement = replacement;
            }

            public override string Replace(string input)
            {
                return Regex.Replace(input, Pattern, Replacement, Options);
            }
        }

        public class ReplaceDataMatchEvaluation : ReplaceData
        {
            public MatchEvaluator Evaluator { get; }

            public ReplaceDataMatchEvaluation(string pattern, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None) : base(pattern, options)
            {
                Evaluator = evaluator;
            }

            public override string Replace(string input)
            {
                return Regex.Replace(input, Pattern, Evaluator, Options);
            }
        }


        /// <summary>
        /// Appends a semicolon after the matched text instead of replacing it; used for the final
        /// character of the input.
        /// </summary>
        static string AddSeparator(Match m)
        {
            return m + ";";
        }

        public static void DoTest()
        {
            // delete any beginning spaces
            var pattern1 = @"^([ ]+)";
            // replace inner double (or more) spaces with semicolon
            var pattern2 = @"([ ]{2,})";
            // value at the end of the input
            var pattern3 = @"(.)\Z";
            // value at the end of any other line
            var pattern4 = @"(.)$";
            var input = @"            Task   Prio   Size   Used   Free   TX/s     us/s   %CPU    LoopTime
            Init      0    128     57     71      1       18    0.0     0.000
          RS-232      2   2048   1089    959      0        0    0.0     0.000
             MMC      4    128     69     59      0        0    0.0     0.000
             DAQ      7   1024    125    899     50     2705    0.3     0.100
   DP/FP Control      8   1024    156    868     10      318    0.0     0.100
           Touch     10   2048    998   1050     40      260    0.0     0.025
   Read Pressure     12    512    122    390      7       43    0.0     4.331
Mirror Ctrl Task     20    256     73    183     10       70    0.0     0.100
      HeadHeater     22    128     81     47      3       19    0.0     1.000
   ExtTubeHeater     23    128     75     53      0        0    0.0     5.000
      FanControl     25    256     81    175      1        9    0.0     1.000
            ORIS     26    128     55     73      0        0    0.0     0.000
             PCT     27   1024    154    870      2        9    0.0     0.500
         KeyScan     50    256     95    161     33      265    0.0     0.030
   Humidity Calc     51    512    268    244      1      382    0.0     1.000
       Display Q     52   1024    478    546     18    12250    1.2     0.000
             AMC     54    512     88    424      1       12    0.0     1.000
       SteamTrap     55    512     88    424      1       11    0.0     1.000
         OS Stat     62    128     77     51      1        9    0.0     0.000
            Idle     63    128     66     62    630   963547   96.4     0.000
                                     Total      809   979926   98.0
            Idle     63    128     66     62    630   963547   96.4     0.000
                                     Total      809   979926   98.0";

            // Multiline makes ^ and $ match at every line, while \Z still matches only at the end
            // of the whole input or before a final newline.
            var options = RegexOptions.Multiline;
            // Because of Multiline, every row loses its indentation, not only the first.
            var withoutLeadingSpaces = Regex.Replace(input, pattern1, "", options);
            // Only runs of two or more spaces become one ";", so "Init      0" gives "Init;0"
            // while single spaces inside names such as "Read Pressure" or "Mirror Ctrl Task" stay.
            var separated = Regex.Replace(withoutLeadingSpaces, pattern2, ";", options);
            // Runs on the already separated text, so the evaluator adds ";" after the last
            // character of the input.
            var lastValueEnded = Regex.Replace(separated, pattern3, new MatchEvaluator(AddSeparator), options);
            var csv = Regex.Replace(lastValueEnded, pattern4, ";", options);
        }



        /// <summary>
        /// Folds the list from left to right; an empty list returns the input unchanged, and a null
        /// list throws when the foreach starts.
        /// </summary>
        public static string Replace(string input, List<ReplaceData> replaceData)
        {
            string retVal = input;

            foreach (ReplaceData data in replaceData)
            {
                retVal = data.Replace(retVal);
            }
            return retVal;
        }
    }
}
