/*
 * Backs the main screen: it loads category lists from MainModel and exposes the themes of the
 * selected category and of the selected installed category. Selecting a theme records it as
 * installed and refreshes both lists. It then applies the theme, or asks Updater to download it
 * when it has no local file. Updater's DownloadThemeComplate then calls ApplyTheme again with the
 * file in place. Updater's UpdateComplate reloads the catalogue on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Core.BusinessObjects;
using System.Windows;
using System.Windows.Input;
using ThemeManager.Commands;
using ThemeManager.Models;
using ThemeManager.Views;
using DAL;
using System.Diagnostics;

namespace ThemeManager.ViewModels
{
    sealed public class MainViewModel : ViewModelBase
    {
        #region Variables
        private IMainView _iView = null;
        private MainModel _model = null;
        private List<Category> _categories = new List<Category>();
        private List<Category> _installedCategories = new List<Category>();
        private ObservableCollection<Theme> _themes = new ObservableCollection<Theme>();
        private ObservableCollection<Theme> _installedThemes = new ObservableCollection<Theme>();

        private Category _selectedCategory = null;
        private Category _selectedInstalledCategory = null;
        private Theme _selectedTheme = null;

        private DelegateCommand _deleteThemeCommand = null;
        private DelegateCommand _settingsCommand = null;
        private DelegateCommand _moreInfoCommand = null;
        private DelegateCommand _homePageCommand= null;
         #endregion

        public MainViewModel(IMainView iView)
        {
            // The view is kept for DeleteThemes, which asks it for the selected installed themes.
            _iView = iView;
            _model = new MainModel();
            Categories = _model.Categories;
            InstalledCategories = _model.InstalledCategories;

            Updater.Instance.UpdateComplate += UpdateComplate;
            Updater.Instance.DownloadThemeComplate += DownloadThemeComplate;
        }

        #region Properties
        public List<Category> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                // A null value is ignored and the previous list stays bound; the same holds for
                // InstalledCategories.
                if (value != null)
                {
                    _categories = value;
                    OnPropertyChanged("Categories");
                }
            }
        }

        public List<Category> InstalledCategories
        {
            get
            {
                return _installedCategories;
            }
            set
            {
                if (value != null)
                {
                    _installedCategories = value;
                    OnPropertyChanged("InstalledCategories");
                }
            }
        }

        public ObservableCollection<Theme> Themes
        {
            get { return _themes; }
            set
            {
                _themes = value;
                OnPropertyChanged("Themes");
            }
        }
        public ObservableCollection<Theme> InstalledThemes
        {
            get { return _installedThemes; }
            set
            {
                _installedThemes = value;
                OnPropertyChanged("InstalledThemes");
            }
        }

        /// <summary>
        /// Setting a category points Themes at that category's own collection, the same object
        /// rather than a copy. Null is ignored, and no change notification is raised for the
        /// selection itself.
        /// </summary>
        public Category SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                if (value != null)
                {
                    _selectedCategory = value;
                    Themes = _selectedCategory.Themes;
                }
            }
        }
        
        public Category SelectedInstalledCategory
        {
            get
            {
                return _selectedInstalledCategory;
            }
            set
            {
                if (value != null)
                {
                    _selectedInstalledCategory = value;
                    InstalledThemes = _selectedInstalledCategory.Themes;
                }
            }
        }

        public Theme SelectedTheme
        {
            get
            {
                return _selectedTheme;
            }
            set
            {
                // Selecting a theme is the install action: it is recorded as installed, both
                // category lists are reloaded, and then the theme is applied or downloaded.
                if (value != null)
                {
                    _selectedTheme = value;
                    Dal.Instance.AddThemeToInstalled(_selectedTheme);
                    UpdateInstalledCategories();
                    ApplyTheme(_selectedTheme);
                }
            }
        }

        private void ApplyTheme(Theme theme)
        {
            // An empty FilePath means the file is not on disk yet. The download runs first, and
            // DownloadThemeComplate brings the theme back here with FilePath set.
            if (string.IsNullOrEmpty(theme.FilePath))
                Updater.Instance.DownloadTheme(theme);
            else
            {
                ThemeManager.Models.ThemeManager.Instance.ApplyTheme(theme);
            }
        }
        #endregion

        /// <summary>
        /// Matches names case-insensitively by upper-casing both sides, across every category
        /// except ID -1, and replaces Themes with the matches. For example "blue" matches "Deep
        /// Blue"; empty text matches every theme.
        /// </summary>
        public void Search(string searchText)
        {
            string searchTextInUpper = searchText.ToUpper();
            ObservableCollection<Theme> themesFoundCollection = new ObservableCollection<Theme>();
            foreach (Category category in _model.Categories)
            {
                if (category.ID == -1)
                    continue;
                foreach (Theme theme in category.Themes)
                {
                    if (theme.Name.ToUpper().Contains(searchTextInUpper))
                        themesFoundCollection.Add(theme);
                }
            }
            Themes = themesFoundCollection;
        }      

        #region Commands
        public ICommand DeleteThemeCommand
        {
            // Each command is created on first access and reused afterwards.
            get { return _deleteThemeCommand ?? (_deleteThemeCommand = new DelegateCommand(DeleteThemes)); }
        }
        private void DeleteThemes()
        {
            // The selection comes from the view; nothing happens when it is null or empty.
            List<Theme> selectedThemes = _iView.GetInstallSelectedThemes();
            if (selectedThemes == null || selectedThemes.Count == 0)
                return;
            ThemeManager.Models.ThemeManager.Instance.DeleteThemes(selectedThemes);
            for (int i = 0; i < selectedThemes.Count; i++)
            {
                // When InstalledThemes was set from SelectedInstalledCategory, this also removes
                // the theme from that category's own collection, since both are the same object.
                InstalledThemes.Remove(selectedThemes[i]);
            }
            UpdateInstalledCategories();
        }

        public ICommand SettingsCommand
        {
            get { return _settingsCommand ?? (_settingsCommand = new DelegateCommand(Settings)); }
        }
        private void Settings()
        {
            App.ShowWindow("SettingsView");
        }

       
        public ICommand MoreInfoCommand
        {
            get { return _moreInfoCommand ?? (_moreInfoCommand = new DelegateCommand(MoreInfo)); }
        }
        private void MoreInfo()
        {
            Process.Start("http://www.support-site.example/theme-manager-support.htm");
        }

        public ICommand HomePageCommand
        {
            get { return _homePageCommand ?? (_homePageCommand = new DelegateCommand(HomePage)); }
        }
        private void HomePage()
        {
            Process.Start("http://www.home-site.example");
        }
        #endregion

        #region Events
        private void UpdateComplate(object sender, EventArgs e)
        {
            // Raised on Updater's worker thread, so the reload runs through the Dispatcher. Only
            // Categories is refreshed; installed categories stay as they were.
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 _model.UpdateModel();
                                                 Categories = _model.Categories;
                                             }));
        }

        /// <summary>
        /// Used after install and delete. Installed categories are reloaded first, then the full
        /// catalogue, replacing both bound lists.
        /// </summary>
        private void UpdateInstalledCategories()
        {
            _model.UpdateInstalledCategories();
            InstalledCategories = _model.InstalledCategories;

            _model.UpdateModel();
            Categories = _model.Categories;
        }

        private void DownloadThemeComplate(object sender, EventArgs e)
        {
            // The sender is the Theme that just downloaded; its FilePath is now set, so ApplyTheme
            // applies it instead of downloading again.
            ApplyTheme((Theme)sender);
        }
        #endregion
    }
}
