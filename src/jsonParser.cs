/*
 * Turns a flat, single-level object literal into a string dictionary by hand. simpleParse strips
 * the outer braces and walks the characters, tracking whether it is inside single or double
 * quotes. It cuts a token at each comma outside quotes or at the last character, and splits each
 * token at its first colon into key and value. Both parts go through removeQuotes, which trims one
 * level of quotes and replaces a fixed set of escape sequences. Nested braces or brackets get no
 * special handling, and input without outer braces yields a single Error entry.
 */
using System;
using System.Collections.Generic;

namespace simpleCustomerInstall
{
    internal class jsonParser
    {
        /// <summary>
        ///     Given string that represents a single level of key-value pair tree, convert to a dictionary
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <returns></returns>
        public static Dictionary<string, string> simpleParse(string jsonObject)
        {
            Dictionary<string, string> returnable = new Dictionary<string,string>();

            jsonObject = jsonObject.Trim();

            if (jsonObject.StartsWith("{"))
            {
                jsonObject = jsonObject.Substring(1);
            }
            else
            {
                // Reports bad input as an ordinary Error key with the value Invalid Input rather
                // than throwing, so callers must check for that key.
                returnable.Add("Error", "Invalid Input");
                return returnable;
            }

            if (jsonObject.EndsWith("}"))
            {
                jsonObject = jsonObject.Substring(0, jsonObject.Length - 1);
            }
            else
            {
                returnable.Add("Error", "Invalid Input");
                return returnable;
            }

            int tokenStart = 0;
            bool inQuote = false;
            // The value 1 means the open quote is a double quote, 0 means a single quote, and -1
            // means no quote has been seen yet.
            int quoteType = -1;

            for (int i = 0; i < jsonObject.Length; i++)
            {
                char c = jsonObject[i];

                if (c == '\"' || c == '\'')
                {
                    // A single quote inside a double-quoted string is plain text and leaves the
                    // quote state unchanged.
                    if (inQuote && quoteType == 1 && c == '\'')
                    {
                        //weve got a quote in JSON quotes -- no need worrying about rest of logic
                    }
                    else
                    {
                        //check prev. characters for quote escape
                        //    how many escapes?
                        //      zero prev. char is not escape
                        //      one . prev. char is escape
                        //      two . NOT ESCAPE, but the previous was
                        //      odd number = escaped
                        //      even number = not
                        bool escaped = false;
                        if (inQuote)
                        {
                            // Counts the backslashes directly before the quote and flips escaped
                            // for each one, so one backslash escapes the quote and two do not. The
                            // loop only runs inside quotes, where the opening quote lies earlier
                            // and stops the backward scan.
                            for (int e = 1; jsonObject[i - e] == '\\'; e++)
                            {
                                if (escaped)
                                {
                                    escaped = false;
                                }
                                else
                                {
                                    escaped = true;
                                }
                            }
                        }

                        // An unescaped quote toggles the state: inside a string it closes it,
                        // otherwise it opens one and records its type.
                        if (i == 0 || !inQuote || !escaped)
                        {
                            if (inQuote)
                            {
                                //found an exiting quote
                                inQuote = false;
                            }
                            else
                            {
                                inQuote = true;
                                if (c == '\"')
                                {
                                    quoteType = 1;
                                }
                                else
                                {
                                    quoteType = 0;
                                }
                                //found an entering quote
                            }
                        }
                    }
                }

                // A token ends at a comma outside quotes or at the last character, so the final
                // pair needs no trailing comma.
                if ((c == ',' && !inQuote) || (i == (jsonObject.Length - 1)))
                {
                    string token = jsonObject.Substring(tokenStart, (i - tokenStart));

                    // At the last character the token takes the rest of the string, including that
                    // character. For "a:1" at i=2 this gives "a:1", and i++ then ends the loop.
                    if (i == (jsonObject.Length - 1))
                    {
                        token = jsonObject.Substring(tokenStart);
                        i++;
                    }

                    char[] colon = {':'};


                    // The limit of 2 keeps later colons in the value. For example, "t":"10:30"
                    // gives the key "t" and the value "10:30" still in quotes.
                    string[] tokenComponents = token.Split(colon, 2);
                    tokenComponents[0] = tokenComponents[0].Trim();

                    //key does not come thru unquoted
                    if (tokenComponents[0].StartsWith("\"") || tokenComponents[0].StartsWith("\'"))
                    {
                        // Drops the first and last characters on the assumption that the key is
                        // fully quoted, and leaves a lone quote character as it is.
                        if (tokenComponents[0].Length > 1)
                        {
                            tokenComponents[0] = tokenComponents[0].Substring(1, tokenComponents[0].Length - 2);
                        }
                    }

                    // A token with no colon, such as an empty one between two commas, is skipped.
                    // A repeated key makes Dictionary.Add throw out of simpleParse.
                    if (tokenComponents.Length > 1)
                    {
                        returnable.Add(removeQuotes(tokenComponents[0]), removeQuotes(tokenComponents[1].Trim()));
                    }

                    tokenStart = i + 1;
                }
            }


            return returnable;
        }

        public static string removeQuotes(string s)
        {
            if (s == null) return s;

            // Trims a trailing }] before quote removal, so a value ending in "}] becomes a plain
            // quoted string first.
            if (s.EndsWith("}]"))
            {
                s = s.Substring(0, s.Length - 2);
            }

            if (s.StartsWith("\"") || s.StartsWith("\'"))
            {
                if (s.Length > 1)
                {
                    s = s.Substring(1, s.Length - 2);
                }
            }

            // The replacements run in this order, so the two-character pair \r\n becomes one
            // newline before any lone \n is handled.
            s = s.Replace("\\/", "/");
            s = s.Replace("\\u0022", "\"");
            s = s.Replace("\\u0027", "\'");
            s = s.Replace("\\u0026", "&");
            s = s.Replace("\\u003C", "<");
            s = s.Replace("\\u003E", ">");
            s = s.Replace("\\r\\n", "\n");
            s = s.Replace("\\n", "\n");
            s = s.Replace("\\u000a", "\n");
            s = s.Replace("\\u000d", "\r");
            s = s.Replace("\\u0009", "\t");

            return s;
        }
    }
}
