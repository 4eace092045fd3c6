/*
 * Wraps Velopack updates against the configured update address, creating a fresh UpdateManager on
 * each call. Callers check for an update first, then download the returned release with a progress
 * callback, and finally apply it and restart.
 */
using System;
using System.Threading.Tasks;
using Velopack;

namespace Depo_ve_Üretim_Takip.Services
{
    public static class UpdateService
    {
        private static UpdateManager Manager() => new UpdateManager(GlobalSettings.UpdateUrl);

        // Güncelleme adresi yoksa, uygulama Velopack ile kurulmamışsa ya da yeni sürüm yoksa null
        public static async Task<UpdateInfo?> CheckForUpdateAsync()
        {
            if (string.IsNullOrWhiteSpace(GlobalSettings.UpdateUrl)) return null;
            var manager = Manager();
            if (!manager.IsInstalled) return null;
            return await manager.CheckForUpdatesAsync();
        }

        public static Task DownloadAndApplyAsync(UpdateInfo info, Action<int> progress)
            => Manager().DownloadUpdatesAsync(info, progress);

        /// <summary>
        /// Applies the full release found by the check, then restarts the application.
        /// </summary>
        public static void RestartAndApply(UpdateInfo info)
            => Manager().ApplyUpdatesAndRestart(info.TargetFullRelease);
    }
}
