/*
 * Checks a WhitelistSourceModel before the repository inserts it. ValidateBeforeCreate runs one
 * private check per field in a fixed order and throws a WhitelistSourcesException with that
 * field's message at the first failure, so a caller learns of one problem at a time. Only local
 * sources in the default group with default tags pass. The value must name a file that already
 * exists, such as the one PrepareWhitelistSourceFile writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Sources
{
    /// <summary>
    /// WhitelistSourcesValidator class.
    /// </summary>
    [ComVisible(true)]
    public static class WhitelistSourcesValidator
    {
        /// <summary>
        /// Validate model before create method.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        /// <exception cref="WhitelistSourcesException"></exception>
        public static void ValidateBeforeCreate(WhitelistSourceModel model)
        {
            if (model == null)
            {
                throw new WhitelistSourcesException(WhitelistSourcesException.ModelIsInvalid);
            }

            // The order of these checks decides which message is reported when several fields are
            // bad.
            if (!ValidateName(model.Name))
            {
                throw new WhitelistSourcesException("Invalid name.");
            }

            // The value check already requires type local, so a model with any other source type
            // fails here and gets the file message.
            if (!ValidateValue(model.Value, model.SourceType))
            {
                throw new WhitelistSourcesException("Invalid value. File does not exist.");
            }

            if (!ValidateDescription(model.Description))
            {
                throw new WhitelistSourcesException("Invalid description.");
            }

            if (!ValidateWhitelistGroup(model.WhitelistGroup))
            {
                throw new WhitelistSourcesException("Invalid whitelist group.");
            }

            if (!ValidateSourceType(model.SourceType))
            {
                throw new WhitelistSourcesException("Invalid source type.");
            }

            if (!ValidateTags(model.Tags))
            {
                throw new WhitelistSourcesException("Invalid tags.");
            }
        }

        /// <summary>
        /// ValidateName method.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool ValidateName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            int length = name.Length;
            // Length counts UTF-16 code units: "ab" fails, "abc" passes, and a name of 101
            // characters fails.
            return length >= 3 && length <= 100;
        }

        /// <summary>
        /// ValidateValue method.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        private static bool ValidateValue(string value, string sourceType)
        {
            // The comparison is ordinal and case-sensitive, so "Local" fails. File.Exists returns
            // false rather than throwing for a null, empty or inaccessible path.
            return sourceType == WhitelistSourceModel.TypeLocal && File.Exists(value);
        }

        /// <summary>
        /// ValidateDescription method.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        private static bool ValidateDescription(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return false;
            }
            int length = description.Length;
            // Uses the same bounds of 3 to 100 characters as the name.
            return length >= 3 && length <= 100;
        }

        /// <summary>
        /// ValidateWhitelistGroup method.
        /// </summary>
        /// <param name="whitelistGroup"></param>
        /// <returns></returns>
        private static bool ValidateWhitelistGroup(string whitelistGroup)
        {
            // Requires an exact, case-sensitive match, so the personal and custom groups defined
            // on the model are refused here.
            return whitelistGroup == WhitelistSourceModel.GroupDefault;
        }

        /// <summary>
        /// ValidateSourceType method.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        private static bool ValidateSourceType(string sourceType)
        {
            return sourceType == WhitelistSourceModel.TypeLocal;
        }

        /// <summary>
        /// ValidateTags method.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        private static bool ValidateTags(string tags)
        {
            // Split keeps empty parts, so "" or "default," fails, while "default,default" passes.
            if (tags == null)
            {
                return false;
            }
            // The allowed set holds only TagDefault, so "default" is the only accepted tag.
            List<string> predefinedTags = new List<string>()
            {
                WhitelistSourceModel.TagDefault
            };
            // Each part must equal "default" exactly, so " default" with a leading space or
            // "Default" fails.
            return tags.Split(',').All(tag => predefinedTags.Contains(tag));
        }
    }
}
