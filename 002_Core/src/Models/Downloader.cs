/*
 * Downloads files from URLs into the application's data folders and uploads local files to a
 * server. DownloadFile maps a URL to a path below Themes, Categories or the data folder itself,
 * using folders taken from Common.Instance. It refuses any path that resolves outside that folder,
 * then streams the response into a .part file that replaces the target only once complete.
 * UploadFile posts a file under a unique name and returns the server's text reply, or null on
 * failure. The single instance holds no state.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Security.Cryptography;

using System.Windows;
using System.Windows.Shapes;
using Path = System.IO.Path;
using System.Windows.Threading;

namespace Core.Models
{
    public class Downloader
    {
        #region Singleton

        static Downloader _downloader = null;

        private Downloader()
        {
        }

        public static Downloader Instance
        {
            get
            {
                if (_downloader == null)
                {
                    _downloader = new Downloader();
                }
                return _downloader;
            }
        }

        #endregion

        #region Public method

        /// <summary>
        /// Returns the full local path it wrote. For example, a URL with themes/abc/x.png becomes
        /// ThemesPath + \abc\x.png, and categories/ maps the same way under CategoriesPath. Any
        /// other URL keeps only its file name under AppDataPath. If a URL contains both markers,
        /// themes/ wins because it is tested first.
        /// </summary>
        public string DownloadFile(string urlFile)
        {
            HttpWebResponse response = null;
            Stream readStream = null;
            FileStream writeStream = null;
            string saveFile = string.Empty;
            string partFile = string.Empty;
            string dir = string.Empty;
            string baseDir = Common.Instance.AppDataPath;

            if (urlFile.Contains("themes/"))
            {
                var index = urlFile.IndexOf("themes/");
                // index + 6 lands on the slash after "themes", so the remainder starts with a
                // separator and can be appended directly to ThemesPath.
                saveFile = urlFile.Substring(index + 6).Replace("/", @"\");
                saveFile = Common.Instance.ThemesPath + saveFile;
                baseDir = Common.Instance.ThemesPath;
            }
            else if (urlFile.Contains("categories/"))
            {
                var index = urlFile.IndexOf("categories/");
                // "categories" has 10 characters, so index + 10 keeps the leading slash, as in the
                // themes branch.
                saveFile = urlFile.Substring(index + 10).Replace("/", @"\");
                saveFile = Common.Instance.CategoriesPath + saveFile;
                baseDir = Common.Instance.CategoriesPath;
            }
            else
            {
                saveFile = Common.Instance.AppDataPath + @"\" + Path.GetFileName(urlFile);
            }

            // Runs before any folder is created or byte written, so segments such as ..\ in the
            // URL cannot place a file above the target folder.
            if (!IsInsideFolder(baseDir, saveFile))
                throw new InvalidOperationException("File path is outside of the target folder: " + urlFile);

            try
            {
                dir = Path.GetDirectoryName(saveFile);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The file is written beside its own name and replaces the old copy only once it
                // has fully arrived, so a failed download leaves the old copy as it was.
                partFile = saveFile + ".part";

                var request = (HttpWebRequest)WebRequest.Create(urlFile);

                writeStream = new FileStream(partFile, FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);

                response = (HttpWebResponse)request.GetResponse();

                readStream = response.GetResponseStream();

                // Copies in 2048-byte chunks until Read returns 0 at the end of the stream, so the
                // whole body is never held in memory.
                int bufferSize = 2048;
                byte[] buffer = new byte[bufferSize];

                int readed = 0;
                while ((readed = readStream.Read(buffer, 0, bufferSize)) > 0)
                {
                    writeStream.Write(buffer, 0, readed);
                }

                // Closed before the move because the open FileShare.None handle would block
                // File.Move.
                writeStream.Close();
                // File.Move throws if the destination exists, so the old copy is deleted only
                // after the new one has fully arrived.
                if (File.Exists(saveFile))
                    File.Delete(saveFile);
                File.Move(partFile, saveFile);

                return saveFile;
            }
            // HTTP error statuses and all other network and IO failures reach the caller; the
            // partial file is removed below.
            finally
            {
                if (writeStream != null)
                {
                    writeStream.Close();
                    writeStream.Dispose();
                }

                // After a successful move the .part file no longer exists, so this only clears
                // leftovers from a failed download. If the failure came before partFile was set,
                // it is still empty and File.Exists returns false.
                if (File.Exists(partFile))
                    File.Delete(partFile);

                if (response != null)
                    response.Close();

                if (readStream != null)
                {
                    readStream.Close();
                    readStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Prefixes the file name with a new Guid so repeated uploads of the same file get distinct
        /// names; both query values are URL-encoded. The reply is read as ASCII text. The literal
        /// reply "fail" and any exception both return null, so a caller cannot tell them apart.
        /// </summary>
        public string UploadFile(string filePath, string baseUrl, string fileType)
        {
            var fileName = Guid.NewGuid() + Path.GetFileName(filePath);

            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    string query = "filename=" + System.Web.HttpUtility.UrlEncode(fileName) + "&filetype=" + System.Web.HttpUtility.UrlEncode(fileType);

                    byte[] responseArray = wc.UploadFile(baseUrl + "?" + query, "POST", filePath);
                    string responseString = Encoding.ASCII.GetString(responseArray);

                    if (responseString == "fail")
                        return null;

                    return responseString;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Compares full paths after resolving any .. segments. The base is forced to end in
        /// exactly one separator, so a sibling such as ...\Themes2\x is not counted as inside
        /// ...\Themes. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);

            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds a request for raw binary content sent with the current user's default
        /// credentials; the caller still sets the body and sends it.
        /// </summary>
        private HttpWebRequest GetReqest(string url, string method)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "application/octet-stream";
            webRequest.Method = method;
            webRequest.KeepAlive = true;
            webRequest.Credentials = CredentialCache.DefaultCredentials;

            return webRequest;
        }
    }
}
