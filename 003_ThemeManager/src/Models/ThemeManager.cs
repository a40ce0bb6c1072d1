/*
 * Removes installed themes from disk and from the installed list kept by Dal, and applies a theme
 * by launching its file on a background thread. Instance creates the single object on first access
 * and returns that same object afterwards. When no File Explorer window is open before a theme is
 * applied, the thread closes the Explorer windows that appear after launch. If one was already
 * open, nothing is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Core.BusinessObjects;
using DAL;

namespace ThemeManager.Models
{
    internal class ThemeManager
    {
        private static ThemeManager _themeManager = null;
        private ThemeManager(){}

        public static ThemeManager Instance
        {
            get
            {
                if (_themeManager == null)
                   _themeManager = new ThemeManager();

                return _themeManager;
            }

        }
        /// <summary>
        /// Each theme has its own try block, so an exception skips that theme's remaining steps,
        /// including the Dal removal, and the loop goes on to the next theme. For a RealThemeName
        /// of "Ocean.theme", the folder Ocean and the file Ocean.theme under MicrosoftThemesPath
        /// are removed.
        /// </summary>
        public void DeleteThemes(List<Theme> themes)
        {
            if (themes == null)
                throw new ArgumentNullException("themes is null");
            foreach (var theme in themes)
            {
                try
                {
                    string dir = Core.Common.Instance.MicrosoftThemesPath + "\\" + Path.GetFileNameWithoutExtension(theme.RealThemeName);
                    if (Directory.Exists(dir))
                        Directory.Delete(dir, true);

                    string f = Core.Common.Instance.MicrosoftThemesPath + "\\" + theme.RealThemeName;

                    if (File.Exists(f))
                        File.Delete(f);

                    if (File.Exists(theme.FilePath))
                    {
                        File.Delete(theme.FilePath);
                        // Cleared so the object no longer points at the deleted file; ApplyTheme
                        // does nothing for an empty FilePath.
                        theme.FilePath = string.Empty;
                    }

                    Dal.Instance.RemoveThemeFromInstalled(theme);
                }
                catch (Exception)
                {
                }
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// A null theme or an empty FilePath returns silently, while a path whose file is gone
        /// shows a message. The launch runs on a background thread, which does not keep the process
        /// alive on exit.
        /// </summary>
        public void ApplyTheme(Theme theme)
        {
            if (theme != null && !String.IsNullOrEmpty(theme.FilePath))
            {

                if (!File.Exists(theme.FilePath))
                {
                    MessageBox.Show("Sorry but " + theme.Name + " now is old and unavailable", "Theme is unavailable", MessageBoxButton.OK,MessageBoxImage.Information);
                    return;
                }
                var applyThemeThread = new Thread(() =>
                    {
                        bool closeExplorer = true;

                        // CabinetWClass is the window class of File Explorer windows, and the
                        // check happens before the theme file is started.
                        var explorerHWnd = FindWindow("CabinetWClass", null);

                        if (explorerHWnd != System.IntPtr.Zero)
                            closeExplorer = false;

                        Process.Start(theme.FilePath);
                        if (closeExplorer)
                        {
                            const uint WM_CLOSE = 0x0010;

                            const uint WM_SYSCOMMAND = 0x0112;
                            const uint SC_CLOSE = 0xF060;

                            IntPtr scClose = new IntPtr(SC_CLOSE);
                            short closeCount = 0;
                            // Each Explorer window found is sent SC_CLOSE and the handle is reset
                            // to keep searching. Once closeCount reaches 1000 the handle is kept,
                            // so the loop exits after the 1001st SC_CLOSE. That last window then
                            // gets WM_CLOSE after a one-second pause.
                            while (explorerHWnd == System.IntPtr.Zero)
                            {
                                explorerHWnd = FindWindow("CabinetWClass", null);
                                if (explorerHWnd != System.IntPtr.Zero)
                                {
                                    SendMessage(explorerHWnd, WM_SYSCOMMAND, scClose, System.IntPtr.Zero);
                                    if (closeCount < 1000)
                                    {   
                                        closeCount++;
                                        explorerHWnd = System.IntPtr.Zero;
                                    }
                                    
                                }
                            }

                            Thread.Sleep(TimeSpan.FromSeconds(1));

                            SendMessage(explorerHWnd, WM_CLOSE, System.IntPtr.Zero, System.IntPtr.Zero); 
                        }
                        
                    }) { IsBackground = true };

                applyThemeThread.Start();
            }
        }

    }
}
