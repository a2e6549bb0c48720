/*
 * Exception for IPv6 blacklist failures; its message gets any given path, table and context
 * appended.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Modules.Blacklist.IPv6
{
    [ComVisible(true)]
    public class BlacklistIPv6Exception : Exception
    {
        /// <summary>
        /// Shared message texts that callers pass as the message argument, as the migration does
        /// when a database file fails to appear.
        /// </summary>
        public const string FileWasNotCreated = "File was not created";
        public const string FileDoesNotExist = "File does not exist";

        public BlacklistIPv6Exception(string message, string filePath = null, string table = null, string context = null, Exception innerException = null)
            : base(FormatMessage(message, filePath, table, context), innerException)
        {
        }

        /// <summary>
        /// Appends each non-empty part in the fixed order path, table, context. For example, "File
        /// does not exist" with only table "blacklist_ipv6" becomes "File does not exist - Table:
        /// blacklist_ipv6".
        /// </summary>
        private static string FormatMessage(string message, string filePath, string table, string context)
        {
            StringBuilder messageBuilder = new StringBuilder(message);

            if (!string.IsNullOrEmpty(filePath))
            {
                messageBuilder.Append($" - Path: {filePath}");
            }

            if (!string.IsNullOrEmpty(table))
            {
                messageBuilder.Append($" - Table: {table}");
            }

            if (!string.IsNullOrEmpty(context))
            {
                messageBuilder.Append($" - Context: {context}");
            }

            return messageBuilder.ToString();
        }
    }
}
