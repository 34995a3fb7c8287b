/*
 * Main window that sets up process-wide settings when it is built and, once its native window
 * exists, shares its handle with the application and listens for one window message. The
 * constructor sets the current thread's UI culture to Italian and the TLS versions allowed for
 * ServicePointManager connections.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Velnetec.QFEM.General.Common;
using Velnetec.Lib.General;
using DevExpress.Xpf.Core;
using System.Threading;
using System.Globalization;
using System.Net;

namespace QuantoFatturaElettronica
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private IntPtr windowHandle;

        public MainWindow()
        {
            InitializeComponent();

            Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The HwndSource exists only after source initialization, so the hook and
            // App.handleApplication are set here rather than in the constructor; the manager's
            // Init later reads that handle.
            HwndSource hWndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hWndSource != null)
            {
                hWndSource.AddHook(WndProc);
                ((App)Application.Current).handleApplication = hWndSource.Handle;
            }

            windowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
        }

        private static IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref Boolean handled)
        {
            // For this one message number a fixed warning is shown, owned by the window when one
            // is found; handled stays false, so the message still goes on to default processing.
            if (msg == 34952)
            {
                Window w = HwndSource.FromHwnd(hwnd).RootVisual as Window;

                string sMsg = "Non è stato possibile aprire il programma 'Registrazione e modifica dei Movimenti Contabili' in 'Quanto Gestione Aziendale'";
                if (w != null)
                    MessageBox.Show(w, sMsg, "Avviso");
                else
                    MessageBox.Show(sMsg, "Avviso");
            }
            return IntPtr.Zero;
        }
    }
}
