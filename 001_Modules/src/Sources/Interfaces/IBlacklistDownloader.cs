/*
 * Declares downloading a blacklist source, moving a checked file from a temporary directory to a
 * final one, updating a sync date, and resolving both directories for a source.
 */
using System.Runtime.InteropServices;

namespace Modules.Sources.Interfaces
{
    [ComVisible(true)]
    public interface IBlacklistDownloader
    {
        void OverrideBaseDirectory(string directory);
        bool DownloadBlacklist(BlacklistSourceModel source);
        /// <summary>
        /// commentNonIp defaults to true, so callers that omit it get that behavior.
        /// </summary>
        void ValidateAndMoveFile(string tempDirectory, string finalDirectory, bool commentNonIp = true);
        BlacklistSourceModel UpdateLatestSyncDate(BlacklistSourceModel source);
        string GetTemporaryDirectory(BlacklistSourceModel source);
        string GetFinalDirectory(BlacklistSourceModel source);
    }
}
