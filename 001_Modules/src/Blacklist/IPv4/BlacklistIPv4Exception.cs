using System;
using System.Text;

namespace Modules.Blacklist.IPv4
{
    /// <summary>
    /// Exception occurs a problem regarding BlacklistIPv4.
    /// </summary>
    public class BlacklistIPv4Exception : Exception
    {
        /// <summary>
        /// Exception message for if file was not created.
        /// </summary>
        public const string FileWasNotCreated = "File was not created";

        /// <summary>
        /// Exception message for if file does not exist.
        /// </summary>
        public const string FileDoesNotExist = "File does not exist";

        /// <summary>
        /// Constructor to log in which file and table the problem occured.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="filePath">Optional, database file path which generated the exception.</param>
        /// <param name="table">Optional, database table name which generated the exception.</param>
        /// <param name="context">Optional, code context which generated the exception.</param>
        /// <param name="innerException">Optional inner exception.</param>
        public BlacklistIPv4Exception(string message, string filePath = null, string table = null, string context = null, Exception innerException = null)
        : base(FormatMessage(message, filePath, table, context), innerException)
        {
        }

        /// <summary>
        /// Formats the exception message.
        /// </summary>
        /// <param name="message">The base exception message.</param>
        /// <param name="filePath">The database file path.</param>
        /// <param name="table">The database table name.</param>
        /// <param name="context">The code context.</param>
        /// <returns>Returns a formatted message.</returns>
        private static string FormatMessage(string message, string filePath, string table, string context)
        {
            // The base message always comes first; each optional part is appended only if present.
            StringBuilder stringBuilder = new StringBuilder(message);

            // Null and empty paths are both omitted.
            if (!string.IsNullOrEmpty(filePath))
            {
                // Example: "File does not exist - Path: data.db".
                stringBuilder.Append(" - Path: " + filePath);
            }

            // The table name is added after the path when both are given.
            if (!string.IsNullOrEmpty(table))
            {
                // Example suffix: " - Table: blacklist_ipv4".
                stringBuilder.Append(" - Table: " + table);
            }

            // Context always comes last.
            if (!string.IsNullOrEmpty(context))
            {
                // Parts are separated by " - " with no trailing separator.
                stringBuilder.Append(" - Context: " + context);
            }

            // The formatted text becomes the Exception.Message through the base constructor.
            return stringBuilder.ToString();
        }
    }
}
