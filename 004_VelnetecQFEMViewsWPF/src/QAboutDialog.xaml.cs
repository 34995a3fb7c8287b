/*
 * Shows the about window: a clicked hyperlink's absolute URI is passed to Process.Start, and the
 * cancel button closes the window with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Navigation;

namespace Velnetec.QFEM.Views.WPF
{
    public partial class QAboutDialog : Window
    {
        public QAboutDialog()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the request handled so no other handler acts on the same navigation.
            e.Handled = true;
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
