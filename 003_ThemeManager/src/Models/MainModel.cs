/*
 * Holds the two category lists for the main screen, both read from the Dal singleton. The
 * constructor loads Categories and then InstalledCategories. Each Update method replaces its list
 * with a new result, so callers must read the property again to see the change.
 */
using System.Collections.Generic;
using Core.BusinessObjects;
using System.Windows.Threading;
using DAL;

namespace ThemeManager.Models
{
    sealed public class MainModel
    {
        public MainModel()
        {            
            Categories = new List<Category>();
            UpdateModel();
            UpdateInstalledCategories();
        }

        public void UpdateModel()
        {
            Categories = Dal.Instance.GetCategories();
        }

        public void UpdateInstalledCategories()
        {
            InstalledCategories = Dal.Instance.GetInstalledCategories();
        }


        #region Variabels
        private List<Category> _categories;

        public List<Category> Categories
        {
            get => _categories;
            private set => _categories = value;
        }

        private List<Category> _installedCategories;

        public List<Category> InstalledCategories
        {
            get => _installedCategories;
            private set => _installedCategories = value;
        }
        #endregion

    }
}
