using System.Windows;
using System.Windows.Controls;

namespace QuantoFatturaElettronica
{
    /// <summary>
    /// La schermata iniziale; Enter dice che si entra nel programma
    /// </summary>
    public partial class QStart : UserControl
    {
        public delegate void EnterHandler();
        public event EnterHandler Enter;

        public QStart()
        {
            InitializeComponent();
        }

        private void Entra_Click(object sender, RoutedEventArgs e)
        {
            if (Enter != null)
                Enter();
        }
    }
}
