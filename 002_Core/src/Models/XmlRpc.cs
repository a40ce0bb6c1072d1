/*
 * Wraps every remote call of IThemeManagerWorker behind a lazily created single instance, so
 * callers never handle proxy generation themselves. Each method builds a fresh proxy with
 * XmlRpcProxyGen.Create and makes exactly one call through it, so no proxy state is shared between
 * calls. No method catches errors: transport failures and server faults reach the caller
 * unchanged. Returned objects and arrays are passed on exactly as the proxy gives them.
 */
using CookComputing.XmlRpc;
using Core.BusinessObjects.XmlRpc;
using System.IO;

namespace Core.Models
{
    // тут не могут импользоваться шаблоны, т.к. в интерфейсе XmlRpcMethod атрибут должен быть XmlRpcMethodAttribute
    // а не просто TAttribute.

    public sealed class XmlRpc
    {
        /// <summary>
        /// Stays null until Instance is first read; from then on every read returns this same
        /// object.
        /// </summary>
        static XmlRpc _xmlRpc = null;

        #region Singleton

        private XmlRpc()
        {
        }

        public static XmlRpc Instance
        {
            get
            {
                if (_xmlRpc == null)
                    _xmlRpc = new XmlRpc();

                return _xmlRpc;
            }
        }

        #endregion

        #region IThemeManagerWorker Members

        public double GetLatestVersion()
        {
            // A new proxy per call means settings changed on one proxy, such as timeout or URL,
            // never carry over to the next call.
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetLatestVersion();
        }

        public string GetInstallerPath()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetInstallerPath();
        }

        public Category GetCategory(int id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetCategory(id);
        }

        public bool AddNewCategory(Category category)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.AddNewCategory(category);
        }

        public int GetLastCategoryID()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetLastCategoryID();
        }

        /// <summary>
        /// The IDs travel as an XML-RPC array. Which categories come back, including for unknown
        /// IDs, is decided by the server.
        /// </summary>
        public Category[] GetCategories(int[] array_id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetCategories(array_id);
        }

        public Category[] GetAllCategories()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetAllCategories();
        }

        public Theme GetTheme(int id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetTheme(id);
        }

        public bool AddNewTheme(Theme theme)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.AddNewTheme(theme);
        }

        public CategoryHash[] GetCategoriesHashes()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetCategoriesHashes();
        }

        public ThemeHash[] GetThemesHashes()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetThemesHashes();
        }

        public int GetLastThemID()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetLastThemID();
        }

        public Theme[] GetThemes(int[] array_id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetThemes(array_id);
        }

        /// <summary>
        /// Returns the raw bytes the server sends for the given IDs; nothing here unpacks them or
        /// writes them to disk.
        /// </summary>
        public byte[] GetArchivThemes(int[] array_id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();

            return proxy.GetArchivThemes(array_id);
        }

        #endregion
    }
}
