/*
 * Static helpers that query RAPID symbol information through RobotCommunicationProtocol.Get and
 * turn the replies into RobSymbolBase objects via RobSymbolFactory.Create. GetSymbolProperties
 * fetches one symbol and caches some kinds of result by url. SearchSymbols and
 * SearchSymbolsByRegularExpression build the search argument string, and SearchSymbolsBody pages
 * through the replies until the robot reports the last page.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Logging;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    class RobSymbolHelper
    {
        /// <summary>
        /// Static, so it is shared by every protocol instance and keyed by url alone. Nothing here
        /// removes entries, and access takes no lock.
        /// </summary>
        static private Dictionary<string, RobSymbolBase> SymbolPropertiesCache = new Dictionary<string, RobSymbolBase>();

        /// <summary>
        /// Gets the symbol properties of a symbol with the specified url
        /// If the url is absolute, the symbol belongs to a static module
        /// If the url is not absolute it belongs to a resident module or at taskpanel level
        /// </summary>
        /// <param name="rcp">RobotCommunicationProtocol</param>
        /// <param name="baseUrl">context url</param>
        /// <param name="url">url to search for</param>
        public static RobSymbolBase GetSymbolProperties(RobotCommunicationProtocol rcp, string baseUrl, string url)
        {
            RobSymbolBase symProp;
            // A cache hit returns before the rcp null check, so a cached url is returned even when
            // rcp is null.
            if (SymbolPropertiesCache.ContainsKey(url))
            {
                SymbolPropertiesCache.TryGetValue(url, out symProp);
                return symProp;
            }

            if (rcp == null)
                throw new ArgumentNullException("rcp");
            string result;
            uint hr;
            Match match;
            // When the url contains "/RAPID", only the part from there on is sent. For example,
            // "abc/RAPID/T/s" sends "/RAPID/T/s". Otherwise the url is sent unchanged.
            int rapidPos = url.IndexOf("/RAPID");
            try
            {
                if (rapidPos == -1)
                {
                    hr = rcp.Get(baseUrl, "SymbolProperties", url, out result);
                }
                else
                {
                    hr = rcp.Get(baseUrl, "SymbolProperties", url.Substring(rapidPos), out result);
                }
                // A non-success code is logged and yields null. Any exception from Get, timeouts
                // included, is also logged and turned into null.
                if (hr != RobReturnCodes.SYS_CTRL_S_OK)
                {
                    Log.Msg(Log.Severity.Warning, String.Format("DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.RapidSymbolHelper::GetSymbolProperties(...): Symbol url='{0}' not found.", url));
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return null;
            }

            // The reply must contain '#', digits, ';', a word and ';'. The digits become the
            // version passed to the factory. A reply in any other format throws, and that
            // exception is not caught here.
            match = Regex.Match(result, @"#[ ]*(?<str_idx>[\d]+);(?<DefinitionType>\w*);");
            if (!match.Success)
            {
                throw new Exception("DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RapidSymbolHelper::UnpackSymbolProperties(...): Unknown format (1)");
            }
            int version = Int32.Parse(match.Groups["str_idx"].Value);

            // Builds the record the factory reads: the last url segment, the url with "/" plus
            // rcp.Url removed, then the reply from its first ';' on. For example, url "/RAPID/T/s"
            // with reply "r0;r1" gives "s;/RAPID/T/s;r1".
            StringBuilder sb = new StringBuilder();
            sb.Append(url.Substring(url.LastIndexOf('/') + 1));
            sb.Append(';');
            sb.Append(url.Replace("/" + rcp.Url, ""));
            sb.Append(result.Substring(result.IndexOf(';')));
            int i = 0;

            symProp = RobSymbolFactory.Create(sb.ToString().Split(';'), version, ref i);
            // Only Record, RecordComponent and Atomic results are cached. Other kinds are fetched
            // again on every call.
            if (symProp is Record || symProp is RecordComponent || symProp is Atomic)
                SymbolPropertiesCache.Add(url, symProp);

            return symProp;
        }

        /// <summary>
        /// Helper function to fetch symbols while not exceeding the RAP limit
        /// </summary>
        /// <param name="rcp">the robotcommunicationprotocol to use for fetching the symbols</param>
        /// <param name="url">the url to find symbols 'under'</param>
        /// <param name="expression">the rest of the arguments to the SearchSymbols instruction</param>
        /// <returns>A List of RobSymbolBase objects, or an empty list</returns>
        public static List<RobSymbolBase> SearchSymbolsBody(RobotCommunicationProtocol rcp, string url, string expression)
        {
            // Each page is requested as "{mark} -1 {expression}". A non-success code ends the loop
            // and returns the symbols gathered so far, which is an empty list if the first request
            // fails.
            List<RobSymbolBase> result = new List<RobSymbolBase>();
            bool last;
            string returnValue;
            int mark = 0;

            do
            {
                uint hr = rcp.Get(url, "SearchSymbols", mark + " -1 " + expression, out returnValue);
                if (hr != RobReturnCodes.SYS_CTRL_S_OK)
                    return result;

                // formatted like {mark};{noelts};{more};#{str_idx}; or {output};{mark};{noelts};{more};#{str_idx}
                Match match = Regex.Match(returnValue, @"[ ]*(?<Mark>[\d]+);[ ]*(?<NumSymbols>[\d]+);[ ]*(?<Last>[\d]+);#[ ]*(?<str_idx>[\d]+);");
                // The shorter four-field form is tried first, then the form with a leading output
                // field. A reply in neither form throws RapFormatException.
                if (!match.Success)
                {
                    match = Regex.Match(returnValue, @"[ ]*(?<Output>[\d]+);[ ]*(?<Mark>[\d]+);[ ]*(?<NumSymbols>[\d]+);[ ]*(?<Last>[\d]+);#[ ]*(?<str_idx>[\d]+);");
                    if (!match.Success)
                    {
                        throw new RapFormatException("RapidSymbolHelper::SearchSymbols(...)", ExceptionType.Format, returnValue);
                    }
                }
                int version = Int32.Parse(match.Groups["str_idx"].Value);
                // Keeps only the text after the ';' that closes the field following '#', so the
                // split below starts at the first symbol record.
                returnValue = returnValue.Substring(returnValue.IndexOf(';', returnValue.IndexOf('#')) + 1);
                last = match.Groups["Last"].Value.Equals("0") ? false : true;
                string[] elements = returnValue.Split(';');
                // Create advances i by reference past the fields it consumed. The last split
                // piece, after the final ';', is never taken as a record start.
                for (int i = 0; i < elements.Length - 1; )
                {
                    result.Add(RobSymbolFactory.Create(elements, version, ref i));
                    // mark counts symbols received so far and ignores the reply's Mark field. For
                    // example, a first page of 5 symbols with Last 0 makes the next request start
                    // "5 -1".
                    mark++;
                }
            } while (!last);

            return result;
        }

        /// <summary>
        /// Helper function to fetch symbols while not exceeding the RAP limit
        /// </summary>
        /// <param name="rcp">the robotcommunicationprotocol to use for fetching the symbols</param>
        /// <param name="url">the url to find symbols 'under'</param>
        /// <param name="type">the type of the symbols to search for</param>
        /// <returns>A List of RobSymbolBase objects, or an empty list</returns>
        public static List<RobSymbolBase> SearchSymbols(RobotCommunicationProtocol rcp, string url, string type, RobSymbolSearchMethod robSearchMethod, string contextUrl)
        {
            // Defaults to data symbols, Output All and no additional options.
            return SearchSymbols(rcp, url, type, robSearchMethod, contextUrl, SymbolType.Data, RobSymbolSearchOutput.All, string.Empty);
        }

        public static List<RobSymbolBase> SearchSymbols(RobotCommunicationProtocol rcp, string url, string type, RobSymbolSearchMethod robSearchMethod, string contextUrl, SymbolType symbolType, RobSymbolSearchOutput robSymbolSearchOutput, string additionalOptions)
        {
            StringBuilder sb = new StringBuilder();
            // "-View" is sent only for a defined search method. Otherwise the string begins with "
            // -URL".
            if (robSearchMethod != RobSymbolSearchMethod.Undefined)
            {
                sb.Append("-View ");
                sb.Append(((int)robSearchMethod).ToString());
            }
            sb.Append(" -URL ");
            // Sends the context url from "RAPID" on. If "/RAPID" is absent, IndexOf returns -1,
            // the +1 makes it 0, and the whole url is sent.
            sb.Append(contextUrl.Substring(contextUrl.IndexOf("/RAPID") + 1));
            sb.Append(" -Recursive");
            sb.Append(" -SymTyp ");
            sb.Append((int)symbolType);
            if (!String.IsNullOrEmpty(type))
            {
                // A type starting with "rapid/" is sent quoted as -TypURL, and any other non-empty
                // type as -DatTyp.
                if (type.StartsWith("rapid/", StringComparison.OrdinalIgnoreCase))
                    sb.Append(" -TypURL \"");
                else
                    sb.Append(" -DatTyp \"");
                sb.Append(type);
                sb.Append("\"");
            }
            sb.Append(" -Output ");
            sb.Append((int)robSymbolSearchOutput);
            // Appended with no separator, so additionalOptions must start with its own space.
            if (!String.IsNullOrEmpty(additionalOptions))
                sb.Append(additionalOptions);

            return SearchSymbolsBody(rcp, url, sb.ToString());
        }


        public static List<RobSymbolBase> SearchSymbolsByRegularExpression(RobotCommunicationProtocol rcp, string url, bool recursive, RobSymbolSearchOutput robSymbolSearchOutput, string type, RobSymbolSearchMethod robSymbolSearchMethod, string contextUrl, SymbolType symbolType)
        {
            // Unlike SearchSymbols, the context url is sent whole and -Recursive is optional.
            // -EqRef and "-VarTyp 3" are always added, and -TypURL is chosen for types starting
            // with "/rapid".
            StringBuilder sb = new StringBuilder();
            sb.Append(" -URL ");
            sb.Append(contextUrl);
            if (recursive)
                sb.Append(" -Recursive");
            sb.Append(" -Output ");
            sb.Append((int)robSymbolSearchOutput);
            sb.Append(" -SymTyp ");
            sb.Append((int)symbolType);
            sb.Append(" -EqRef");
            sb.Append(" -VarTyp 3");
            if (!String.IsNullOrEmpty(type))
            {
                if (type.StartsWith("/rapid", StringComparison.OrdinalIgnoreCase))
                    sb.Append(" -TypURL \"");
                else
                    sb.Append(" -DatTyp \"");
                sb.Append(type);
                sb.Append("\"");
            }

            return SearchSymbolsBody(rcp, url, sb.ToString());
        }
    }
}
