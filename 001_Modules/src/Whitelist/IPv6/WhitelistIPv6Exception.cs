using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Modules.Whitelist.IPv6
{
    /// <summary>
    /// Exception class for WhitelistIPv6.
    /// </summary>
    [ComVisible(true)]
    public class WhitelistIPv6Exception : Exception
    {
        /// <summary>
        /// File was not created constant.
        /// </summary>
        public const string FileWasNotCreated = "File was not created";

        /// <summary>
        /// File does not exist constant.
        /// </summary>
        public const string FileDoesNotExist = "File does not exist";

        /// <summary>
        /// ExceptionConstructor.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="filePath"></param>
        /// <param name="table"></param>
        /// <param name="context"></param>
        /// <param name="innerException"></param>
        public WhitelistIPv6Exception(string message, string filePath = null, string table = null, string context = null, Exception innerException = null)
          : base(FormatMessage(message, filePath, table, context), innerException)
        {
        }

        /// <summary>
        /// FormatMessage method.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="filePath"></param>
        /// <param name="table"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private static string FormatMessage(string message, string filePath, string table, string context)
        {
            StringBuilder stringBuilder = new StringBuilder(message);
            if (!string.IsNullOrEmpty(filePath))
            {
                stringBuilder.Append(" - Path: " + filePath);
            }
            if (!string.IsNullOrEmpty(table))
            {
                stringBuilder.Append(" - Table: " + table);
            }
            if (!string.IsNullOrEmpty(context))
            {
                stringBuilder.Append(" - Context: " + context);
            }
            return stringBuilder.ToString();
        }
    }
}
