/*
 * Turns CDSException codes into readable text through a code-to-template dictionary held in shared
 * static state. InitializeDictionary replaces the shared default, and both FormatMessage overloads
 * use it unless the caller passes its own dictionary; one overload reads the exception object, the
 * other its "code;param;param" string form.
 */
using System;
using System.Collections.Generic;

namespace Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling
{
    public class CDSExceptionFormatter
    {
        private static Dictionary<int, string> _defaultMessageDictionary;

        /// <summary>
        /// Starts with an empty dictionary, so formatting before InitializeDictionary finds no
        /// codes and falls back to the plain message.
        /// </summary>
        static CDSExceptionFormatter()
        {
            _defaultMessageDictionary = new Dictionary<int, string>();
        }

        public static void InitializeDictionary(Dictionary<int, string> dictionary)
        {
            _defaultMessageDictionary = dictionary;

        }

        public static string FormatMessage(CDSException exception, Dictionary<int, string> messageDictionary = null)
        {

            messageDictionary = messageDictionary ?? _defaultMessageDictionary;

            String message;
            // Free-text exceptions carry code -1, which the lookup misses, so they return their
            // own message; String.Format throws FormatException if a template refers to more
            // parameters than are given.
            if (messageDictionary.TryGetValue(exception.MessageCDSID, out message))
            {
                return String.Format(message, exception.ExceptionParams);
            }

            return exception.Message;

        }

        public static String FormatMessage(String httpStatusMessage, Dictionary<int, string> messageDictionary = null)
        {

            if (!String.IsNullOrEmpty(httpStatusMessage))
            {
                String[] tokens = httpStatusMessage.Split(new char[] { ';' });

                if ((tokens != null) && (tokens.Length > 0))
                {
                    int number;
                    if (Int32.TryParse(tokens[0], out number))
                    {
                        // Example: "1029;8" splits into "1029" and "8", and the template for 1029
                        // receives "8" as {0}.
                        if (number > -1)
                        {

                            messageDictionary = messageDictionary ?? _defaultMessageDictionary;

                            string message;
                            if (messageDictionary.TryGetValue(number, out message))
                            {
                                string[] restOfTokens = new string[tokens.Length - 1];
                                Array.Copy(tokens, 1, restOfTokens, 0, restOfTokens.Length);
                                return String.Format(message, restOfTokens);
                            }
                        }
                        else if (tokens.Length > 1)
                        {
                            // The text is all that follows the first ';', so text holding ';'
                            // comes back whole.
                            return httpStatusMessage.Substring(tokens[0].Length + 1);
                        }
                    }

                    // Reached for an unknown code, a non-numeric first token or a bare negative
                    // code; "1099;x" returns "1099".
                    return tokens[0];
                }
            }

            return String.Empty;
        }
    }
}
