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
            // Loads Settings.xaml and assigns named fields such as NotesMiseajour, so it must run
            // first.
            InitializeComponent();
        }
    }
}
