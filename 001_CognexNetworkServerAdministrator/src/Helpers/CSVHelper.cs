/*
 * Parses text into rows of fields. It splits on Environment.NewLine, skips empty lines, splits
 * each line on the separator and trims surrounding quotes. Example: the line "a","b" becomes the
 * row ["a", "b"].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
        public class CSVHelper : List<string[]>
	{
		protected string csv = string.Empty;
		protected char separator = ',';
		public CSVHelper(string csv, char separator = ',')
		{

			this.csv = csv;
			this.separator = separator;

			foreach (string line in Regex.Split(csv, 
				Environment.NewLine).ToList().Where(s => !string.IsNullOrEmpty(s)))
			{
				string[] values = line.Split(separator);
				for (int i = 0; i < values.Length; i++)
				{
					values[i] = values[i].Trim('\"');
				}
				this.Add(values);
			}
		}
	}
}
