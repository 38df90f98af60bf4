/*
 * Reads ASCII key=value lines from a stream into a string dictionary and disposes the reader when
 * done. Each line splits at its first '=' only, and both sides are trimmed. Blank lines, lines
 * without '=' and empty keys are skipped, and a repeated key keeps its last value.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Sony.Vegas.Publish
{
	class TokenTable : Dictionary<string, string>
	{
		public TokenTable(Stream inputStream)
		{
			using (StreamReader reader = new StreamReader(inputStream, new ASCIIEncoding()))
			{
				AddLines(reader);
			}
		}
		
		private void AddLines(StreamReader reader)
		{
			string currLine = reader.ReadLine();
			if (null == currLine)
			{
				// We're at the end of the file, so bail out.
				return;
			}
			else if (!string.Empty.Equals(currLine))
			{
				// "a = b=c" gives key "a" and value "b=c".
				string[] values = currLine.Split(LineSplitChars, 2);
				if (2 <= values.Length)
				{
					string key = values[0].Trim();
					if (!string.IsNullOrEmpty(key))
					{
						string val = values[1].Trim();
						this[key] = val;
					}
				}
			}
				
			// Process the remaining lines
			AddLines(reader);
		}
		
		private static char[] LineSplitChars = "=".ToCharArray();
	}
}
