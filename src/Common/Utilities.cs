using System.Text;

namespace TelreRo.Common
{
    public static class Utilities
    {
        /// <summary>
        /// Doubles each apostrophe so that the string can stand inside a quoted filter value.
        /// </summary>
        public static string EscapeApostrophes(string s)
        {
            return s.Replace("'", "''");
        }

        public static byte[] ConvertStringToByteArray(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
