/*
 * Holds a read-only snapshot of the application settings, with each value fetched from the Dal
 * singleton in the constructor.
 */
using DAL;

namespace ThemeManager.Models
{
    public sealed class SettingsModel
    {
        public double Version { get; private set; }
        public string UpdatePeriod { get; private set; }
        public bool AutomaticallyDownload { get; private set; }
        public bool NotifyThemeManager { get; private set; }
        public System.DateTime LatUpdate { get; private set; }

        /// <summary>
        /// Values are read once here, so a later change in the store shows only in a newly created
        /// model.
        /// </summary>
        public SettingsModel()
        {
            Version = Dal.Instance.GetVersion();
            UpdatePeriod = Dal.Instance.GetUpdatePeriod();
            AutomaticallyDownload = Dal.Instance.GetAutomaticallyDownload();
            NotifyThemeManager = Dal.Instance.GetNotifyThemeManager();
            LatUpdate = Dal.Instance.GetLastUpdate();
        }

    }
}
