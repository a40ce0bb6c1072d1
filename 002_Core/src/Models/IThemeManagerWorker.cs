/*
 * Declares the remote XML-RPC API for version, category and theme data. XmlRpcProxyGen generates
 * an implementation whose calls post to the endpoint given in XmlRpcUrl. Each call uses the method
 * name in its XmlRpcMethod attribute rather than the C# member name.
 */
using CookComputing.XmlRpc;
using Core.BusinessObjects.XmlRpc;

namespace Core.Models
{
    [XmlRpcUrl("http://rpc.example/thememanager/index.php")]
    public interface IThemeManagerWorker : IXmlRpcProxy
    {
        #region Common

        /// <summary>
        /// The attribute strings must match the server's method names exactly; renaming a C# member
        /// alone changes nothing that is sent.
        /// </summary>
        [XmlRpcMethod("GetLatestVersion")]
        double GetLatestVersion();

        [XmlRpcMethod("GetInstallerPath")]
        string GetInstallerPath();

        #endregion
        #region Category

        [XmlRpcMethod("GetCategory")]
        Category GetCategory(int id);

        [XmlRpcMethod("AddNewCategory")]
        bool AddNewCategory(Category category);

        [XmlRpcMethod("GetCategoriesHashes")]
        CategoryHash[] GetCategoriesHashes();

        [XmlRpcMethod("GetLastCategoryID")]
        int GetLastCategoryID();

        [XmlRpcMethod("GetCategories")]
        Category[] GetCategories(int[] array_id);

        [XmlRpcMethod("GetAllCategories")]
        Category[] GetAllCategories();

        #endregion
        #region Themes

        [XmlRpcMethod("GetTheme")]
        Theme GetTheme(int id);

        [XmlRpcMethod("AddNewTheme")]
        bool AddNewTheme(Theme theme);

        [XmlRpcMethod("GetThemesHashes")]
        ThemeHash[] GetThemesHashes();

        [XmlRpcMethod("GetLastThemID")]
        int GetLastThemID();

        [XmlRpcMethod("GetThemes")]
        Theme[] GetThemes(int[] array_id);

        /// <summary>
        /// In XML-RPC a byte[] return is carried as a base64 value.
        /// </summary>
        [XmlRpcMethod("GetArchivThemes")]
        byte[] GetArchivThemes(int[] array_id);

        #endregion
    }
}
