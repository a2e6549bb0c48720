/*
 * An exception for blacklist source storage whose message starts with a fixed reason and then adds
 * the file path, table and context when they are given.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Modules.Sources
{
    /// <summary>
    /// BlacklistSources exception.
    /// </summary>
    [ComVisible(true)]
    public class BlacklistSourcesModelException : Exception
    {
        public const string FileWasNotCreated = "File was not created";
        public const string FileDoesNotExist = "File does not exist";
        public const string ModelIsInvalid = "Model is invalid";

        public BlacklistSourcesModelException(
          string message,
          string filePath = null,
          string table = null,
          string context = null,
          Exception innerException = null)
          : base(FormatMessage(message, filePath, table, context), innerException)
        {
        }

        /// <summary>
        /// Null or empty parts are skipped. For example, FileDoesNotExist with path /d/blacklist.db
        /// and no table or context gives "File does not exist - Path: /d/blacklist.db".
        /// </summary>
        private static string FormatMessage(
          string message,
          string filePath,
          string table,
          string context)
        {
            StringBuilder stringBuilder = new StringBuilder(message);
            if (!string.IsNullOrEmpty(filePath))
                stringBuilder.Append(" - Path: " + filePath);
            if (!string.IsNullOrEmpty(table))
                stringBuilder.Append(" - Table: " + table);
            if (!string.IsNullOrEmpty(context))
                stringBuilder.Append(" - Context: " + context);
            return stringBuilder.ToString();
        }
    }
}
