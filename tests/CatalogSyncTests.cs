/*
 * Checks how server records reach the local store: hashes fetched from the server name the IDs
 * whose full records are added to Dal, and the stored hashes must then match the server's.
 * Rewriting a file in the server's folder changes that item's server hash, and updating from the
 * server's record brings the stored hash in line. Deletion then keeps only the IDs passed in. Dal
 * is a shared instance, and the "Profile" collection runs these tests one after another on one
 * temporary profile.
 */
using System;
using System.IO;
using System.Linq;
using Core.BusinessObjects.XmlRpc;
using Core.Models;
using DAL;
using Xunit;

namespace ThemeManager.Tests
{
    /// <summary>
    /// The store side of the catalog sync, as Updater.UpdateCategories and UpdateThemes join XmlRpc and Dal.
    /// </summary>
    [Collection("Profile")]
    public class CatalogSyncTests
    {
        [Fact]
        public void ServerRecordsAreStoredUpdatedAndDeleted()
        {
            using (var server = new CatalogServer())
            {
                Dal dal = Dal.Instance;
                // The hash list comes first because its IDs select which full records to fetch.
                CategoryHash[] categoryHashes = XmlRpc.Instance.GetCategoriesHashes();
                foreach (Category category in XmlRpc.Instance.GetCategories(categoryHashes.Select(hash => hash.ID).ToArray()))
                    dal.AddNewCategory(category, "image.png");
                ThemeHash[] themeHashes = XmlRpc.Instance.GetThemesHashes();
                foreach (Theme theme in XmlRpc.Instance.GetThemes(themeHashes.Select(hash => hash.ID).ToArray()))
                    dal.AddNewTheme(theme, "image.png", string.Empty);

                // The order is the server's, and the -1 category is listed like any other.
                Assert.Equal(new[] { -1, 1, 2 }, categoryHashes.Select(hash => hash.ID));
                Assert.Equal(new[] { 1, 2, 3, 4 }, themeHashes.Select(hash => hash.ID));
                foreach (CategoryHash hash in categoryHashes)
                    Assert.Equal(hash.Hash, dal.GetCategoryHashByID(hash.ID).Hash);
                foreach (ThemeHash hash in themeHashes)
                    Assert.Equal(hash.Hash, dal.GetThemeHashByID(hash.ID).Hash);
                // An ID that was never stored gives null rather than throwing.
                Assert.Null(dal.GetCategoryHashByID(99));
                Assert.Null(dal.GetThemeHashByID(99));

                // A changed image gives the item a new hash, which the update stores.
                System.IO.File.WriteAllBytes(Path.Combine(server.Folder, "categories", "nature.png"), new byte[] { 1, 2, 3 });
                System.IO.File.WriteAllBytes(Path.Combine(server.Folder, "themes", "Forest.theme"), new byte[] { 4, 5, 6 });
                // The hashes are fetched again after the files changed; the lists read earlier
                // still hold the old values.
                string newCategoryHash = XmlRpc.Instance.GetCategoriesHashes().Single(hash => hash.ID == 1).Hash;
                string newThemeHash = XmlRpc.Instance.GetThemesHashes().Single(hash => hash.ID == 1).Hash;
                // The store still has the old hash, which shows that the server's hash follows the
                // file's content.
                Assert.NotEqual(dal.GetCategoryHashByID(1).Hash, newCategoryHash);
                Assert.NotEqual(dal.GetThemeHashByID(1).Hash, newThemeHash);

                // An update replaces the stored hash with the one from the fetched record.
                dal.UpdateCategory(XmlRpc.Instance.GetCategory(1), "image.png");
                dal.UpdateTheme(XmlRpc.Instance.GetTheme(1), "image.png", "Forest.theme");
                Assert.Equal(newCategoryHash, dal.GetCategoryHashByID(1).Hash);
                Assert.Equal(newThemeHash, dal.GetThemeHashByID(1).Hash);

                // An empty list leaves the tables untouched; a list keeps its IDs and drops the rest.
                dal.DeleteUnavailableCategories(new CategoryHash[0]);
                // An empty list must not be read as "nothing is available", or every record would
                // be deleted.
                dal.DeleteUnavailableThemes(new ThemeHash[0]);
                Assert.NotNull(dal.GetCategoryHashByID(2));
                Assert.NotNull(dal.GetThemeHashByID(4));

                // Passing every ID except 2 (and 4 for themes) removes just that one record; -1
                // and 1 stay.
                dal.DeleteUnavailableCategories(categoryHashes.Where(hash => hash.ID != 2).ToArray());
                dal.DeleteUnavailableThemes(themeHashes.Where(hash => hash.ID != 4).ToArray());
                Assert.Null(dal.GetCategoryHashByID(2));
                Assert.Null(dal.GetThemeHashByID(4));
                // The records that were passed in are still present.
                Assert.NotNull(dal.GetCategoryHashByID(-1));
                Assert.NotNull(dal.GetThemeHashByID(3));
            }
        }
    }
}
