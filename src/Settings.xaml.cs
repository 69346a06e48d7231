using System.Windows;
using System.Windows.Controls;

namespace GameLauncher
{
    /// <summary>
    /// Logica di interazione per Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
