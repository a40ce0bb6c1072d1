/*
 * Holds process-wide paths and helpers behind a lazily created single instance. The first read of
 * Instance runs the constructor. The constructor fixes the data folders under the roaming
 * ApplicationData folder, creates the Themes and Categories subfolders if they are absent, and
 * records that in FirstStart. Other code, such as Downloader, reads these paths as download
 * targets. The three helper methods keep no state: one loads an image fully into memory, one
 * builds a browser-like HTTP request, and one returns a file's MD5 as hex.
 */
using System;
using System.Text;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Net;

namespace Core
{
    public sealed class Common
    {
        #region Singleton class

        /// <summary>
        /// Stays null until Instance is first read; from then on every read returns this same
        /// object.
        /// </summary>
        static Common _common = null;

        private Common()
        {
            FirstStart = false;

            _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ThemeManager";
            _themesPath = _appDataPath + @"\Themes";
            _categoriesPath = _appDataPath + @"\Categories";
            // Only computed and exposed here; unlike the two folders below, it is never created.
            _microsoftThemesPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\Themes";

            // Both checks always run, so both folders exist once the constructor returns.
            // FirstStart is true if either of them was missing.
            if (!Directory.Exists(_themesPath))
            {
                FirstStart = true;

                Directory.CreateDirectory(_themesPath);
            }

            if (!Directory.Exists(_categoriesPath))
            {
                FirstStart = true;

                Directory.CreateDirectory(_categoriesPath);
            }
        }

        public static Common Instance
        {
            get
            {
                if (_common == null)
                    _common = new Common();

                return _common;
            }
        }

        #endregion

        public bool FirstStart { get; private set; }

        #region Private fields

        private string _appDataPath = string.Empty;
        private string _microsoftThemesPath = string.Empty;
        private string _themesPath = string.Empty;
        private string _categoriesPath = string.Empty;

        #endregion
        #region Public properties

        public string AppDataPath
        {
            get { return _appDataPath; }
        }

        public string MicrosoftThemesPath
        {
            get { return _microsoftThemesPath; }
        }

        public string ThemesPath
        {
            get { return _themesPath; }
        }

        public string CategoriesPath
        {
            get { return _categoriesPath; }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Copies the file's bytes into a MemoryStream and decodes from that with OnLoad caching,
        /// so the file handle is released before the method returns. A null or empty path throws
        /// ArgumentNullException, and a missing file throws FileNotFoundException. Failures after
        /// these two checks are swallowed.
        /// </summary>
        public ImageSource GetImageFromMemory(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
                throw new ArgumentNullException("imagePath", "image path is null");

            if (!File.Exists(imagePath))
                throw new FileNotFoundException("image not found", Path.GetFileName(imagePath));

            BitmapImage bitmapImage = null;

            try
            {
                FileStream fS = File.OpenRead(imagePath);
                MemoryStream mS = new MemoryStream();
                // SetLength sizes the stream's internal buffer, so GetBuffer can be filled in
                // place by the single Read.
                mS.SetLength(fS.Length);
                fS.Read(mS.GetBuffer(), 0, (int)fS.Length);
                fS.Dispose();
                // Rewound so the decoder starts reading at byte 0 rather than at the end.
                mS.Position = 0;

                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = mS;
                bitmapImage.EndInit();

                return bitmapImage;
            }
            catch (Exception)
            {
                // This is null if the failure came before the BitmapImage was constructed;
                // otherwise it is that partly initialised instance.
                return bitmapImage;
            }
        }

        /// <summary>
        /// Returns an unsent request carrying fixed browser-like headers and keep-alive. The method
        /// defaults to GET, and the caller must still send the request and read the response.
        /// </summary>
        public HttpWebRequest GetDefaultHTTPRequest(string url, string method = "GET")
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; uk; rv:1.9.2.16) Gecko/20110319 Firefox/3.6.16";
            httpRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            httpRequest.Headers.Add("Accept-Language", "en-us,en;q=0.5");
            httpRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
            httpRequest.Headers.Add("Accept-Charset", "windows-1251,utf-8;q=0.7,*;q=0.7");
            httpRequest.KeepAlive = true;
            httpRequest.Method = method;

            return httpRequest;
        }

        public string GetMD5HashFromFile(string fileName)
        {
            // FileMode.Open throws if the file does not exist. The file is only read, so it may be
            // read-only or open in another process.
            byte[] retVal;
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                //computes the hash value for the specified Stream object
                retVal = md5.ComputeHash(file);
            }

            // Each of the 16 hash bytes becomes two lowercase hex digits, for example 0x0A gives
            // "0a", so the result is always 32 characters long.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        #endregion
    }
}
