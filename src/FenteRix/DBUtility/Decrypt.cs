/*
 * Turns Base64 text back into a UTF-8 string; text that is not valid Base64 makes
 * Convert.FromBase64String throw a FormatException.
 */
using System;
using System.Text;

namespace DBUtility
{
    public static class Decrypt
    {
        /// <summary>
        /// Base64解码为UTF-8文本，格式错误时抛出异常
        /// </summary>
        public static string Base64Decode(string code)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(code));
        }
    }
}
