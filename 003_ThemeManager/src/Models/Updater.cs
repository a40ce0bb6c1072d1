/*
 * Keeps the local catalogue and the application in step with a remote XmlRpc service, running each
 * long task on its own background thread. UpdateData compares remote category and theme hashes
 * with the Dal's, fetches the changed records, writes their images to disk and raises
 * UpdateComplate. CheckNewVersion may download and launch an installer, then shut the application
 * down. DownloadTheme fetches one theme file on demand and raises DownloadThemeComplate. Pages are
 * switched through App.ShowPage around these tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Core;
using Core.BusinessObjects.XmlRpc;
using Core.Models;
using DAL;

namespace ThemeManager.Models
{
    /// A class to update application, categories, themes
    /// Will download from the web new Categories / Themes and update the local Database
    public class Updater
    {
        /// <summary>
        /// Created lazily by Instance; the private constructor means no other code can make a
        /// second Updater.
        /// </summary>
        private static Updater _updater = null;
        /// <summary>
        /// Raised on the worker thread after every UpdateData run, whether it succeeded or failed,
        /// with null sender and args. Handlers must marshal to the UI thread themselves.
        /// </summary>
        public event EventHandler UpdateComplate = null;
        /// <summary>
        /// Raised on the worker thread once a theme file has downloaded, with that Theme as the
        /// sender.
        /// </summary>
        public event EventHandler DownloadThemeComplate = null;

        private Updater()
        { }

        /// Gets the instance for the singleton object pattern
        public static Updater Instance
        {
            get
            {
                if (_updater == null)
                    _updater = new Updater();
                return _updater;
            }
        }

        /// Checks if a newer version is available
        public void CheckNewVersion(bool automaticDownload)
        {
            // The network check runs on its own thread, so the caller is not blocked. Any
            // exception from the service or the download is caught and dropped, which leaves the
            // application running as it was.
            Thread checkNewVersion = new Thread(delegate()
                                                    {
                                                        try
                                                        {
                                                            double lastestVersion = XmlRpc.Instance.GetLatestVersion();
                                                            // Versions are plain doubles: a remote 1.2 against a
                                                            // local 1.1 starts an update, while an equal or
                                                            // lower remote value does nothing.
                                                            if (lastestVersion > Dal.Instance.GetVersion())
                                                            {
                                                                // With automaticDownload false the user is asked
                                                                // first, and only a Yes answer goes on; with true
                                                                // the update starts without asking.
                                                                if (!automaticDownload)
                                                                {
                                                                    MessageBoxResult result = MessageBox.Show("A new version is available, would you like to update now ?",
                                                                                                              "A new version is available",
                                                                                                              MessageBoxButton.YesNo,
                                                                                                              MessageBoxImage.Asterisk);
                                                                    if (result == MessageBoxResult.Yes)                                                                    
                                                                        UpdateToNewVersion();                                                                    
                                                                }
                                                                else
                                                                {
                                                                    UpdateToNewVersion();
                                                                }
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    });
            // A background thread does not keep the process alive at exit.
            checkNewVersion.IsBackground = true;
            checkNewVersion.Start();
        }

        /// Downloads the newest version and installs it
        private void UpdateToNewVersion()
        {
            // Turns the service's installer location into a local file through Downloader, starts
            // that file as a new process, then closes this application.
            App.ShowPage("WaitView");
            string filePath = XmlRpc.Instance.GetInstallerPath();
            filePath = Downloader.Instance.DownloadFile(filePath);
            Process.Start(filePath);
            try
            {
                // This runs on the worker thread, so the shutdown is marshalled to the UI thread
                // through the application's dispatcher; errors here are ignored.
                Application.Current.Dispatcher.Invoke(new Action(() => { Application.Current.Shutdown(); }));
            }
            catch (Exception)
            {
            }
        }

        /// Checks if there are any new categories or themes to download
        /// Will download new ones and update the database seamlessly while switching between pages 
        public void UpdateData(bool showWait)
        {
            // The wait page is shown on the calling thread before the worker starts. The finally
            // block returns to MainView only when the wait page was shown here.
            if (showWait)
                App.ShowPage("WaitView");
            Thread updateThread =
                new Thread(delegate()
                               {
                                   try
                                   {
                                       // Categories are synced before themes. last_update is
                                       // written only when both steps finish without throwing, in
                                       // the sortable "s" pattern yyyy-MM-ddTHH:mm:ss.
                                       UpdateCategories();
                                       UpdateThemes();
                                       Dal.Instance.SaveSettings("last_update", DateTime.Now.ToString("s"));
                                   }
                                   catch (Exception)
                                   {
                                   }
                                   finally
                                   {
                                       if (UpdateComplate != null) UpdateComplate(null, null);
                                       if (showWait)
                                           App.ShowPage("MainView");
                                   }
                               });
            updateThread.IsBackground = true;
            updateThread.Start();
        }

        /// Checks Category's hashs and download the updated ones
        private void UpdateCategories()
        {
            try
            {
                // A remote category is queued when the local store has no hash for its ID or the
                // two hashes differ. A remote entry with an empty hash is never queued.
                CategoryHash[] categories = XmlRpc.Instance.GetCategoriesHashes();
                List<int> updatedCategoriesIDs = new List<int>();

                foreach (CategoryHash category in categories)
                {
                    CategoryHash hash = Dal.Instance.GetCategoryHashByID(category.ID);
                    if (hash == null || !hash.Hash.Equals(category.Hash))
                    {
                        if (!string.IsNullOrEmpty(category.Hash))
                            updatedCategoriesIDs.Add(category.ID);
                    }
                }

                // Changed categories are fetched in one call. Each image arrives as Base64 text,
                // is decoded and is written under CategoriesPath with the file name from UrlImage,
                // replacing any file of that name.
                if (updatedCategoriesIDs.Count > 0)
                {
                    App.ShowProgress("Downloading new categories", 0, updatedCategoriesIDs.Count);
                    Category[] updatedCategories = XmlRpc.Instance.GetCategories(updatedCategoriesIDs.ToArray());
                    foreach (Category category in updatedCategories)
                    {
                        byte[] buffer = Convert.FromBase64String(category.ImageByte);
                        string imagePath = Common.Instance.CategoriesPath + "\\" + Path.GetFileName(category.UrlImage);
                        using (FileStream writer =
                            new FileStream(imagePath, FileMode.Create, FileAccess.Write,
                                           FileShare.None))
                        {
                            writer.Write(buffer, 0, buffer.Length);
                        }

                        // The local hash is read again to choose between adding a new category and
                        // updating the existing one.
                        CategoryHash hash = Dal.Instance.GetCategoryHashByID(category.ID);
                        if (hash == null)
                            Dal.Instance.AddNewCategory(category, imagePath);
                        else
                        {
                            Dal.Instance.UpdateCategory(category, imagePath);
                        }

                        App.IncrementProgress();
                    }
                }
                // Receives the full remote hash list, not just the changed entries, and runs even
                // when nothing changed.
                Dal.Instance.DeleteUnavailableCategories(categories);
            }
            finally
            {
                // Hides the progress bar on every exit path; exceptions still propagate to
                // UpdateData.
                App.HideProgress();
            }
        }

        /// Checks Theme's hashs and download the updated ones
        private void UpdateThemes()
        {
            try
            {
                ThemeHash[] themes = XmlRpc.Instance.GetThemesHashes();

                // Changed theme IDs are split into batches of at most 100 for the GetThemes calls.
                // For example, 250 changed themes give batches of 100, 100 and 50, and totalCount
                // reaches 250 for the progress bar. A batch closes as soon as it holds 100 IDs,
                // and the last partial batch is added after the loop.
                List<List<int>> updatedThemesIDs = new List<List<int>>();

                List<int> currentList = new List<int>();
                int totalCount = 0;
                foreach (ThemeHash theme in themes)
                {
                    ThemeHash hash = Dal.Instance.GetThemeHashByID(theme.ID);
                    if (hash == null || !hash.Hash.Equals(theme.Hash))
                    {
                        if (!string.IsNullOrEmpty(theme.Hash))
                        {
                            totalCount++;
                            currentList.Add(theme.ID);
                        }

                        if (currentList.Count > 99)
                        {
                            updatedThemesIDs.Add(currentList);
                            currentList = new List<int>();
                        }
                    }
                }

                if (currentList.Count > 0)
                    updatedThemesIDs.Add(currentList);

                // The progress range covers queued themes across all batches. With no changes the
                // bar is shown with a total of 0 and hidden again in finally.
                App.ShowProgress("Downloading new themes", 0, totalCount);
                foreach (List<int> ids in updatedThemesIDs)
                {
                    Theme[] updatedThemes = XmlRpc.Instance.GetThemes(ids.ToArray());
                    foreach (Theme theme in updatedThemes)
                    {
                        // As with categories, the decoded image is written under ThemesPath,
                        // overwriting a file of the same name.
                        byte[] buffer = Convert.FromBase64String(theme.ImageByte);
                        string imagePath = Common.Instance.ThemesPath + "\\" + Path.GetFileName(theme.UrlImage);
                        using (FileStream writer =
                            new FileStream(imagePath, FileMode.Create, FileAccess.Write,
                                           FileShare.None))
                        {
                            writer.Write(buffer, 0, buffer.Length);
                        }

                        // A theme new to the local store is added with an empty file path, so its
                        // file is fetched only later, when MainViewModel.ApplyTheme finds FilePath
                        // empty. An existing theme whose hash changed has its file downloaded
                        // right away.
                        ThemeHash hash = Dal.Instance.GetThemeHashByID(theme.ID);
                        if (hash == null)
                            Dal.Instance.AddNewTheme(theme, imagePath, string.Empty);
                        else
                        {
                            string themeFilePath = Downloader.Instance.DownloadFile(theme.UrlFile);
                            Dal.Instance.UpdateTheme(theme, imagePath, themeFilePath);
                        }

                        App.IncrementProgress();
                    }
                }
                Dal.Instance.DeleteUnavailableThemes(themes);
            }
            finally
            {
                App.HideProgress();
            }
        }

        /// Downloads a theme localy
        public void DownloadTheme(Core.BusinessObjects.Theme theme)
        {
            // On success FilePath is set to the downloaded file, saved through the Dal, and the
            // theme is passed to DownloadThemeComplate so MainViewModel can apply it. Any failure
            // shows an unavailable-theme message, and the page always returns to MainView.
            Thread downloadThemeThread = new Thread(delegate()
                                                        {
                                                            try
                                                            {
                                                                theme.FilePath =
                                                                    Downloader.Instance.DownloadFile(theme.UrlFile);
                                                                Dal.Instance.UpdateTheme(theme, theme.FilePath);
                                                                if (DownloadThemeComplate != null)
                                                                    DownloadThemeComplate(theme, null);
                                                            }
                                                            catch (Exception)
                                                            {
                                                                MessageBox.Show("Sorry but " + theme.Name +
                                                                                " now is old and unavailable",
                                                                                "Theme is unavailable",
                                                                                MessageBoxButton.OK,
                                                                                MessageBoxImage.Asterisk);
                                                            }
                                                            finally
                                                            {
                                                                App.ShowPage("MainView");
                                                            }
                                                        });
            App.ShowPage("WaitView");
            downloadThemeThread.IsBackground = true;
            downloadThemeThread.Start();
        }
    }
}
