using System.Windows.Controls;

namespace ThemeManager.Views
{
    /// <summary>
    /// Interaction logic for WaitView.xaml
    /// </summary>
    public partial class WaitView : Page
    {
        public WaitView()
        {
            InitializeComponent();
        }
    }
}
