/*
 * Lets the user pick a remote FTP directory and stores its path in one of four folder properties
 * of a QFEMConfig. The constructor lists the whole directory tree, recursively from UriFTP down,
 * into a TreeView before the window appears. On confirm, the selected node's TreeViewItem
 * ancestors are found by walking the visual tree. Their headers are joined with the node's own
 * header into a slash-terminated path held in FTPPath. A folder id given at construction decides
 * which config property receives that path, and since the config is written directly, the caller
 * sees the choice in the object it passed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Velnetec.QFEM.Views.WPF
{
    using Velnetec.QFEM.General.Common;

    public partial class QFtpBrowseDialog : Window, INotifyPropertyChanged
    {
        TreeViewItem selectedItem = null;
        TreeViewItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        private string sFTPPath = "";
        public string FTPPath
        {
            get { return sFTPPath; }
            set
            {
                if (sFTPPath != value)
                {
                    sFTPPath = value;
                    RaisePropertyChanged("FTPPath");
                }
            }
        }

        #region Member Variable

        string sFolderOutput = null;
        QFEMConfig qFEMConfigTmp = null;

        #endregion Member Variable

        public QFtpBrowseDialog(QFEMConfig qFEMConfig, string sFolderId)
        {
            InitializeComponent();
            this.DataContext = this;
            this.sFolderOutput = sFolderId;
            this.qFEMConfigTmp = qFEMConfig;
            this.treeView.Items.Clear();

            // The whole remote tree is listed before the window appears. The wait cursor covers
            // this, and its duration grows with the number of directories; it is reset even when
            // the listing throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                this.treeView.Items.Add(CreateDirectoryNode(qFEMConfig, qFEMConfig.UriFTP, qFEMConfig.UriFTP));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds one node per directory, calling FTPHelper.GetDirectoryListing once for it and
        /// recursing into each entry with IsDirectory set, so other entries are dropped. The root
        /// header is the full URI and deeper headers are bare names, which Seleziona_Click relies
        /// on when it rebuilds a path.
        /// </summary>
        private TreeViewItem CreateDirectoryNode(QFEMConfig qFEMConfig, string path, string name)
        {
            TreeViewItem item = new TreeViewItem();
            item.Header = name;

            var infos = FTPHelper.GetDirectoryListing(qFEMConfig, path);
            var dirs = infos.Where(d => d.IsDirectory);

            foreach (var dir in dirs)
            {
                item.Items.Add(CreateDirectoryNode(qFEMConfig, dir.FullPath, dir.Name));
            }
            return item;
        }



        /// <summary>
        /// Returns the TreeViewItem ancestors of element, nearest first, found by climbing
        /// VisualTreeHelper parents until none is left; element itself is not included, so the root
        /// item yields an empty list.
        /// </summary>
        public static List<TreeViewItem> GetNodeParent(UIElement element)
        {
            List<TreeViewItem> colNode = new List<TreeViewItem>();

            TreeViewItem parentNode = element as TreeViewItem;
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                parentNode = element as TreeViewItem;
                if (parentNode != null)
                    colNode.Add(parentNode);
            }
            return colNode;
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void Seleziona_Click(object sender, RoutedEventArgs e)
        {
            SelectedItem = treeView.SelectedItem as TreeViewItem;
            // With nothing selected the click is ignored and the dialog stays open.
            if (SelectedItem == null)
                return;
            // Prepending each ancestor, nearest first, leaves the root at the front. Example: root
            // header "R", child "IN", selected "A", starting from an empty path: after the loop
            // FTPPath is "R/IN/", then the next line makes it "R/IN/A/".
            List<TreeViewItem> colParent = GetNodeParent(SelectedItem);
            foreach(TreeViewItem parent in colParent)
            {
                FTPPath = parent.Header + "/" + sFTPPath;
            }
            FTPPath = FTPPath + SelectedItem.Header + "/";
            // The folder id picks the target property; an id matching none of the four still
            // closes the window without writing anything.
            if (sFolderOutput == "FattSender")
                this.qFEMConfigTmp.FolderFattSender = this.FTPPath;
            if (sFolderOutput == "FattReceiver")
                this.qFEMConfigTmp.FolderFattReceiver = this.FTPPath;
            if (sFolderOutput == "FolderNotify")
                this.qFEMConfigTmp.FolderNotify = this.FTPPath;
            if (sFolderOutput == "FolderNotifIntermed")
                this.qFEMConfigTmp.FolderNotifIntermed = this.FTPPath;
            this.Close();
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string name)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion PropertyChanged

    }
}
