using System.Runtime.InteropServices;

namespace Modules.Whitelist.Sources
{
    /// <summary>
    /// Represents a whitelist source model.
    /// </summary>
    [ComVisible(true)]
    public class WhitelistSourceModel
    {
        /// <summary>
        /// Only "local" passes ValidateSourceType, so it is the only type a new source can be
        /// created with.
        /// </summary>
        public const string TypeLocal = "local";
        /// <summary>
        /// ValidateWhitelistGroup accepts only this group; the personal and custom groups fail
        /// validation on create.
        /// </summary>
        public const string GroupDefault = "default";
        public const string GroupPersonal = "personal";
        public const string GroupCustom = "custom";
        /// <summary>
        /// The only tag ValidateTags accepts, and it must appear alone or repeated in the comma
        /// list.
        /// </summary>
        public const string TagDefault = "default";

        /// <summary>
        /// WhitelistSourceModel constructor.
        /// </summary>
        public WhitelistSourceModel()
        {
            // Fields start as empty strings rather than null, so Update never has to substitute
            // values for a model built here.
            Name = string.Empty;
            Value = string.Empty;
            Description = string.Empty;
            WhitelistGroup = string.Empty;
            SourceType = string.Empty;
            Tags = string.Empty;
            Enabled = false;
            Id = 0;
            // The three timestamps stay null until the model is read back from the database, whose
            // defaults fill them.
            LatestSync = null;
            CreatedAt = null;
            UpdatedAt = null;
        }

        /// <summary>
        /// WhitelistSourceModel constructor.
        /// </summary>
        /// <param name="name">Model name.</param>
        /// <param name="value">Model value.</param>
        /// <param name="description">Model description.</param>
        /// <param name="whitelistGroup">Model whitelistGroup.</param>
        /// <param name="sourceType">Model sourceType.</param>
        /// <param name="tags">Model tags (comma separated string).</param>
        /// <param name="enabled">Model enabled state.</param>
        public WhitelistSourceModel(string name, string value, string description, string whitelistGroup, string sourceType, string tags, bool enabled)
        {
            // Arguments are stored as given, with no null checks; nulls reach
            // ValidateBeforeCreate, which refuses them.
            Name = name;
            Value = value;
            Description = description;
            WhitelistGroup = whitelistGroup;
            SourceType = sourceType;
            Tags = tags;
            Enabled = enabled;
            // Id stays 0 until SetCreatedId runs after a successful insert; Update and
            // UpdateLatestSync with id 0 match no row.
            Id = 0;
            LatestSync = null;
            CreatedAt = null;
            UpdatedAt = null;
        }

        /// <summary>
        /// WhitelistSourceModel constructor.
        /// </summary>
        /// <param name="id">Model id.</param>
        /// <param name="name">Model name.</param>
        /// <param name="value">Model value.</param>
        /// <param name="description">Model description.</param>
        /// <param name="whitelistGroup">Model whitelistGroup.</param>
        /// <param name="sourceType">Model sourceType.</param>
        /// <param name="tags">Model tags (comma separated string).</param>
        /// <param name="enabled">Model enabled state.</param>
        /// <param name="latestSync">Model latestSync.</param>
        /// <param name="createdAt">Model createdAt.</param>
        /// <param name="updatedAt">Model updatedAt.</param>
        public WhitelistSourceModel(long id, string name, string value, string description, string whitelistGroup, string sourceType, string tags, bool enabled, string latestSync, string createdAt, string updatedAt)
        {
            // Used by the repository when reading rows, so every value arrives as the column's
            // text form.
            Id = id;
            Name = name;
            Value = value;
            Description = description;
            WhitelistGroup = whitelistGroup;
            SourceType = sourceType;
            Tags = tags;
            Enabled = enabled;
            LatestSync = latestSync;
            CreatedAt = createdAt;
            UpdatedAt = updatedAt;
        }

        /// <summary>
        /// Name property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value property.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Description property.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// WhitelistGroup property.
        /// </summary>
        public string WhitelistGroup { get; set; }

        /// <summary>
        /// SourceType property.
        /// </summary>
        public string SourceType { get; set; }

        /// <summary>
        /// Tags property.
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// Enabled property.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// LatestSync property.
        /// </summary>
        public string LatestSync { get; private set; }

        /// <summary>
        /// CreatedAt property.
        /// </summary>
        public string CreatedAt { get; set; }

        /// <summary>
        /// UpdatedAt property.
        /// </summary>
        public string UpdatedAt { get; set; }

        /// <summary>
        /// Id property.
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// Method to set created id after object insertion.
        /// </summary>
        /// <param name="id"></param>
        public void SetCreatedId(long id)
        {
            // Takes the connection's last insert row id, so it must run on the same connection
            // directly after the insert.
            Id = id;
        }

        /// <summary>
        /// Method to set updated id after object insertion.
        /// </summary>
        /// <param name="id"></param>
        public void SetUpdatedId(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Method to set latest sync date after LatestSync flag was changed.
        /// </summary>
        /// <param name="latestSync"></param>
        public void SetLatestSync(string latestSync)
        {
            // LatestSync has a private setter, so this is the only way to change it before
            // UpdateLatestSync writes it.
            LatestSync = latestSync;
        }

        /// <summary>
        /// Method to get Formatted UpdatedAt Timestamp
        /// </summary>
        /// <returns></returns>
        public string FormattedUpdatedAt
        {
            get
            {
                return this.GetFormattedUpdatedAt();
            }
        }

        /// <summary>
        /// Method to return formatted date time.
        /// </summary>
        /// <returns></returns>
        private string GetFormattedUpdatedAt()
        {
            // UpdatedAt is the database text form, null for a model not yet read back.
            return Helpers.DateTimeHelper.FormatDefaultDateTimeFromString(this.UpdatedAt, true, true);
        }
    }
}
