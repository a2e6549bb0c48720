using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Modules.Whitelist.Sources
{
    /// <summary>
    /// WhitelistSourcesCreateCommand static class containing commands to create external whitelist sources.
    /// </summary>
    [ComVisible(true)]
    public static class WhitelistSourcesCreateCommand
    {
        /// <summary>
        /// Prepares file with whitelist source and returns instance of WhitelistSource.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="lines"></param>
        /// <param name="group"></param>
        /// <param name="type"></param>
        /// <param name="tags"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public static WhitelistSourceModel PrepareWhitelistSourceFile(
          string name,
          string description,
          string[] lines,
          string group,
          string type,
          string tags,
          bool enabled)
        {
            // GetRandomFileName gives a name such as "abcd1234.xyz"; removing the dot and adding
            // ".txt" gives "abcd1234xyz.txt".
            string fileName = Path.GetRandomFileName().Replace(".", "") + ".txt";
            // This changes the caller's array in place, and a null element throws before any file
            // is written.
            for (int index = 0; index < lines.Length; ++index)
                lines[index] = lines[index].Replace("\n", string.Empty);
            string excludesDirectory = Config.WhitelistSourcesConfiguration.ExcludesDirectory;
            // CreateDirectory also creates missing parent folders; the existence check only skips
            // the call.
            if (!Directory.Exists(excludesDirectory))
                Directory.CreateDirectory(excludesDirectory);
            string path = Path.Combine(excludesDirectory, fileName);
            // WriteAllLines ends each line with a newline and replaces any existing file at the
            // same path.
            File.WriteAllLines(path, lines);
            // The file path becomes Value, which ValidateValue later checks exists for the "local"
            // type.
            return new WhitelistSourceModel(name, path, description, group, type, tags, enabled);
        }

    }
}
