/*
 * Checks that first use of Dal builds the settings store from its template with default values,
 * and that saved settings are read back through the typed getters.
 */
using System;
using System.IO;
using Core;
using DAL;
using Xunit;

namespace ThemeManager.Tests
{
    [Collection("Profile")]
    public class DalSettingsTests
    {
        [Fact]
        public void StoreIsCreatedFromTemplateAndKeepsSavedSettings()
        {
            Dal dal = Dal.Instance;

            // The database file sits under the profile's Database folder.
            Assert.True(File.Exists(Common.Instance.AppDataPath + "\\Database\\thememanager.db"));
            Assert.Equal(1.0, dal.GetVersion());
            Assert.Equal("Every time", dal.GetUpdatePeriod());
            Assert.False(dal.GetAutomaticallyDownload());
            Assert.True(dal.GetNotifyThemeManager());
            // The last update starts at 1 January 2000.
            Assert.Equal(new DateTime(2000, 1, 1), dal.GetLastUpdate());

            // Values are saved as strings, so the booleans go in as their ToString text and come
            // back as bools.
            dal.SaveSettings("periodic_update", "Monthly");
            dal.SaveSettings("automatically_download", true.ToString());
            dal.SaveSettings("notify_theme_manager", false.ToString());

            Assert.Equal("Monthly", dal.GetUpdatePeriod());
            Assert.True(dal.GetAutomaticallyDownload());
            Assert.False(dal.GetNotifyThemeManager());
        }
    }
}
