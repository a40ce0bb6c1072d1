/*
 * Checks the XML-RPC calls against the sample catalog: version, installer path, single and listed
 * categories and themes, the last IDs, a zip of chosen theme files and the fault for an unknown
 * ID. A second test uploads a theme and an image, registers a category and a theme that use them,
 * and downloads the theme again through its served URL. Each CatalogServer works on its own copy
 * of the catalog, so records added here are gone for other tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CookComputing.XmlRpc;
using Core.BusinessObjects.XmlRpc;
using Core.Models;
using Xunit;

namespace ThemeManager.Tests
{
    [Collection("Profile")]
    public class ServerCallsTests
    {
        [Fact]
        public void ServerCallsReturnTheCatalog()
        {
            using (var server = new CatalogServer())
            {
                XmlRpc rpc = XmlRpc.Instance;
                Assert.Equal(1.1, rpc.GetLatestVersion());
                // The installer path is the catalog URL with the installer's file name appended.
                Assert.Equal(CatalogServer.Url + "ThemeManagerSetup.cmd", rpc.GetInstallerPath());

                Category category = rpc.GetCategory(1);
                Assert.Equal("Nature", category.Name);
                // Images arrive as base64 text of the file in the catalog folder.
                Assert.Equal(server.CatalogFile("categories/nature.png"), Convert.FromBase64String(category.ImageByte));
                Assert.Equal(new[] { -1, 1, 2 }, rpc.GetAllCategories().Select(all => all.ID));
                // The last category ID is the highest one, 2, not the count of three categories.
                Assert.Equal(2, rpc.GetLastCategoryID());

                Theme theme = rpc.GetTheme(3);
                Assert.Equal("Paris", theme.Name);
                Assert.Equal(2, theme.CategoryID);
                Assert.Equal(new DateTime(2026, 11, 1, 9, 0, 0), theme.Date);
                Assert.Equal(server.CatalogFile("themes/Paris.png"), Convert.FromBase64String(theme.ImageByte));
                Assert.Equal(CatalogServer.Url + "themes/Paris.theme", theme.UrlFile);
                // Four themes give a last ID of 4; the method's name is spelled as the client
                // declares it.
                Assert.Equal(4, rpc.GetLastThemID());

                // Requesting IDs 1 and 3 yields one archive whose entries follow that order.
                using (var archive = new ZipArchive(new MemoryStream(rpc.GetArchivThemes(new[] { 1, 3 }))))
                {
                    Assert.Equal(new[] { "Forest.theme", "Paris.theme" }, archive.Entries.Select(entry => entry.Name));
                    var content = new MemoryStream();
                    using (Stream entry = archive.GetEntry("Paris.theme").Open())
                        entry.CopyTo(content);
                    Assert.Equal(server.CatalogFile("themes/Paris.theme"), content.ToArray());
                }

                // An unknown ID comes back as an XML-RPC fault, which the client raises as an
                // exception.
                Assert.Throws<XmlRpcFaultException>(() => rpc.GetTheme(99));
            }
        }

        [Fact]
        public void PublishedThemeAndCategoryAreServed()
        {
            using (new CatalogServer())
            {
                string themeFile = Path.GetTempFileName();
                System.IO.File.WriteAllText(themeFile, "[Theme]\r\nDisplayName=Snow\r\n");
                string imageFile = Path.GetTempFileName();
                System.IO.File.WriteAllBytes(imageFile, new byte[] { 137, 80, 78, 71, 0, 1, 2 });

                // The third argument names the server folder, and the returned URL points at the
                // stored file.
                string themeUrl = Downloader.Instance.UploadFile(themeFile, CatalogServer.Url + "upload.php", "themes");
                string imageUrl = Downloader.Instance.UploadFile(imageFile, CatalogServer.Url + "upload.php", "categories");
                Assert.StartsWith(CatalogServer.Url + "themes/", themeUrl);
                // A folder other than themes or categories gives null instead of a URL.
                Assert.Null(Downloader.Instance.UploadFile(themeFile, CatalogServer.Url + "upload.php", "other"));

                // New IDs are one past the server's last ID, so they cannot clash with the sample
                // records.
                int categoryID = XmlRpc.Instance.GetLastCategoryID() + 1;
                Assert.True(XmlRpc.Instance.AddNewCategory(new Category { ID = categoryID, Name = "Winter", UrlImage = imageUrl }));
                // The category's image is served from the uploaded file, byte for byte.
                Assert.Equal(System.IO.File.ReadAllBytes(imageFile), Convert.FromBase64String(XmlRpc.Instance.GetCategory(categoryID).ImageByte));

                int themeID = XmlRpc.Instance.GetLastThemID() + 1;
                var theme = new Theme { ID = themeID, Name = "Snow", RealThemeName = "Snow.theme", UrlFile = themeUrl, UrlImage = imageUrl, CategoryID = categoryID, Date = DateTime.Today };
                Assert.True(XmlRpc.Instance.AddNewTheme(theme));

                Assert.Contains(XmlRpc.Instance.GetThemesHashes(), hash => hash.ID == themeID);
                Theme served = XmlRpc.Instance.GetTheme(themeID);
                Assert.Equal("Snow", served.Name);
                // The served UrlFile lies under themes/, so the download lands in ThemesPath and
                // must match the uploaded bytes.
                string downloaded = Downloader.Instance.DownloadFile(served.UrlFile);
                Assert.Equal(System.IO.File.ReadAllBytes(themeFile), System.IO.File.ReadAllBytes(downloaded));
            }
        }
    }
}
