/*
 * Checks that downloads land in the folder chosen by the URL's path, that bad paths, missing files
 * and unreachable servers fail without writing, and that the shared request helper and MD5 helper
 * work. Each test that needs the network starts its own CatalogServer, which also resets the
 * default proxy.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Core;
using Core.Models;
using Xunit;

namespace ThemeManager.Tests
{
    [Collection("Profile")]
    public class DownloaderTests
    {
        [Fact]
        public void DownloadFileMapsUrlsToTheirFolders()
        {
            using (var server = new CatalogServer())
            {
                // A URL under themes/ is saved in ThemesPath under the file's own name.
                string theme = Downloader.Instance.DownloadFile(CatalogServer.Url + "themes/Ocean.theme");
                Assert.Equal(Common.Instance.ThemesPath + "\\Ocean.theme", theme);
                Assert.Equal(server.CatalogFile("themes/Ocean.theme"), File.ReadAllBytes(theme));

                string image = Downloader.Instance.DownloadFile(CatalogServer.Url + "categories/cities.png");
                Assert.Equal(Common.Instance.CategoriesPath + "\\cities.png", image);
                Assert.Equal(server.CatalogFile("categories/cities.png"), File.ReadAllBytes(image));

                // A file outside themes/ and categories/ goes straight into AppDataPath.
                string installer = Downloader.Instance.DownloadFile(CatalogServer.Url + "ThemeManagerSetup.cmd");
                Assert.Equal(Common.Instance.AppDataPath + "\\ThemeManagerSetup.cmd", installer);
                Assert.Equal(server.CatalogFile("ThemeManagerSetup.cmd"), File.ReadAllBytes(installer));
            }
        }

        [Fact]
        public void DownloadFileRefusesPathsOutsideItsFolderAndMissingFiles()
        {
            using (new CatalogServer())
            {
                // A ".." that climbs out of the target folder is refused, and nothing is written
                // above AppDataPath.
                Assert.Throws<InvalidOperationException>(() => Downloader.Instance.DownloadFile(CatalogServer.Url + "themes/../../Escaped.theme"));
                Assert.False(File.Exists(Common.Instance.AppDataPath + "\\..\\Escaped.theme"));

                // A file the server lacks raises a WebException and leaves no partial file.
                Assert.Throws<WebException>(() => Downloader.Instance.DownloadFile(CatalogServer.Url + "themes/Missing.theme"));
                Assert.False(File.Exists(Common.Instance.ThemesPath + "\\Missing.theme"));

                // A server that can't be reached fails the call and leaves the old copy in place.
                string oldCopy = Common.Instance.ThemesPath + "\\Ocean.theme";
                File.WriteAllText(oldCopy, "old");
                // Binding to port 0 picks a free port; stopping the listener right away leaves the
                // proxy pointing at a closed port, so the connection is refused.
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
                closed.Stop();
                Assert.Throws<WebException>(() => Downloader.Instance.DownloadFile(CatalogServer.Url + "themes/Ocean.theme"));
                // The failed download must not truncate or replace the existing file.
                Assert.Equal("old", File.ReadAllText(oldCopy));
            }
        }

        [Fact]
        public void GetDefaultHTTPRequestFetchesAServerFile()
        {
            using (var server = new CatalogServer())
            {
                // The request follows the default proxy, so it reaches the local server.
                HttpWebRequest request = Common.Instance.GetDefaultHTTPRequest(CatalogServer.Url + "themes/Tokyo.theme");
                var content = new MemoryStream();
                using (WebResponse response = request.GetResponse())
                    response.GetResponseStream().CopyTo(content);

                Assert.Equal(server.CatalogFile("themes/Tokyo.theme"), content.ToArray());
            }
        }

        [Fact]
        public void GetMD5HashFromFileGivesTheFilesMD5()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");

            // The hash comes back as lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.Instance.GetMD5HashFromFile(file));

            // A file that another reader holds open is hashed all the same.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.Instance.GetMD5HashFromFile(file));
        }
    }
}
