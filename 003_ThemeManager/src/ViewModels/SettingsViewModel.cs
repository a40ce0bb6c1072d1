/*
 * Edits the update settings in a settings window. The constructor copies the period, auto-download
 * and notify values from SettingsModel into dependency properties the view binds to. SaveSettings
 * writes them back through the Dal and then closes the window. Closing, whether saved or not,
 * drops this instance from ViewModelLocator, so the next window gets a fresh view model that reads
 * the stored values again.
 */
using System.Windows;
using System.Windows.Input;
using ThemeManager.Commands;
using ThemeManager.Models;
using ThemeManager.Views;
using DAL;

namespace ThemeManager.ViewModels
{
    sealed public class SettingsViewModel : ViewModelBase
    {
        private ISettingsView _iView = null;
        private SettingsModel _model = null;

        private DelegateCommand _saveSettingsCommand = null;
        private DelegateCommand _exitCommand = null;
        public SettingsViewModel(ISettingsView iView)
        {
            _iView = iView; 
            _model = new SettingsModel();
            UpdatePeriod = _model.UpdatePeriod;
            AutomaticallyDownload = _model.AutomaticallyDownload;
            NotifyThemeManager = _model.NotifyThemeManager;
        }

        #region Variables
        public double Version
        {
            get
            {
                return _model.Version;
            }
        }
        /// <summary>
        /// Registered with no metadata, so the default is null for this string and false for the
        /// two bool properties.
        /// </summary>
        public static readonly DependencyProperty UpdatePeriodProperty =
            DependencyProperty.Register("UpdatePeriod", typeof(string), typeof(SettingsViewModel));
        public string UpdatePeriod
        {
            get => (string) GetValue(UpdatePeriodProperty);
            set => SetValue(UpdatePeriodProperty, value);
        }

        public static readonly DependencyProperty AutomaticallyDownloadProperty =
            DependencyProperty.Register("AutomaticallyDownload", typeof(bool), typeof(SettingsViewModel));
        public bool AutomaticallyDownload
        {
            get => (bool) GetValue(AutomaticallyDownloadProperty);
            set => SetValue(AutomaticallyDownloadProperty, value);
        }

        public static readonly DependencyProperty NotifyThemeManagerProperty =
            DependencyProperty.Register("NotifyThemeManager", typeof(bool), typeof(SettingsViewModel));
        public bool NotifyThemeManager
        {
            get => (bool) GetValue(NotifyThemeManagerProperty);
            set => SetValue(NotifyThemeManagerProperty, value);
        }
        #endregion

        #region Commands
        public ICommand SaveSettingsCommand
        {
            get { return _saveSettingsCommand ?? (_saveSettingsCommand = new DelegateCommand(SaveSettings)); }
        }
        private void SaveSettings()
        {
            // Bools are stored through ToString, so the saved values are "True" or "False"; the
            // period is saved as the string entered.
            Dal.Instance.SaveSettings("periodic_update", UpdatePeriod);
            Dal.Instance.SaveSettings("automatically_download", AutomaticallyDownload.ToString());
            Dal.Instance.SaveSettings("notify_theme_manager", NotifyThemeManager.ToString());
            Exit();
        }

        public ICommand ExitCommand
        {
            get { return _exitCommand ?? (_exitCommand = new DelegateCommand(Exit)); }
        }
        private void Exit()
        {
            _iView.Exit();
            // Dropping the cached instance means unsaved edits are gone when the window reopens.
            ViewModelLocator.ClearSettingsViewModel();
        }
        #endregion

      
    }
}
