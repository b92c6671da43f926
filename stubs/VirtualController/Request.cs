// Stand-in for an IRC5 paint robot controller: one RCP request and its reply.
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// One request of a client: GET, SET, QSEND, QSENDB or SUB, with its url relative to the controller
    /// ("" for the controller itself, "RAPID/T_ROB1", "CONFIG/EIO", ...).
    /// </summary>
    public class Request
    {
        public Session Session;
        public string Op;
        public string Url;
        public string Property;
        public string Args;
        public byte[] Buffer;

        public bool Is(string op, string url, string property)
        {
            return Op == op && string.Equals(Url, url, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Property, property, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value of an option "-Name value" or -Name "quoted value" of the arguments, or null.
        /// </summary>
        public string Arg(string name)
        {
            return Option(Args, name);
        }

        public static string Option(string text, string name)
        {
            Match m = Regex.Match(text ?? "", @"(?:^|\s)-" + Regex.Escape(name) + @"(?:\s+(?:""(?<v>[^""]*)""|(?<v>(?!-\D)[^\s]+)))?(?=\s|$)");
            return m.Success ? m.Groups["v"].Value : null;
        }

        /// <summary>
        /// The url's path below the controller's url, without the leading host segment and outer slashes.
        /// </summary>
        public static string Normalize(string url)
        {
            url = (url ?? "").Trim('/');
            int slash = url.IndexOf('/');
            return slash < 0 ? "" : url.Substring(slash + 1).Trim('/');
        }

        public override string ToString()
        {
            return Op + " " + Url + " " + Property + " " + Args;
        }
    }

    /// <summary>
    /// A return code and a result text.
    /// </summary>
    public class Reply
    {
        public const uint S_OK = 0x00048000;
        public const uint E_NOTIMPL = 0xC0048402;
        public const uint E_REJECT = 0xC0048407;
        public const uint E_INVALIDARG = 0xC0048409;

        public uint Hr;
        public string Result;

        public Reply(uint hr, string result)
        {
            Hr = hr;
            Result = result ?? "";
        }

        public static Reply Ok(string result = "")
        {
            return new Reply(S_OK, result);
        }

        public static Reply Error(uint hr = E_INVALIDARG, string result = "")
        {
            return new Reply(hr, result);
        }

        /// <summary>
        /// All the items at once, as RCP.GetArray reads them: "-noelts,all,mark,cc N,1,N,0" and a tab before each item.
        /// </summary>
        public static Reply Array(IEnumerable<string> items)
        {
            List<string> list = items.ToList();
            return Ok("-noelts,all,mark,cc " + list.Count + ",1," + list.Count + ",0" + string.Concat(list.Select(i => "\t" + i)));
        }
    }
}
