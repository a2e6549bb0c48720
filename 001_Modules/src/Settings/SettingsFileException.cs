namespace Modules.Settings
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// SettingsFileException - Settings file exception.
    /// </summary>
    [ComVisible(true)]
    public class SettingsFileException : Exception
    {
        /// <summary>
        /// Constant FileDoesNotExist - File does not exist.
        /// </summary>
        public const string FileDoesNotExist = "File does not exist";

        /// <summary>
        /// Constant FileIsEmpty - File is empty.
        /// </summary>
        public const string FileIsEmpty = "File is empty";

        /// <summary>
        /// Constant FileIsNotSqLiteDatabase - File is not a SQLite database.
        /// </summary>
        public const string FileIsNotSqLiteDatabase = "File is not a SQLite database";

        /// <summary>
        /// Constant FileIsNotSqLiteDatabaseWithCorrectSchema - File is not a SQLite database with correct schema.
        /// </summary>
        public const string FileIsNotSqLiteDatabaseWithCorrectSchema =
            "File is not a SQLite database with correct schema";

        /// <summary>
        /// Constant FileIsNotSqLiteDatabaseWithCorrectSchemaAndData - File is not a SQLite database with correct schema and data.
        /// </summary>
        public const string FileIsNotSqLiteDatabaseWithCorrectSchemaAndData =
            "File is not a SQLite database with correct schema and data";

        /// <summary>
        /// Constant FileIsNotSqLiteDatabaseWithCorrectSchemaAndDataAndDataIsNotCorrupted - File is not a SQLite database with correct schema and data and data is not corrupted.
        /// </summary>
        public const string FileIsNotSqLiteDatabaseWithCorrectSchemaAndDataAndDataIsNotCorrupted =
            "File is not a SQLite database with correct schema and data and data is not corrupted";

        /// <summary>
        /// Constant FileWasNotCreated - File was not created.
        /// </summary>
        public const string FileWasNotCreated = "File was not created";

        /// <summary>
        /// Constant GetSettingsStringValueFailed - Unable to get settings string value.
        /// </summary>
        public const string GetSettingsStringValueFailed = "Unable to get settings string value";

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsFileException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="table">The table.</param>
        /// <param name="context">The context.</param>
        /// <param name="innerException">The inner exception.</param>
        public SettingsFileException(string message, string filePath = null, string table = null, string context = null,
            Exception innerException = null)
            : base(FormatMessage(message, filePath, table, context), innerException)
        {
        }

        /// <summary>
        /// Builds the base Exception message, because a message cannot be changed once the instance
        /// exists. Each part is optional and is skipped when it is null or empty, so the result is
        /// never longer than it needs to be.
        /// </summary>
        private static string FormatMessage(string message, string filePath, string table, string context)
        {
            // A null message gives an empty builder rather than an exception. With only a path
            // given, the message comes out as "File is empty - Path: C:\a.db".
            var sb = new StringBuilder(message);
            if (!string.IsNullOrEmpty(filePath))
            {
                // The order is fixed as Path, Table, Context. Each part starts with " - " so the
                // message still reads correctly when any earlier part is left out.
                sb.Append($" - Path: {filePath}");
            }

            if (!string.IsNullOrEmpty(table))
            {
                sb.Append($" - Table: {table}");
            }

            // With all three parts given, the message reads "msg - Path: p - Table: t - Context:
            // c". The inner exception is passed to the base separately and is never written into
            // this text.
            if (!string.IsNullOrEmpty(context))
            {
                sb.Append($" - Context: {context}");
            }

            return sb.ToString();
        }
    }
}
