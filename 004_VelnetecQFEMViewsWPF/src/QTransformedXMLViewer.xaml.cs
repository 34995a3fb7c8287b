/*
 * A WPF user control that turns an XML file into transformed output through one QTransformedXml
 * instance and exposes the result for binding. Setting XmlFilePath reads the file through a helper
 * and passes the string to that instance, and setting XsltSelectedFilePath passes the stylesheet
 * path to it. When the instance reports TransformedString or Transformed, the control raises the
 * same name on its own PropertyChanged. Commands wrap the public Execute methods for print, save,
 * file search and attachments. The attachment open and save hooks are virtual and empty here, and
 * the Attachments collection is watched so that IsAttachmentVisible is re-read when its item count
 * changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using mshtml;
using Velnetec.Lib.General.WPF;
using Velnetec.QFEM.General.Common;

namespace Velnetec.QFEM.Views.WPF
{
	/// <summary>
	/// Logica di interazione per QTransformedXMLViewer.xaml
	/// </summary>
	public partial class QTransformedXMLViewer : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the XML string, stylesheet path and transformation result that the properties
		/// below read. It is created in the constructor after InitializeComponent.
		/// </summary>
		QTransformedXml qTransformedXml;

		#region Public Methods

		/// <summary>
		/// Print and Save HTML do nothing until the browser has loaded a document.
		/// </summary>
		public void PrintExecute()
		{
			// The second argument true lets the browser show its own print dialog instead of
			// printing silently.
			IHTMLDocument2 document = webBrowser.Document as IHTMLDocument2;
			if (document != null)
				document.execCommand("Print", true, null);
		}

		public void SaveHtmlExecute()
		{
			// SaveAs likewise opens the browser's save dialog, with "new.html" as the suggested
			// file name.
			IHTMLDocument2 document = webBrowser.Document as IHTMLDocument2;
			if (document != null)
				document.execCommand("SaveAs", true, "new.html");
		}

		public void AttachmentExecute()
		{
			// ItemsSource is reassigned on each call so the menu shows whatever collection
			// Attachments holds now. The next line toggles the menu, so a second call closes it,
			// and it relies on attachmentButton having a ContextMenu.
			attachmentsMenu.ItemsSource = Attachments;
			attachmentButton.ContextMenu.IsOpen = !attachmentButton.ContextMenu.IsOpen;
		}

		public void OpenAttachmentExecute(string fileName)
		{
			// Null or blank names are dropped here, so the virtual hooks never receive them from
			// these commands.
			if(!string.IsNullOrWhiteSpace(fileName))
			{
				OpenAttachment(fileName);
			}
		}

		public void SaveAttachmentExecute(string fileName)
		{
			if(!string.IsNullOrWhiteSpace(fileName))
			{
				SaveAttachment(fileName);
			}
		}

		public void SearchFileExecute()
		{
			var openFileDialog = new Microsoft.Win32.OpenFileDialog();

			// ShowDialog returns a nullable bool, and only an explicit true counts as a choice.
			// Assigning XmlFilePath goes through the dependency property, whose callback reloads
			// the XML only if the path actually differs from the current value.
			if (openFileDialog.ShowDialog() == true)
			{
				XmlFilePath = openFileDialog.FileName;
			}
		}

		#endregion

		#region Public Properties

		public ICommand PrintCommand { get; set; }
		public ICommand SaveHtmlCommand { get; set; }
		public ICommand AttachmentCommand { get; set; }
		public ICommand OpenAttachmentCommand { get; set; }
		public ICommand SaveAttachmentCommand { get; set; }
		public ICommand SearchFileCommand { get; set; }

		/// <summary>
		/// The private setters here and below ignore the assigned value and only raise the
		/// notification, so bindings read the getter again, which takes the value from
		/// qTransformedXml.
		/// </summary>
		public string TransformedString
		{
			get
			{
				return qTransformedXml.TransformedString;
			}
			private set
			{
				RaisePropertyChanged("TransformedString");
			}
		}

		public bool Transformed
		{
			get
			{
				return qTransformedXml.Transformed;
			}
			private set
			{
				RaisePropertyChanged("Transformed");
			}
		}

		/// <summary>
		/// True only when Attachments is set and has at least one item. Writing false to it just
		/// triggers that re-read.
		/// </summary>
		public bool IsAttachmentVisible
		{
			get
			{
				bool isAttachmentsAvailable = false;

				if(Attachments != null)
				{
					isAttachmentsAvailable = (Attachments.Count > 0);
				}

				return isAttachmentsAvailable;
			}
			private set
			{
				RaisePropertyChanged("IsAttachmentVisible");
			}
		}

		#endregion

		#region Dependency Properties

		public static readonly DependencyProperty XmlFilePathProperty = DependencyProperty.Register("XmlFilePath", typeof(string), typeof(QTransformedXMLViewer),
			new FrameworkPropertyMetadata(new PropertyChangedCallback(XmlFilePath_PropertyChanged)));

		private static void XmlFilePath_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			QTransformedXMLViewer qtw = dobj as QTransformedXMLViewer;

			// A null new value, as when the path is cleared, reaches the hook as an empty string.
			string newValue = "";

			if (e.NewValue != null)
			{
				newValue = e.NewValue as string;
			}

			qtw.OnXmlFilePathPropertyChanged(newValue);
		}

		public string XmlFilePath
		{
			get { return (string)GetValue(XmlFilePathProperty); }
			set { SetValue(XmlFilePathProperty, value); }
		}

		public static readonly DependencyProperty XsltSelectedFilePathProperty = DependencyProperty.Register("XsltSelectedFilePath", typeof(string), typeof(QTransformedXMLViewer),
			new FrameworkPropertyMetadata(new PropertyChangedCallback(XsltSelectedFilePath_PropertyChanged)));

		private static void XsltSelectedFilePath_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			QTransformedXMLViewer qtw = dobj as QTransformedXMLViewer;
			// A cleared stylesheet path is likewise stored as an empty string.
			qtw.qTransformedXml.XsltFilePath = e.NewValue as string ?? "";
		}

		public string XsltSelectedFilePath
		{
			get { return (string)GetValue(XsltSelectedFilePathProperty); }
			set { SetValue(XsltSelectedFilePathProperty, value); }
		}

		public static readonly DependencyProperty XsltFilePathListProperty = DependencyProperty.Register("XsltFilePathList", typeof(List<string>), typeof(QTransformedXMLViewer),
			new FrameworkPropertyMetadata(new PropertyChangedCallback(XsltFilePathList_PropertyChanged)));

		/// <summary>
		/// Changing the list has no effect inside this control.
		/// </summary>
		private static void XsltFilePathList_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
		}

		public List<string> XsltFilePathList
		{
			get { return (List<string>)GetValue(XsltFilePathListProperty); }
			set { SetValue(XsltFilePathListProperty, value); }
		}

		public static readonly DependencyProperty AttachmentsProperty = DependencyProperty.Register("Attachments", typeof(ObservableCollection<string>), typeof(QTransformedXMLViewer),
			new FrameworkPropertyMetadata(new PropertyChangedCallback(Attachments_PropertyChanged)));

		private static void Attachments_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			QTransformedXMLViewer qxv = dobj as QTransformedXMLViewer;
			
			ObservableCollection<string> observableAttachmentsOld = e.OldValue as ObservableCollection<string>;

			// The handler is removed from the replaced collection so that later changes to it no
			// longer refresh this viewer.
			if(observableAttachmentsOld != null)
			{
				observableAttachmentsOld.CollectionChanged -= qxv.Attachments_CollectionChanged;
			}

			ObservableCollection<string> observableAttachments = e.NewValue as ObservableCollection<string>;

			if(observableAttachments != null)
			{
				observableAttachments.CollectionChanged += qxv.Attachments_CollectionChanged;
			}

			// The new collection may already hold items, so visibility is re-read right away.
			qxv.IsAttachmentVisible = false;
		}

		public ObservableCollection<string> Attachments
		{
			get { return (ObservableCollection<string>)GetValue(AttachmentsProperty); }
			set { SetValue(AttachmentsProperty, value); }
		}

		#endregion

		#region Constructors

		public QTransformedXMLViewer()
		{
			InitializeComponent();

			qTransformedXml = new QTransformedXml();
			// Subscribing before any path is set means every result the model reports is relayed
			// to bindings.
			qTransformedXml.PropertyChanged += QTransformedXml_PropertyChanged;

			CreatePrintCommand();
			CreateSaveHtmlCommand();
			CreateAttachmentCommand();
			CreateOpenAttachmentCommand();
			CreateSaveAttachmentCommand();
			CreateSearchFileCommand();

			IsAttachmentVisible = false;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Empty hooks: a subclass supplies what opening or saving an attachment actually does.
		/// They receive the attachment name taken from the menu or command parameter.
		/// </summary>
		protected virtual void OpenAttachment(string attachmentName)
		{
		}

		protected virtual void SaveAttachment(string attachmentName)
		{
		}

		/// <summary>
		/// A subclass can override this to build the XML string differently, or call SetXmlString
		/// directly with its own content.
		/// </summary>
		protected virtual void OnXmlFilePathPropertyChanged(string filePath)
		{
			SetXmlString(QFatturaElettronicaHelper.GetXmlStringFromFile(filePath));
		}

		protected void SetXmlString(string valueToSet)
		{
			qTransformedXml.XmlString = valueToSet;
		}

		#endregion

		#region Attachments

		/// <summary>
		/// An Add of one item gives 0 old and 1 new, so 0 != 1 and visibility is re-read. A Remove
		/// gives 1 and 0, and also raises.
		/// </summary>
		private void Attachments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			int deleteCount = 0;
			if (e.OldItems != null)
			{
				deleteCount = e.OldItems.Count;
			}

			int insertCount = 0;
			if (e.NewItems != null)
			{
				insertCount = e.NewItems.Count;
			}

			// Only a change in item count, or a Reset such as Clear (which lists no items), is
			// reported. Replace and Move report equal old and new counts, so they raise nothing.
			if (insertCount != deleteCount || e.Action == NotifyCollectionChangedAction.Reset)
			{
				IsAttachmentVisible = false;
			}
		}

		private void attachmentsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mia = sender as MenuItem;

			if (mia != null)
			{
				// The Header is passed without the blank check that the Execute methods apply.
				OpenAttachment(mia.Header as string);
			}
		}

		private void attachmentsMenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			MenuItem mia = sender as MenuItem;

			if (mia != null)
			{
				OpenAttachment(mia.Header as string);
			}
		}

		private void attachmentsMenuItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The sender is assumed to be a MenuItem whose Header is the attachment name. Each
			// right-click builds a fresh two-item menu.
			MenuItem mia = sender as MenuItem;

			ContextMenu cm = new ContextMenu();

			MenuItem miOpen = new MenuItem();
			miOpen.Header = "Apri " + (mia.Header as string);
			miOpen.Command = OpenAttachmentCommand;
			// The name becomes the command parameter, so OpenAttachmentExecute and
			// SaveAttachmentExecute receive it and apply their blank check.
			miOpen.CommandParameter = mia.Header as string;

			cm.Items.Add(miOpen);

			MenuItem miSave = new MenuItem();
			miSave.Header = "Salva " + (mia.Header as string);
			miSave.Command = SaveAttachmentCommand;
			miSave.CommandParameter = mia.Header as string;

			cm.Items.Add(miSave);

			cm.IsOpen = true;

			// Marking the event handled stops the right-click from reaching the item's normal
			// handling.
			e.Handled = true;
		}

		private void attachmentsMenuItemOpen_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mia = sender as MenuItem;

			if (mia != null)
			{
				// This handler reads the name from Tag rather than Header.
				string fileName = mia.Tag as string;
				if (!string.IsNullOrWhiteSpace(fileName))
				{
					OpenAttachment(fileName);
				}
			}
		}

		#endregion

		#region Commands

		private void CreatePrintCommand()
		{
			PrintCommand = new RelayCommand(PrintExecute, CanExecutePrintCommand);
		}

		/// <summary>
		/// This and each CanExecute below return true, so every command stays enabled.
		/// </summary>
		private bool CanExecutePrintCommand()
		{
			return true;
		}

		private void CreateSaveHtmlCommand()
		{
			SaveHtmlCommand = new RelayCommand(SaveHtmlExecute, CanExecuteSaveHtmlCommand);
		}

		private bool CanExecuteSaveHtmlCommand()
		{
			return true;
		}

		private void CreateAttachmentCommand()
		{
			AttachmentCommand = new RelayCommand(AttachmentExecute, CanExecuteAttachmentCommand);
		}

		private bool CanExecuteAttachmentCommand()
		{
			return true;
		}

		private void CreateOpenAttachmentCommand()
		{
			OpenAttachmentCommand = new RelayCommand<string>(OpenAttachmentExecute, CanExecuteOpenAttachmentCommand);
		}

		private bool CanExecuteOpenAttachmentCommand(string fileName)
		{
			return true;
		}

		private void CreateSaveAttachmentCommand()
		{
			SaveAttachmentCommand = new RelayCommand<string>(SaveAttachmentExecute, CanExecuteSaveAttachmentCommand);
		}

		private bool CanExecuteSaveAttachmentCommand(string fileName)
		{
			return true;
		}

		private void CreateSearchFileCommand()
		{
			SearchFileCommand = new RelayCommand(SearchFileExecute, CanExecuteSearchFileCommand);
		}

		private bool CanExecuteSearchFileCommand()
		{
			return true;
		}

		#endregion

		#region INotifyProperty implementation

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string name)
		{
			// The local copy keeps a handler removed between the null check and the call from
			// causing a null dereference.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}
		#endregion

		#region Qtransform Events
		void QTransformedXml_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these two names are relayed, and other properties of the model are ignored.
			// Each assignment only raises the notification through the private setter.
			switch (e.PropertyName)
			{
				case "TransformedString":
					TransformedString = qTransformedXml.TransformedString;
					break;
				case "Transformed":
					Transformed = qTransformedXml.Transformed;
					break;
			}
		}
		#endregion
	}
}
