/*
 * Caches one MainViewModel and one SettingsViewModel in static fields, building each on first
 * access with the view interface assigned beforehand. IMainView and ISettingsView must therefore
 * be set before the matching property is read. The Clear methods drop a cached instance so that
 * the next access builds a new one.
 */
using ThemeManager.Views;

namespace ThemeManager.ViewModels
{
    public class ViewModelLocator
    {
        private static MainViewModel _mainViewModel = null;
        private static SettingsViewModel _settingsViewModel = null;

        public static IMainView IMainView { get; set; }

        public static MainViewModel MainViewModel
        {
            get { return _mainViewModel ?? (_mainViewModel = new MainViewModel(IMainView)); }
        }

        public static void ClearMainViewModel()
        {
            _mainViewModel = null;
        }

        public static ISettingsView ISettingsView { get; set; }
        public static SettingsViewModel SettingsViewModel
        {
            get { return _settingsViewModel ?? (_settingsViewModel = new SettingsViewModel(ISettingsView)); }
        }

        public static void ClearSettingsViewModel()
        {
            _settingsViewModel = null;
        }

        public static void Cleanup()
        {
            ClearMainViewModel();
            ClearSettingsViewModel();
        }

    }
}
