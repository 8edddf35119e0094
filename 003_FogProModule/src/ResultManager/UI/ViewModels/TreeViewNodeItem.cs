/*
 * Turns a result tree from the server into bindable WPF nodes for the result manager pane.
 * TreeViewNodeStructure copies one server structure and builds its root node. The root node's
 * constructor then builds every child recursively, and each child points back to the root as
 * MainNode. The root gets a context menu for closing its database or its windows, and leaf nodes
 * get an Open menu. Each command forwards to the ResultManagerViewModel, which finds the structure
 * of a node by comparing MainNode.
 */
using FogPro.Grpc;
using FogProModule.Common.UI;
using FogProModule.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace FogProModule.ResultManager.UI.ViewModels
{
    public class TreeViewNodeItem : ITreeNode, INotifyPropertyChanged
    {
        /// <summary>
        /// Receives every command; it stays null when the parameterless constructor is used, and
        /// that constructor also sets no commands.
        /// </summary>
        private readonly ResultManagerViewModel _model;
        private string userProvidedName;
        private System.Windows.FontWeight fontWeight = FontWeights.Normal;
        public TreeViewNodeItem()
        {
            this.Nodes = new ObservableCollection<TreeViewNodeItem>();
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Setting it also notifies UserProvidedOrDisplayName, because that value is derived from
        /// it; renaming a database sets this on every root node of that database.
        /// </summary>
        public string UserProvidedName
        {
            get { return this.userProvidedName; }
            set
            {
                if (value != this.userProvidedName)
                {
                    this.userProvidedName = value;
                    this.OnPropertyChanged("UserProvidedName");
                    this.OnPropertyChanged("UserProvidedOrDisplayName");
                }
            }
        }
        /// <summary>
        /// Falls back to DisplayName when the user name is null or empty; for example,
        /// UserProvidedName "" with DisplayName "x" shows "x".
        /// </summary>
        public string UserProvidedOrDisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.UserProvidedName))
                {
                    return this.UserProvidedName;
                }

                return this.DisplayName;
            }
        }

        public string Tooltip { get; set; }

        public TreeViewNodeItem MainNode { get; set; }

        public System.Windows.Controls.ContextMenu mainCM;

        /// <summary>
        /// Built from MainNodeContextMenu on the first read and then cached, so later reads return
        /// the same menu instance.
        /// </summary>
        public System.Windows.Controls.ContextMenu MainCM
        {
            get
            {
                if (this.mainCM == null)
                {
                    this.mainCM = this.MainNodeContextMenu;
                }

                return this.mainCM;
            }
        }

        public System.Windows.Input.ICommand ShowTableCommand { get; set; }

        public System.Windows.FontWeight FontWeight
        {
            get { return this.fontWeight; }
            set
            {
                if (value != this.fontWeight)
                {
                    this.fontWeight = value;
                    this.OnPropertyChanged("FontWeight");
                }
            }
        }
        /// <summary>
        /// Each read returns a new list copied from Nodes, so adding to it does not change the
        /// tree.
        /// </summary>
        IList<ITreeNode> ITreeNode.Nodes => new List<ITreeNode>(this.Nodes);

        public ObservableCollection<TreeViewNodeItem> Nodes { get; set; }

        public System.Windows.Controls.ContextMenu ContextMenu { get; set; }

        public System.Windows.Input.ICommand CloseDbCommand { get; set; }

        public System.Windows.Input.ICommand CloseWindowsCommand { get; set; }

        /// <summary>
        /// Creates a new menu on every read and binds Close to CloseDbCommand and close-all-windows
        /// to CloseWindowsCommand, taking the commands as they are at that moment.
        /// </summary>
        public System.Windows.Controls.ContextMenu MainNodeContextMenu
        {
            get
            {
                var contextMenu = new System.Windows.Controls.ContextMenu();
                contextMenu.Items.Add(new System.Windows.Controls.MenuItem
                { Header = Resources.Schliessen, Command = this.CloseDbCommand });
                contextMenu.Items.Add(new System.Windows.Controls.MenuItem
                { Header = Resources.AlleFensterSchliessen, Command = this.CloseWindowsCommand });
                return contextMenu;
            }
        }

        /// <summary>
        /// Creates a new menu on every read, with one Open entry bound to ShowTableCommand.
        /// </summary>
        public System.Windows.Controls.ContextMenu TableContextMenu
        {
            get
            {
                var contextMenu = new System.Windows.Controls.ContextMenu();
                contextMenu.Items.Add(new System.Windows.Controls.MenuItem
                { Header = Resources.Oeffnen, Command = this.ShowTableCommand });
                return contextMenu;
            }
        }

        /// <summary>
        /// Copies one server node and recurses over its children; mainNode is null only for the
        /// root, which becomes its own MainNode and passes itself down, so the whole tree shares
        /// the root.
        /// </summary>
        public TreeViewNodeItem(ITreeNode node, TreeViewNodeItem mainNode, ResultManagerViewModel model)
        {
            this.Name = node.Name;
            this.DisplayName = node.DisplayName;
            // An empty tooltip is stored as null.
            this.Tooltip = string.IsNullOrEmpty(node.Tooltip) ? null : node.Tooltip;
            this.MainNode = mainNode ?? this;
            this._model = model;
            this.ShowTableCommand = new AsyncRelayCommand(ShowTable, this.ShowExceptionMessage);

            // Only the root gets the close commands; they are created before MainCM is read
            // because the menu binds them when it is built.
            if (mainNode == null)
            {
                this.CloseDbCommand = new AsyncRelayCommand(CloseDb, this.ShowExceptionMessage);
                this.CloseWindowsCommand = new AsyncRelayCommand(CloseWindows, this.ShowExceptionMessage);
                this.ContextMenu = this.MainCM;
            }
            else
            {
                // Among non-root nodes, only leaves get the Open menu; inner nodes keep no context
                // menu.
                if (node.Nodes.Count == 0)
                {
                    this.ContextMenu = this.TableContextMenu;
                }
            }
            this.Nodes = new ObservableCollection<TreeViewNodeItem>();

            foreach (var childNode in node.Nodes)
            {
                this.Nodes.Add(new TreeViewNodeItem(childNode, mainNode ?? this, model));
            }
        }

        /// <summary>
        /// The view model makes this node's database and result type active in the server, then
        /// shows the table by Name and DisplayName.
        /// </summary>
        private async Task ShowTable()
        {
            await this._model.ShowTable(this);
        }

        /// <summary>
        /// Closes the whole database of this node, removes all its trees from the pane and drops it
        /// from the saved list.
        /// </summary>
        private async Task CloseDb()
        {
            await this._model.CloseDb(this);
        }

        private async Task CloseWindows()
        {
            await this._model.CloseWindows(this);
        }

        /// <summary>
        /// Only shows the message; the view model's own handler also logs the exception.
        /// </summary>
        private void ShowExceptionMessage(Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }


    /// <summary>
    /// One tree for one database and result type; the view model overwrites Datenbank and
    /// ResultType after construction with the values it requested.
    /// </summary>
    public class TreeViewNodeStructure : ITreeViewStructure
    {
        public string Message { get; set; }
        public string DatabaseShortName { get; set; }
        public string Datenbank { get; set; }
        public string ResultType { get; set; }

        public TreeViewNodeItem MainNode { get; set; }
        ITreeNode ITreeViewStructure.MainNode => this.MainNode;

        public TreeViewNodeStructure(ITreeViewStructure structure, ResultManagerViewModel model)
        {
            this.Message = structure.Message;
            this.Datenbank = structure.Datenbank;
            this.ResultType = structure.ResultType;
            // A null mainNode makes this the root, so it gets the close commands and their menu.
            this.MainNode = new TreeViewNodeItem(structure.MainNode, null, model);
            // Set after the node is built, so the root's tooltip is always the database and never
            // the node's own tooltip.
            this.MainNode.Tooltip = structure.Datenbank;
        }
    }
}
