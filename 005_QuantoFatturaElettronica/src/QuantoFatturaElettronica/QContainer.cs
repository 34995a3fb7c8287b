/*
 * Hosts the application's content. It shows a start screen first; when that screen raises Enter,
 * it swaps in the manager control and binds its own InfoInTitle to the manager's, so the manager's
 * title text rewrites the host window's title. The base title is read from the window when the
 * container loads, and each later title is that base plus the info text. A process-wide handler
 * shows a message on unhandled exceptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using System.Windows.Input;

namespace QuantoFatturaElettronica
{
    internal class QContainer : ContentControl
    {
        public static readonly DependencyProperty InfoInTitleProperty = DependencyProperty.Register("InfoInTitle", typeof(string), typeof(QContainer), new FrameworkPropertyMetadata(InfoInTitle_PropertyChanged));
        private static void InfoInTitle_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            // Blank text restores the base title; otherwise a base of "Title" and a value of "ABC
            // (123)" give "Title - ABC (123)".
            if (string.IsNullOrWhiteSpace(e.NewValue as string))
                Window.GetWindow(dobj).Title = ((QContainer)dobj).sBaseTitle;
            else
                Window.GetWindow(dobj).Title = ((QContainer)dobj).sBaseTitle + " - " + e.NewValue;
        }
        public string InfoInTitle
        {
            get
            {
                return (string)GetValue(InfoInTitleProperty);
            }
            set
            {
                SetValue(InfoInTitleProperty, value);
            }
        }

        private string sBaseTitle = "";

        QStart start;
        QuantoFatturaElettronicaManager mainUserControl;

        public QContainer()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalExceptionHandler);

            Loaded += new RoutedEventHandler(QContainer_Loaded);

            start = new QStart();
            start.Enter += new QStart.EnterHandler(OnEnter);
            Content = start;

            mainUserControl = new QuantoFatturaElettronicaManager();
        }
        void OnEnter()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            Content = mainUserControl;

            Binding objInfoInTitleBinding = new Binding("InfoInTitle");
            objInfoInTitleBinding.Source = mainUserControl;
            BindingOperations.SetBinding(this, QContainer.InfoInTitleProperty, objInfoInTitleBinding);

            mainUserControl.Init();

            // Unsubscribing and dropping the start screen makes this switch happen once; later
            // Enter events no longer reach this method.
            start.Enter -= OnEnter;
            start = null;


            Mouse.OverrideCursor = null;
        }

        static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            MessageBox.Show("Avviso: si è verificato un errore.\r\nL'applicazione verrà chiusa.");
        }
        void QContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Read here because Window.GetWindow finds a window only once the container is placed
            // in one; until then sBaseTitle stays empty.
            sBaseTitle = Window.GetWindow(this).Title;
            Window.GetWindow(this).Title = sBaseTitle;
            ThemeManager.SetThemeName(this, "None");
        }
    }
}
