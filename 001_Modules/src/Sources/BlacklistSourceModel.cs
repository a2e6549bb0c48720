using System.Runtime.InteropServices;

namespace Modules.Sources
{
    /// <summary>
    /// Represents a blacklist source model: a list to download from Value.
    /// </summary>
    [ComVisible(true)]
    public class BlacklistSourceModel
    {
        /// <summary>
        /// BlacklistSourceModel constructor.
        /// </summary>
        /// <param name="name">Model name.</param>
        /// <param name="value">Model value (the address of the list).</param>
        /// <param name="description">Model description.</param>
        /// <param name="sourceType">Model sourceType.</param>
        /// <param name="enabled">Model enabled state.</param>
        public BlacklistSourceModel(string name, string value, string description, string sourceType, bool enabled)
            : this(0, name, value, description, sourceType, enabled, null, null, null)
        {
        }

        /// <summary>
        /// BlacklistSourceModel constructor, used by the repository when reading rows.
        /// </summary>
        public BlacklistSourceModel(long id, string name, string value, string description, string sourceType, bool enabled, string latestSync, string createdAt, string updatedAt)
        {
            Id = id;
            Name = name;
            Value = value;
            Description = description;
            SourceType = sourceType;
            Enabled = enabled;
            LatestSync = latestSync;
            CreatedAt = createdAt;
            UpdatedAt = updatedAt;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public string SourceType { get; set; }

        public bool Enabled { get; set; }

        public string LatestSync { get; private set; }

        public string CreatedAt { get; set; }

        public string UpdatedAt { get; set; }

        public long Id { get; private set; }

        /// <summary>
        /// Method to set created id after object insertion.
        /// </summary>
        public void SetCreatedId(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Method to set latest sync date before UpdateLatestSync writes it.
        /// </summary>
        public void SetLatestSync(string latestSync)
        {
            LatestSync = latestSync;
        }
    }
}
