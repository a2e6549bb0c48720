using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Modules.Whitelist.Sources
{
    /// <summary>
    /// WhitelistSources exception.
    /// </summary>
    [ComVisible(true)]
    public class WhitelistSourcesException : Exception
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
        /// Model is invalid constant.
        /// </summary>
        public const string ModelIsInvalid = "Model is invalid";

        /// <summary>
        /// Table does not exist constant.
        /// </summary>
        public const string TableDoesNotExist = "Table does not exist";

        /// <summary>
        /// Constructor accepting any of available parameters.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="filePath"></param>
        /// <param name="table"></param>
        /// <param name="context"></param>
        /// <param name="innerException"></param>
        public WhitelistSourcesException(
          string message,
          string filePath = null,
          string table = null,
          string context = null,
          Exception innerException = null)
          : base(FormatMessage(message, filePath, table, context), innerException)
        {
        }

        /// <summary>
        /// Format message from exception parameters.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="filePath"></param>
        /// <param name="table"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private static string FormatMessage(
          string message,
          string filePath,
          string table,
          string context)
        {
            // Each part is added only when non-empty; for example ("File does not exist", "a.db")
            // gives "File does not exist - Path: a.db".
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
