using System.Collections;
using System.Collections.Generic;
using System.Text;

//use this solely for storing data specific to an xml
namespace Rapid.Xml
{
    public class XmlGlobalsSheet : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// A global is written as $name$ inside attribute values.
        /// </summary>
        public static char XmlGlobalDeclarator = '$';

        public static string XmlAttributeFile = "file";
        public static string XmlAttributeUrl = "url";

        protected Dictionary<string, string> _resolvedVars;

        //define iterator to the variables
        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return _resolvedVars.GetEnumerator();
        }

        //gets an enumerator for the dictionary
        public IEnumerator GetEnumerator()
        {
            return _resolvedVars.GetEnumerator();
        }
        
        //returns "" if global not found
        public string GetGlobal(string variableName)
        {
            // Missing names give "" instead of throwing, which ResolveString treats as "no such
            // global".
            if(!_resolvedVars.ContainsKey(variableName))
            {
                return "";
            }
            return _resolvedVars[variableName];
        }

        //resolves variables within strings - characters are declared in pairs. Global variables are resolved if globals are found, else the global is returned as is
        public string ResolveString(string str)
        {
            StringBuilder varStr = new StringBuilder();
            for(int i=0; i<str.Length; i++)
            {
                if(str[i] != XmlGlobalDeclarator)
                {
                    varStr.Append(str[i]);
                    continue;
                }

                string segment;
                // spos is assumed to be the index of the closing '$' for a pair that starts at i;
                // if it is not past i, no closing mark was found.
                int spos = StringTools.ExtractBetween(str, out segment, XmlGlobalDeclarator, i);

                if(i < spos)
                {
                    string gstring = GetGlobal(segment);

                    // An unknown or empty global writes its bare name without the '$' marks: "$x$"
                    // with no global x becomes "x".
                    if(string.IsNullOrEmpty(gstring))
                    {
                        varStr.Append(segment);
                    }
                    else
                    {
                        varStr.Append(gstring);
                    }
                }
                else
                {
                    // An unclosed '$' is written back with marks on both sides of whatever segment
                    // came back.
                    varStr.Append(XmlGlobalDeclarator + segment + XmlGlobalDeclarator);
                }

                // The loop's increment then moves one past spos, so the closing '$' is never
                // copied.
                i = spos;
            }
            return varStr.ToString();
        }
    }
}
