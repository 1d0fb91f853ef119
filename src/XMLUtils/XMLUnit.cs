/*
 * Removes every case-insensitive match of a pattern that begins with the literal "#x", so it acts
 * on that written text itself rather than on raw characters.
 */
using System;
using System.Text.RegularExpressions;

namespace XMLUtils
{
    class XMLUnit
    {
        public static string StripIllegalXMLChars(string tmpContents) {
       
 
            String regex_replacement = "#x((10?|[2-F])FFF[EF]|FDD[0-9A-F]|7F|8[0-46-9A-F]|9[0-9A-F])";
        
            Regex reg = new Regex(regex_replacement, RegexOptions.IgnoreCase);
 
            if (reg.IsMatch(tmpContents))
            {
                tmpContents = reg.Replace(tmpContents, String.Empty);
            }
            return tmpContents;
        }

    }
}
