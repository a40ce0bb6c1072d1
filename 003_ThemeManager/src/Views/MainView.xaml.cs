/*
 * Code-behind for the main window. It loads a banner page, turns clicks on buttons inside list
 * items into selection of those items, and forwards search text to MainViewModel. It also keeps
 * the list of themes checked for deletion, which IMainView callers read through
 * GetInstallSelectedThemes. Switching tabs swaps which category list is shown and empties that
 * list of checked themes, as does picking another installed category.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core.BusinessObjects;
using ThemeManager.ViewModels;
using UIControls;

namespace ThemeManager.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window, IMainView
    {
        #region Variables
        /// <summary>
        /// Themes whose delete checkbox is checked. ListBox_Click changes it, while tab switches
        /// and installed-category clicks empty it.
        /// </summary>
        private List<Theme> _selectedThemes = new List<Theme>();
        #endregion

        #region Constructor
        public MainView()
        {
            InitializeComponent();

            string url = "http://renralix.com/thememanager/banner.html";

            // The banner page is shown in the WBBanner web browser control as soon as the window
            // is built.
            WBBanner.Navigate(new System.Uri(url));
        }
        #endregion

        /// <summary>
        /// Returns the live list rather than a copy, so the caller sees later checks and unchecks.
        /// </summary>
        public List<Theme> GetInstallSelectedThemes()
        {
            return _selectedThemes;
        }
        
        private void LbxCategory_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty category list leaves nothing selected.
            if (LbxCategory.Items.Count > 0)
                LbxCategory.SelectedIndex =0 ;
        }

        /// <summary>
        /// The routed click's OriginalSource is the Button in the item template. Its DataContext,
        /// the bound Category, is mapped back to its ListBoxItem to mark that item selected. Clicks
        /// from anything other than a Button are ignored.
        /// </summary>
        private void LbxCategory_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = e.OriginalSource as Button;
            if (selectedButton == null) 
                return;

            var category = (Category)selectedButton.DataContext;
                ListBoxItem lbi =
                    LbxCategory.ItemContainerGenerator.ContainerFromItem(category) as ListBoxItem;
                lbi.IsSelected = true;

        }

        private void LbxThemes_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = e.OriginalSource as Button;
            if (selectedButton == null) 
                return;

            // The same mapping as for categories, applied to the bound Theme.
            var theme = (Theme)selectedButton.DataContext;
            ListBoxItem lbi =
                LbxThemes.ItemContainerGenerator.ContainerFromItem(theme) as ListBoxItem;
            lbi.IsSelected = true;
        }

        private void Search(object sender, RoutedEventArgs e)
        {
            // Empty search text is ignored. The DataContext must be a MainViewModel, or the cast
            // throws.
            if (string.IsNullOrEmpty(TbxSearch.Text))
                return;
            var mainViewModel = ((MainViewModel)DataContext);
            mainViewModel.Search(TbxSearch.Text);
        }

        private void LbxInstalledCategories_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = e.OriginalSource as Button;
            if (selectedButton == null) 
                return;

            var category = (Category)selectedButton.DataContext;
            ListBoxItem lbi =
                LbxInstalledCategories.ItemContainerGenerator.ContainerFromItem(category) as ListBoxItem;
            lbi.IsSelected = true;
            // Emptied so themes checked under the previous installed category are not carried into
            // the new one.
            _selectedThemes.Clear();
        }

        /// <summary>
        /// Index 0 is the Themes tab. Both category lists share one cell, so only one is shown at a
        /// time. SelectionChanged bubbles up from the inner list boxes too; only the TabControl's own
        /// change is acted on.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != MainTabControl)
                return;

            if (MainTabControl.SelectedIndex == 0)
            {
                LbxInstalledCategories.Visibility = Visibility.Collapsed;
                LbxCategory.Visibility = Visibility.Visible;
                if(LbxCategory.Items.Count>0)
                    LbxCategory.SelectedIndex = 0;
                _selectedThemes.Clear();
            }
            else
            {
                LbxCategory.Visibility = Visibility.Collapsed;
                LbxInstalledCategories.Visibility = Visibility.Visible;
                _selectedThemes.Clear();
            }
        }

        /// <summary>
        /// Two paths keep _selectedThemes in step with the CbxDelete checkboxes. A click on a theme
        /// button flips the checkbox in its template and adds or removes the theme to match. A
        /// click on the checkbox itself has already toggled it, so the list follows its new
        /// IsChecked value.
        /// </summary>
        private void ListBox_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = e.OriginalSource as Button;
            if (selectedButton != null)
            {
                var checkBox = selectedButton.Template.FindName("CbxDelete", selectedButton) as CheckBox;
                if (checkBox != null && checkBox.IsChecked == true)
                {
                    checkBox.IsChecked = false;
                    _selectedThemes.Remove(((Theme) selectedButton.DataContext));
                }
                else
                {
                    checkBox.IsChecked = true;
                    _selectedThemes.Add((Theme)selectedButton.DataContext);
                }
            }
            else
            {
                var checkBox = e.OriginalSource as CheckBox;
                if (checkBox != null)
                {
                    // The checkbox's DataContext is not read directly. The theme is taken from the
                    // enclosing Button found by walking up the visual tree.
                    selectedButton = FindVisualParent<Button>(checkBox);
                    if (checkBox.IsChecked == true)
                        _selectedThemes.Add((Theme)selectedButton.DataContext);
                    else
                        _selectedThemes.Remove((Theme)selectedButton.DataContext);
                }
            }
            // The delete button dims to half opacity when nothing is checked. For example,
            // checking two themes gives a count of 2 and opacity 1, and unchecking both brings it
            // back to 0.5.
            if (_selectedThemes.Count > 0)
                BtnDeleteTheme.Opacity = 1;
            else
                BtnDeleteTheme.Opacity = 0.5;
        }
        /// <summary>
        /// Starts at the element itself, so an element already of type T is returned as is. It then
        /// climbs VisualTreeHelper parents and returns null at the root or at a parent that is not
        /// a UIElement.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

    }
}
