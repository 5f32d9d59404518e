using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MD_CD_PST_Rename.Interfaces;

namespace MD_CD_PST_Rename.Services
{
    public class PostTextFixUpService : IPostTextFixUpService
    {
        /// <summary>
        /// Renames every section header [type_kind|match] of the text post filename to
        /// [type_kind|replace], match compared case-insensitively. Returns how many were changed,
        /// or -1 when the file cannot be read or written; it is written only when one changed.
        /// </summary>
        public int FixPostTextReference(string filename, string type, string match, string replace)
        {
            try
            {
                // Posts are written back in the encoding they were read in.
                string text;
                Encoding encoding;
                using (var reader = new StreamReader(filename, Encoding.Default, true))
                {
                    text = reader.ReadToEnd();
                    encoding = reader.CurrentEncoding;
                }

                var header = new Regex($@"\[({Regex.Escape(type)}_[^|\]\r\n]*)\|{Regex.Escape(match)}\]", RegexOptions.IgnoreCase);
                int count = 0;
                string fixedText = header.Replace(text, m =>
                {
                    count++;
                    return $"[{m.Groups[1].Value}|{replace}]";
                });
                if (count > 0)
                {
                    File.WriteAllText(filename, fixedText, encoding);
                }

                return count;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
