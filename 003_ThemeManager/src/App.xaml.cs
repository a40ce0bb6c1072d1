/*
 * Wires up the WPF application at startup and gives the rest of the program static helpers that
 * drive the main window from any thread. On startup it shows the main view with its view model,
 * then checks for a new version and refreshes data according to the user's settings. ShowPage,
 * ShowWindow and the progress methods each marshal their work onto the UI thread with
 * Dispatcher.Invoke. The progress helpers share three static control references: ShowProgress
 * fills them, IncrementProgress reads them and HideProgress clears them, so ShowProgress must run
 * first.
 */
namespace ThemeManager
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ThemeManager.Models;
    using ThemeManager.Views;
    using Core;

    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Вызывается при запуске приложения
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribes before any window is created, so exceptions thrown while building the
            // main view are raised through this handler too.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            MainView mainView = new MainView();
            ViewModels.ViewModelLocator.IMainView = mainView;
            mainView.DataContext = ViewModels.ViewModelLocator.MainViewModel;
            mainView.Show();

            bool first = false;

            // The flag is read once here and passed unchanged to whichever UpdateData branch runs
            // below.
            if (Common.Instance.FirstStart)
                first = true;

            SettingsModel settings = new SettingsModel();
            // The notify setting takes precedence: the download flag is consulted only when
            // notification is off, and with both off no version check runs.
            if (settings.NotifyThemeManager)
                Updater.Instance.CheckNewVersion(false);
            else if (settings.AutomaticallyDownload)
                Updater.Instance.CheckNewVersion(true);

            // Exact, case-sensitive string matches; any other period value skips the data update
            // entirely.
            if (settings.UpdatePeriod.Equals("Every time"))
            {
                Updater.Instance.UpdateData(first);
            }
            else if (settings.UpdatePeriod.Equals("Once a day") &&
                settings.LatUpdate < DateTime.Now.AddDays(-1))
            {
                // Runs only when the last update is more than 24 hours old.
                Updater.Instance.UpdateData(first);
            }
            else if (settings.UpdatePeriod.Equals("Monthly") && 
                settings.LatUpdate.Year * 12 + settings.LatUpdate.Month < DateTime.Now.Year * 12 + DateTime.Now.Month)
            {
                // Compares absolute month numbers: a last update in March 2023 gives 2023*12+3 =
                // 24279 and April 2023 gives 24280, so the update runs in any later calendar month
                // but not again within the same month.
                Updater.Instance.UpdateData(first);
            }
        }

        /// <summary>
        /// Отображает на главном экране страницу с заданным названием
        /// </summary>
        /// <param name="namePage">Название страницы</param>
        public static void ShowPage(string namePage)
        {
            // Invoke blocks the caller until the delegate finishes on the UI thread, so this
            // method can be called from background threads.
            Application.Current.Dispatcher.Invoke(delegate
            {
                Page page = null;

                switch (namePage)
                {
                    case "WaitView":
                        page = new WaitView();
                        break;

                    // Hides the frame and leaves page null, so the navigation block below is
                    // skipped and the main window's own content shows through.
                    case "MainView":
                        var frame = (Frame)Application.Current.MainWindow.FindName("PageFrame");
                        frame.Visibility = Visibility.Collapsed;
                        frame.NavigationService.RemoveBackEntry();
                        frame.NavigationService.Refresh();
                        break;
                }

                // Names that match no case leave page null and change nothing.
                if (page != null)
                {
                    var frame = (Frame)Application.Current.MainWindow.FindName("PageFrame");
                    frame.Visibility = Visibility.Visible;
                    frame.NavigationService.RemoveBackEntry();
                    frame.NavigationService.Refresh();
                    frame.Navigate(page);
                }
            });
        }

        /// <summary>
        /// Отображает на главном экране окно с заданным названием
        /// </summary>
        /// <param name="nameWindow">Название окна</param>
        public static void ShowWindow(string nameWindow)
        {
            // Only the settings name is recognized; any other name does nothing.
            Application.Current.Dispatcher.Invoke(delegate
            {
                Window window = null;

                switch (nameWindow)
                {
                    case "SettingsView":
                        window = new SettingsView();
                        ViewModels.ViewModelLocator.ISettingsView = (ISettingsView)window;
                        window.DataContext = ViewModels.ViewModelLocator.SettingsViewModel;
                        window.Owner = Application.Current.MainWindow;
                        // ShowDialog runs inside Invoke, so the calling thread also waits until
                        // the dialog is closed.
                        window.ShowDialog();
                        break;
                }
            });
        }
        
        /// <summary>
        /// Отображает задний фон с полоссой загрузки и текстом
        /// </summary>
        /// <param name="message">Текст</param>
        /// <param name="value">Текущее значение</param>
        /// <param name="maximum">Максимальное значение</param>
        public static void ShowProgress(string message, double value, double maximum)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                // The panel's children are read by position: 0 is the message text, 1 the progress
                // bar and 2 the counter text.
                _splProgress = Application.Current.MainWindow.FindName("SPlProgres") as System.Windows.Controls.StackPanel;

                if (_splProgress != null)
                {
                    _progress = (System.Windows.Controls.ProgressBar)_splProgress.Children[1];
                    _progress.Maximum = maximum;
                    _progress.Value = value;
                    System.Windows.Controls.TextBlock text = (System.Windows.Controls.TextBlock)_splProgress.Children[0];
                    text.Text = message;
                    _tblProgres = (System.Windows.Controls.TextBlock)_splProgress.Children[2];
                    // With value 3 and maximum 10 the counter shows "3 / 10".
                    _tblProgres.Text = value + " / " + maximum;

                    _splProgress.Visibility = Visibility.Visible;
                }
            });
        }
        /// <summary>
        /// Filled by ShowProgress and cleared together by HideProgress; IncrementProgress checks
        /// only the panel reference and relies on all three being set together.
        /// </summary>
        static System.Windows.Controls.StackPanel _splProgress = null;
        static System.Windows.Controls.ProgressBar _progress = null;
        static System.Windows.Controls.TextBlock _tblProgres = null;

        /// <summary>
        /// Увеличить текущее значение полосы загрузки на 1
        /// </summary>
        public static void IncrementProgress()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Before ShowProgress or after HideProgress this is a no-op.
                if (_splProgress != null)
                {
                    // ProgressBar coerces Value into its Minimum–Maximum range, so at 10 of 10 the
                    // value and the counter stay at 10.
                    _progress.Value++;
                    _tblProgres.Text = _progress.Value + " / " + _progress.Maximum;
                }
            });
        }
        
        /// <summary>
        /// Скрывает фон с полосой загрузки
        /// </summary>
        public static void HideProgress()
        {
            Application.Current.Dispatcher.Invoke(()=>
            {
                if (_splProgress != null)
                {
                    // Hidden keeps the panel's layout space, unlike Collapsed; clearing the
                    // references makes later increments no-ops until ShowProgress runs again.
                    _splProgress.Visibility = Visibility.Hidden;
                    _splProgress = null;
                    _progress = null;
                    _tblProgres = null;
                }
            });
        }

        /// <summary>
        /// Вызывается при непредвиденной ошибке
        /// </summary>
        private void App_DispatcherUnhandledException(
        object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
        }
    }
}
