/*
 * Builds one node of a folder tree for a WPF tree view, with commands that add, rename, delete,
 * browse and reload folders on disk. Each node keeps its folder path in NodeTag, its folder name
 * in NodeName, and a Parent that is either another node or, for a root, the collection holding the
 * roots. Commands change the file system first and then update the node. Delete and rename also
 * announce the change through the default Messenger. A name typed into the node is checked by the
 * IDataErrorInfo indexer while IsEditing is true, and SetNameCmd commits it by creating or moving
 * the folder.
 */
using IrAnalysisTools.Helpers;
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModelExtension;
using mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace IrAnalysisTools.ViewModel
{
    /// <summary>
    /// IDataErrorInfo lets WPF bindings on NodeName show the indexer's messages next to the edit
    /// box. Error always returns null, so only per-property messages appear.
    /// </summary>
    public class TreeNodeViewModel : ViewModelBase, IDataErrorInfo
    {
        public TreeNodeViewModel() { }

        /// <summary>
        /// 是否是重命名
        /// </summary>
        private bool is_rename = false;

        /// <summary>
        /// 父节点
        /// </summary>
        private object parent;
        /// <summary>
        /// Holds either the parent TreeNodeViewModel or, for a root node, the ObservableCollection
        /// of roots. DeleteNodeCmd chooses its branch by testing which of the two it is.
        /// </summary>
        public object Parent
        {
            get { return parent; }
            set
            {
                // Each setter in this class raises PropertyChanged only when the new value
                // differs, so assigning the current value again updates no binding.
                if (parent != value)
                {
                    parent = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// 是否有子节点
        /// </summary>
        private bool hasChildren;
        public bool HasChildren
        {
            get { return hasChildren; }
            set
            {
                if (hasChildren != value)
                {
                    hasChildren = value;
                    this.OnPropertyChanged("HasChildren");
                }
            }
        }

        /// <summary>
        /// 节点类型
        /// </summary>
        private TreeNodeType nodeType = TreeNodeType.Normal;
        /// <summary>
        /// New nodes start as Normal. AddNodeCmd creates Leaf children and promotes a Leaf parent
        /// to Normal once it gains a child.
        /// </summary>
        public TreeNodeType NodeType
        {
            get { return nodeType; }
            set
            {
                if (nodeType != value)
                {
                    nodeType = value;
                    this.OnPropertyChanged("NodeType");
                }
            }
        }

        /// <summary>
        /// 节点Tag文件
        /// </summary>
        private object nodeTag;
        /// <summary>
        /// Carries the node's full folder path. Every file command reads it through ToString, so it
        /// must be set before any of them runs, and a root's value is also the key passed to
        /// DetachPath.
        /// </summary>
        public object NodeTag
        {
            get { return nodeTag; }
            set
            {
                if (nodeTag != value)
                {
                    nodeTag = value;
                    this.OnPropertyChanged("NodeTag");
                }
            }
        }

        /// <summary>
        /// 重命名前的文件夹路径
        /// </summary>
        private string path_before = "";
        /// <summary>
        /// 节点文件夹名称
        /// </summary>
        private string nodeName = "";
        /// <summary>
        /// The folder's own name, which is the last segment of NodeTag. SetNameCmd and the indexer
        /// compare it with name_before to decide whether an edit changed anything.
        /// </summary>
        public string NodeName
        {
            get { return nodeName; }
            set
            {
                if (nodeName != value)
                {
                    nodeName = value;
                    this.OnPropertyChanged("NodeName");
                }
            }
        }

        /// <summary>
        /// 重命名前的节点名称
        /// </summary>
        private string name_before = "";

        /// <summary>
        /// 节点是否处于编辑状态
        /// </summary>
        private bool isEditing;
        /// <summary>
        /// The indexer validates only while this is true, and SetNameCmd clears it once a name is
        /// accepted or left unchanged.
        /// </summary>
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    this.OnPropertyChanged("IsEditing");
                }
            }
        }

        /// <summary>
        /// 是否展开
        /// </summary>
        private bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// 节点子集合
        /// </summary>
        private ObservableCollection<TreeNodeViewModel> children;
        /// <summary>
        /// A null collection means no children have been loaded. RefreshNode resets it to null
        /// before reloading, and AddNodeCmd creates it on demand.
        /// </summary>
        public ObservableCollection<TreeNodeViewModel> Children
        {
            get { return children; }
            set
            {
                if (children != value)
                {
                    children = value;
                    this.OnPropertyChanged("Children");
                }
            }
        }

        /// <summary>
        /// 删除节点（移除子节点）
        /// </summary>
        private RelayCommand deleteNodeCmd;
        public RelayCommand DeleteNodeCmd
        {
            get
            {
                return deleteNodeCmd ?? (deleteNodeCmd = new RelayCommand(action =>
                {
                    // A node with no Parent is left alone, and no removal message is sent.
                    if (object.Equals(null, Parent)) return;

                    // A root is removed from the roots collection, and its path is detached from
                    // the application configuration so it is not listed again.
                    if (NodeType == TreeNodeType.Root && Parent is ObservableCollection<TreeNodeViewModel>)
                    {
                        (Parent as ObservableCollection<TreeNodeViewModel>).Remove(this);
                        XmlHelper.AppConfig().DetachPath(NodeTag.ToString());
                    }
                    else if (NodeType == TreeNodeType.Normal || NodeType == TreeNodeType.Leaf)
                    {
                        // Normal and Leaf nodes are removed only from the parent's Children. The
                        // command deletes no directory on disk.
                        if (Parent is TreeNodeViewModel)
                        {
                            (Parent as TreeNodeViewModel).Children.Remove(this);
                        }
                    }

                    // Sent whenever Parent is non-null, including a Root whose Parent is not a
                    // collection, where neither branch removed anything.
                    messenger.Messenger.Default.Send(this, MessengerTokens.OnFolderRemoved);
                }));
            }
        }

        /// <summary>
        /// 获取子节点
        /// </summary>
        private RelayCommand getChildrenCmd;
        public RelayCommand GetChildrenCmd
        {
            get
            {
                return getChildrenCmd ?? (getChildrenCmd = new RelayCommand(action =>
                {
                    // Loads children only for a node marked as having them, so expanding an empty
                    // folder does no directory work.
                    if (!HasChildren)
                        return;

                    this.AddFolderNode();
                }));
            }
        }

        /// <summary>
        /// 添加节点
        /// </summary>
        private RelayCommand addNodeCmd;
        public RelayCommand AddNodeCmd
        {
            get
            {
                return addNodeCmd ?? (addNodeCmd = new RelayCommand(action =>
                {
                    // Loads the existing children first so the new node is appended to the loaded
                    // list, then expands the node so the new entry is visible.
                    this.AddFolderNode();
                    this.IsExpanded = true;

                    var currentPath = this.NodeTag.ToString();
                    if (SubDirectory.Instance.ShowDialog(currentPath, "") == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            // For example, a NodeTag of C:\Img and a dialog name of A create
                            // C:\Img\A, and the same string becomes the child's NodeTag.
                            Directory.CreateDirectory(currentPath + "\\" + SubDirectory.Instance.DirName);

                            TreeNodeViewModel tnvm = new TreeNodeViewModel();
                            tnvm.Parent = this;
                            tnvm.NodeType = TreeNodeType.Leaf;
                            tnvm.NodeName = SubDirectory.Instance.DirName;
                            tnvm.NodeTag = currentPath + "\\" + SubDirectory.Instance.DirName;

                            // A node that has never loaded children has a null collection, so one
                            // is created before the add.
                            if (this.Children == null)
                                this.Children = new ObservableCollection<TreeNodeViewModel>();

                            Children.Add(tnvm);

                            // A Leaf that now has a child becomes Normal, which lets DeleteNodeCmd
                            // and the view treat it as a branch.
                            if (this.NodeType == TreeNodeType.Leaf)
                                this.NodeType = TreeNodeType.Normal;
                        }
                        catch (Exception ex)
                        {
                            // Any failure, such as an invalid name or a denied folder creation, is
                            // shown in a message box, and the tree stays unchanged.
                            FlatMessageBox.Show(ex.Message);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 重命名节点
        /// </summary>
        private RelayCommand renameNodeCmd;
        public RelayCommand RenameNodeCmd
        {
            get
            {
                return renameNodeCmd ?? (renameNodeCmd = new RelayCommand(action =>
                {
                    // Expects Parent to be a TreeNodeViewModel, because its NodeTag supplies the
                    // folder that the dialog opens in. path_before keeps the source path for the
                    // move.
                    path_before = NodeTag.ToString();
                    var currentPath = (this.Parent as TreeNodeViewModel).NodeTag.ToString();
                    if (SubDirectory.Instance.ShowDialog(currentPath, this.NodeName) == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            var d1 = new DirectoryInfo(path_before);
                            var newname = SubDirectory.Instance.DirParentPath + "\\" + SubDirectory.Instance.DirName;
                            // The folder is moved first, and NodeName and NodeTag change only if
                            // the move succeeds. A failed move leaves the node as it was and
                            // reports the error.
                            d1.MoveTo(newname);
                            this.NodeName = SubDirectory.Instance.DirName;
                            this.NodeTag = newname;
                            // Each loaded child's NodeTag still begins with the old path, so the
                            // children are rebuilt from the renamed folder.
                            if (this.Children != null)
                                this.RefreshNode();//子节点的路径随新名称更新
                            messenger.Messenger.Default.Send(this, MessengerTokens.OnFolderRenamed);
                        }
                        catch (Exception ex)
                        {
                            FlatMessageBox.Show(ex.Message);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 重命名文件夹名称
        /// </summary>
        private RelayCommand setNameCmd;
        public RelayCommand SetNameCmd
        {
            get
            {
                return setNameCmd ?? (setNameCmd = new RelayCommand(action =>
                {
                    // Only nodes under another node are handled, because the sibling check needs
                    // the parent's folder path.
                    if (this.Parent != null && this.Parent is TreeNodeViewModel)
                    {
                        // An unchanged name only ends editing, without touching the disk.
                        if (this.NodeName != name_before)
                        {
                            bool bo = true;
                            string path = (this.Parent as TreeNodeViewModel).NodeTag.ToString();
                            string dir = path + "\\" + this.NodeName;
                            string[] dirs = Directory.GetDirectories(path);
                            // Sets re to one true for each sibling folder whose full path equals
                            // dir exactly.
                            var re = from p in dirs where p == dir select p == dir;
                            // Continues when no rename is in progress, or when the exact target
                            // path is not present exactly once.
                            if (!is_rename || re.Count(b => { return b == true; }) != 1)
                            {
                                if (RegexHelper.IsFolderName(NodeName))
                                {
                                    if (string.IsNullOrWhiteSpace(NodeName))
                                    {
                                        bo = false;
                                    }
                                    else
                                    {
                                        foreach (var str in dirs)
                                        {
                                            // Compares only the last path segment, ignoring case.
                                            // For example, a sibling C:\Img\Data gives Data, which
                                            // matches a typed name of data, so the name is
                                            // refused.
                                            if (str.Substring(str.LastIndexOf('\\') + 1).ToLower() == NodeName.ToLower())
                                            {
                                                bo = false;
                                                break;
                                            }
                                        }
                                    }

                                    if (bo)
                                    {
                                        // When validation fails, nothing happens and editing
                                        // continues, while the indexer shows the reason.
                                        this.IsEditing = false;

                                        // In rename mode, the old folder is moved to the new name.
                                        // Otherwise a new folder is created, so the same command
                                        // serves both creating and renaming.
                                        if (is_rename && !string.IsNullOrWhiteSpace(path_before))
                                        {
                                            is_rename = false;
                                            var d1 = new DirectoryInfo(path_before);
                                            d1.MoveTo(dir);
                                        }
                                        else
                                        {
                                            Directory.CreateDirectory(dir);
                                        }
                                        this.NodeTag = dir;

                                        messenger.Messenger.Default.Send(this, MessengerTokens.OnFolderRenamed);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The name is unchanged, so editing ends with no file-system or
                            // message activity.
                            this.IsEditing = false;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 用浏览器打开节点
        /// </summary>
        private RelayCommand browserNodeCmd;
        public RelayCommand BrowserNodeCmd
        {
            get
            {
                return browserNodeCmd ?? (browserNodeCmd = new RelayCommand(action =>
                {
                    // Opens Windows Explorer with the node's folder path as its argument.
                    System.Diagnostics.Process.Start("explorer.exe", new[] { NodeTag.ToString() });
                }));
            }
        }

        /// <summary>
        /// 刷新节点
        /// </summary>
        private RelayCommand refreshNodeCmd;
        public RelayCommand RefreshNodeCmd
        {
            get
            {
                return refreshNodeCmd ?? (refreshNodeCmd = new RelayCommand(action =>
                {
                    this.RefreshNode();
                }));
            }
        }

        /// <summary>
        /// 刷新节点数据
        /// </summary>
        public void RefreshNode()
        {
            if (Children != null)
            {
                // Clears the collection and sets it to null so AddFolderNode starts from an empty
                // state instead of appending to old entries.
                Children.Clear();
                Children = null;
            }
            this.AddFolderNode();
            // HasChildren is set from whether AddFolderNode left a collection, and this controls
            // whether GetChildrenCmd will load later.
            HasChildren = Children != null;
        }

        /// <summary>
        /// 用于检测文件夹名称是否包含非法字符
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// 用于检测文件夹名称是否包含非法字符
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                // Validation runs only for NodeName, only during editing, only under a node
                // parent, and only when the name differs from name_before. In every other case the
                // name is valid.
                if (IsEditing && columnName == "NodeName" && this.Parent != null && this.Parent is TreeNodeViewModel &&
                    NodeName != name_before)
                {
                    string path = (this.Parent as TreeNodeViewModel).NodeTag.ToString();
                    string dir = path + "\\" + this.NodeName;
                    string[] dirs = Directory.GetDirectories(path);

                    // In rename mode, an exact-path match is reported before the other checks.
                    if (is_rename)
                    {
                        var re = from p in dirs where p == dir select p == dir;
                        if (re.Count(b => { return b == true; }) == 1)
                        {
                            return "文件夹已存在~";
                        }
                    }

                    // Checks run in order: blank name, then characters refused by
                    // RegexHelper.IsFolderName, then a case-insensitive clash with a sibling. Only
                    // the first failure is returned.
                    if (string.IsNullOrWhiteSpace(NodeName))
                    {
                        return "文件夹名称不能为空";
                    }
                    else if (!RegexHelper.IsFolderName(NodeName))
                    {
                        return "文件夹名称错误\r\n" +
                            "不应该包含特殊字符：\\ / : * ? < > | \"";
                    }
                    foreach (var str in dirs)
                    {
                        if (str.Substring(str.LastIndexOf('\\') + 1).ToLower() == NodeName.ToLower())
                        {
                            return "文件夹已存在~";
                        }
                    }
                }
                return null;
            }
        }
    }
}
