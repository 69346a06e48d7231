using System.Windows;
using System.Windows.Controls;

namespace GameLauncher
{
    /// <summary>
    /// Logica di interazione per UpdateNotes.xaml
    /// </summary>
    public partial class UpdateNotes : Window
    {
        public UpdateNotes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound by name from the Click attribute in UpdateNotes.xaml, so renaming it needs both
        /// changed.
        /// </summary>
        private void CloseBttn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
