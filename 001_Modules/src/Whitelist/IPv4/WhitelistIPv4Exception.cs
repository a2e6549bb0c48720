/*
 * Builds an exception message from the given text, then appends the optional path, table and
 * context parts. Each part is added only when it is non-empty. Two shared message texts are
 * provided for a database file that is missing or could not be created.
 */
using System;
using System.Text;

namespace Modules.Whitelist.IPv4
{
    public class WhitelistIPv4Exception : Exception
    {
        public const string FileWasNotCreated = "File was not created";
        public const string FileDoesNotExist = "File does not exist";

        public WhitelistIPv4Exception(string message, string? filePath = null, string? table = null, string? context = null, Exception? innerException = null): base(FormatMessage(message, filePath, table, context), innerException)
        {

        }

        /// <summary>
        /// Example: message "File was not created" with filePath "a.db" and no table or context
        /// gives "File was not created - Path: a.db". Null and empty values are both skipped.
        /// </summary>
        private static string FormatMessage(string message, string? filePath, string? table, string? context)
        {
            var builder = new StringBuilder(message);

            if (!string.IsNullOrEmpty(filePath))
            {
                builder.Append($" - Path: {filePath}");
            }

            if (!string.IsNullOrEmpty(table))
            {
                builder.Append($" - Table: {table}");
            }

            if (!string.IsNullOrEmpty(context))
            {
                builder.Append($" - Context: {context}");
            }

            return builder.ToString();
        }
    }
}
