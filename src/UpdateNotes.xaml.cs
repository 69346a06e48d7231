/*
 * Window that loads its XAML-defined content when constructed and closes itself from a click
 * handler.
 */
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
        /// Close also ends a ShowDialog call, returning control to its caller.
        /// </summary>
        private void CloseBttn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
