/*
 * Produces an autocomplete XML file for the script instructions. WriteNotepadPPAutoCompleteFile
 * gathers the instructions from GetAllInstructions and takes each one's KeyWord object. It wraps
 * them in the NotepadPlus object model, serializes that to a string, patches two escape sequences,
 * and writes the result over any existing file. Any exception in these steps is swallowed and
 * reported only as a false return.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using EldeTra.MVVM.MiniTerm;

namespace ScriptNRunLib.MiniTerm.NotepadPlus
{
	public class Tools
	{
		/// <summary>
		/// The instruction set offered for autocomplete; a new instruction appears in the file only
		/// once it is added here.
		/// </summary>
		public static List<InstructionBase> GetAllInstructions()
		{
			return new List<InstructionBase>()
			{
				new InstructionInclude(),
				new InstructionSetVariable(),
			};
		}

		public static bool WriteNotepadPPAutoCompleteFile(string filePath)
		{
			bool result = false;

			try
			{
				// get all instructions
				var allInstructions = GetAllInstructions();

				// construct the notepad plus proxy
				NotepadPlus notepadPlusProxy = new NotepadPlus();
				notepadPlusProxy.AutoComplete = new NotepadPlusAutoComplete();
				notepadPlusProxy.AutoComplete.Environment = new NotepadPlusAutoCompleteEnvironment();
				notepadPlusProxy.AutoComplete.Environment.ignoreCase = "yes";
				notepadPlusProxy.AutoComplete.Environment.startFunc = "?";
				List<NotepadPlusAutoCompleteKeyWord> notepadPlusKeyWords = new List<NotepadPlusAutoCompleteKeyWord>();
				foreach (InstructionBase instruction in allInstructions)
				{
					notepadPlusKeyWords.Add(instruction.KeyWord);
				}
				notepadPlusProxy.AutoComplete.KeyWord = notepadPlusKeyWords.ToArray();

				// serialize it
				XmlSerializer serializer = new XmlSerializer(typeof(NotepadPlus));
				var writer = new StringWriter();
				serializer.Serialize(writer, notepadPlusProxy);
				if (File.Exists(filePath))
					File.Delete(filePath);
				// The serializer escapes & as &amp; and writes CRLF inside attribute text as
				// &#xD;&#xA;. The replaces turn these back into a raw & and a single &#x0a;
				// line-feed reference, and the text is saved with the Windows-1252 code page.
				File.WriteAllText(filePath, writer.ToString().Replace("&amp;", "&").Replace("&#xD;&#xA;", "&#x0a;"), Encoding.GetEncoding(1252));
				result = true;
			}
			catch (Exception)
			{
				// ignore error
			}

			return result;
		}

		/// <summary>
		/// Replaces named and numeric entity references with characters, handling &amp;amp; first,
		/// so &amp;amp;lt; becomes &amp;lt; and then &lt;.
		/// </summary>
		private static string EscapeXMLCharacters(string txt)
		{
			return txt.Replace("&amp;", "&")
				.Replace("&lt;", "<")
				.Replace("&gt;", ">")
				.Replace("&quot;", "\"")
				.Replace("&apos;", "'")
				.Replace("&#38;", "&")
				.Replace("&#60;", "<")
				.Replace("&#62;", ">")
				.Replace("&#34;", "\\")
				.Replace("&#39;", "'");
		}
	}
}
