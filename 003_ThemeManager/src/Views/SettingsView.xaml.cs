/*
 * Settings window: WPF code-behind that loads its XAML in the constructor and closes itself when
 * ISettingsView.Exit is called.
 */
using System.Windows;

namespace ThemeManager.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Window, ISettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        public void Exit()
        {
            Close();
        }
    }
}
