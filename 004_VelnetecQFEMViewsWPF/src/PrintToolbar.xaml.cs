/*
 * A user control that exposes three command slots (print, save as PDF, save as HTML) and three
 * matching visibility flags as dependency properties, so that a hosting view can supply them
 * through data binding. The constructor loads the markup first and then switches all three flags
 * on.
 */
namespace Velnetec.QFEM.Views.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for PrintToolbar.xaml
    /// </summary>
    public partial class PrintToolbar : UserControl
    {
        /// <summary>
        /// Registers PrintCommand as an ICommand dependency property owned by PrintToolbar, and
        /// every change of its value is routed to PrintCommand_PropertyChanged. The save-PDF and
        /// save-HTML commands below follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty PrintCommandProperty = DependencyProperty.Register("PrintCommand",
            typeof(ICommand),
            typeof(PrintToolbar),
            new FrameworkPropertyMetadata((dobj, e) => PrintCommand_PropertyChanged(dobj, e)));
        private static void PrintCommand_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// The CLR wrapper only forwards to GetValue and SetValue, so a value that arrives through
        /// a binding goes straight to the property store and never passes through this setter.
        /// </summary>
        public ICommand PrintCommand
        {
            get { return (ICommand)GetValue(PrintCommandProperty); }
            set { SetValue(PrintCommandProperty, value); }
        }


        public static readonly DependencyProperty SavePdfCommandProperty = DependencyProperty.Register("SavePdfCommand",
            typeof(ICommand),
            typeof(PrintToolbar),
            new FrameworkPropertyMetadata((dobj, e) => SavePdfCommand_PropertyChanged(dobj, e)));
        private static void SavePdfCommand_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        public ICommand SavePdfCommand
        {
            get { return (ICommand)GetValue(SavePdfCommandProperty); }
            set { SetValue(SavePdfCommandProperty, value); }
        }


        public static readonly DependencyProperty SaveHtmlCommandProperty = DependencyProperty.Register("SaveHtmlCommand",
            typeof(ICommand),
            typeof(PrintToolbar),
            new FrameworkPropertyMetadata((dobj, e) => SaveHtmlCommand_PropertyChanged(dobj, e)));
        private static void SaveHtmlCommand_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        public ICommand SaveHtmlCommand
        {
            get { return (ICommand)GetValue(SaveHtmlCommandProperty); }
            set { SetValue(SaveHtmlCommandProperty, value); }
        }


        /// <summary>
        /// The metadata gives no default value, so the flag starts as the default for bool, which
        /// is false, until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty IsPrintVisibleProperty = DependencyProperty.Register("IsPrintVisible",
            typeof(bool),
            typeof(PrintToolbar),
            new FrameworkPropertyMetadata((dobj, e) => IsPrintVisible_PropertyChanged(dobj, e)));
        private static void IsPrintVisible_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        public bool IsPrintVisible
        {
            get { return (bool)GetValue(IsPrintVisibleProperty); }
            set { SetValue(IsPrintVisibleProperty, value); }
        }


        public static readonly DependencyProperty IsSavePdfVisibleProperty = DependencyProperty.Register("IsSavePdfVisible",
            typeof(bool),
            typeof(PrintToolbar),
            new FrameworkPropertyMetadata((dobj, e) => IsSavePdfVisible_PropertyChanged(dobj, e)));
        private static void IsSavePdfVisible_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        public bool IsSavePdfVisible
        {
            get { return (bool)GetValue(IsSavePdfVisibleProperty); }
            set { SetValue(IsSavePdfVisibleProperty, value); }
        }


        public static readonly DependencyProperty IsSaveHtmlVisibleProperty = DependencyProperty.Register("IsSaveHtmlVisible",
            typeof(bool),
            typeof(PrintToolbar),
            new FrameworkPropertyMetadata((dobj, e) => IsSaveHtmlVisible_PropertyChanged(dobj, e)));
        private static void IsSaveHtmlVisible_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        public bool IsSaveHtmlVisible
        {
            get { return (bool)GetValue(IsSaveHtmlVisibleProperty); }
            set { SetValue(IsSaveHtmlVisibleProperty, value); }
        }

        /// <summary>
        /// InitializeComponent runs first so that the markup is loaded before any local values are
        /// assigned.
        /// </summary>
        public PrintToolbar()
        {
            this.InitializeComponent();

            // All three actions start visible as local values, and a binding or assignment that
            // the host applies after construction replaces them.
            this.IsPrintVisible = true;
            this.IsSavePdfVisible = true;
            this.IsSaveHtmlVisible = true;
        }
    }
}
