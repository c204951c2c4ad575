/*
 * Converts text to and from strings of hex digits, with one group of digits for each character
 * code.
 */
namespace Cognex.NetworkServer.ControlService.Application
{
    public static class HexStringHelper
    {
        public static string ConvertStringToHex(string asciiString)
        {
            string hex = string.Empty;
            foreach (char c in asciiString)
            {
                int tmp = c;
                // Each code is padded to at least two lowercase digits: 'A' gives "41" and a
                // newline gives "0a"; codes above 255 give three or four digits.
                hex += string.Format("{0:x2}", System.Convert.ToUInt32(tmp.ToString()));
            }
            return hex;
        }

        public static string ConvertHexToString(string hexValue)
        {
            string StrValue = string.Empty;
            while (hexValue.Length > 0)
            {
                if (hexValue.Length <= 1)
                    break;

                try
                {
                    StrValue += System.Convert.ToChar(System.Convert.ToUInt32(hexValue.Substring(0, 2), 16)).ToString();
                    hexValue = hexValue.Substring(2, hexValue.Length - 2);
                }
                catch
                {
                    // When a pair fails to parse, one leading digit is dropped and parsing
                    // resumes; a final odd digit is ignored. For example, "4g41" becomes "A".
                    hexValue = hexValue.Substring(1, hexValue.Length - 1);
                }
            }
            return StrValue;
        }

    }
}
