/*
 * Tests drive MainViewModel and its TreeNodeViewModel nodes against real folders made under a
 * fresh temporary directory. XmlHelper's path-set store is pointed at a file in that directory, so
 * saved root folders never leave the test. The constructor sets the store before any view model is
 * built, and Dispose removes the directory and everything in it. The tests cover root folders that
 * outlive a restart and can be removed, expanding and refreshing nodes, and the search box hiding
 * and showing entries in the file list.
 */
using IrAnalysisTools.Helpers;
using IrAnalysisTools.Models;
using IrAnalysisTools.ViewModel;
using Xunit;

namespace IrAnalysisTools.Tests
{
    /// <summary>
    /// The browser window's jobs through MainViewModel and its tree nodes (XmlHelper store kept in a temporary file).
    /// </summary>
    public class BrowserTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the directory exists by the
        /// time the store path is built from it.
        /// </summary>
        private readonly string temp = Directory.CreateTempSubdirectory().FullName;
        private readonly string store;

        public BrowserTests()
        {
            store = Path.Combine(temp, "PathSet.xml");
            // PathSetFile is set through the type, so it is shared state; each test builds its
            // view models only after this line.
            XmlHelper.PathSetFile = store;
        }

        public void Dispose()
        {
            // Recursive delete also removes the store file and every folder made through Folder.
            Directory.Delete(temp, true);
        }

        private string Folder(params string[] parts)
        {
            // CreateDirectory makes any missing parents and returns an existing directory
            // unchanged, so a repeated call just yields the path. For example, ("site", "b", "c")
            // creates site, site/b and site/b/c.
            return Directory.CreateDirectory(Path.Combine(new[] { temp }.Concat(parts).ToArray())).FullName;
        }

        [Fact]
        public void RootFolderIsSavedListedByTheNextStartAndForgottenWhenRemoved()
        {
            string root = Folder("photos");
            var vm = new MainViewModel();
            vm.AddRootFolder(root);
            XmlHelper.AppConfig().SavePathSet(vm.Folders);   // as MainWindow_Closed

            XmlHelper.PathSetFile = store;                   // next start reads the file again
            var next = new MainViewModel();
            // Assert.Single checks that exactly one root was loaded from the store and returns it.
            TreeNodeViewModel node = Assert.Single(next.Folders);
            Assert.Equal(root, node.NodeTag);
            Assert.Equal(TreeNodeType.Root, node.NodeType);

            node.DeleteNodeCmd.Execute(null);
            Assert.Empty(next.Folders);
            // Removing the node must clear both the in-memory list and the stored path set.
            Assert.Empty(XmlHelper.AppConfig().SplitPath());
        }

        [Fact]
        public void ExpandingANodeListsItsSubfolders()
        {
            Folder("site", "a");
            Folder("site", "b", "c");
            var vm = new MainViewModel();
            vm.AddRootFolder(Folder("site"));
            TreeNodeViewModel root = vm.Folders[0];
            // The expander shows before expansion because site already has subfolders.
            Assert.True(root.HasChildren);

            root.GetChildrenCmd.Execute(null);

            // Only direct subfolders appear (c is not listed), and sorting makes the check
            // independent of listing order.
            Assert.Equal(new[] { Folder("site", "a"), Folder("site", "b") }, root.Children.Select(c => (string)c.NodeTag).OrderBy(p => p));
            // a is empty, while b holds c, so only b gets an expander.
            Assert.Equal(new[] { false, true }, root.Children.OrderBy(c => (string)c.NodeTag).Select(c => c.HasChildren));
        }

        [Fact]
        public void RefreshedNodeKeepsItsChildrenAndItsExpander()
        {
            Folder("site", "a");
            var vm = new MainViewModel();
            vm.AddRootFolder(Folder("site"));
            TreeNodeViewModel root = vm.Folders[0];
            root.GetChildrenCmd.Execute(null);
            // This folder is made after the first expansion, so only the refresh can list it.
            Folder("site", "new");

            root.RefreshNodeCmd.Execute(null);

            Assert.True(root.HasChildren);
            Assert.Equal(new[] { Folder("site", "a"), Folder("site", "new") }, root.Children.Select(c => (string)c.NodeTag).OrderBy(p => p));
        }

        [Fact]
        public void SearchHidesNamesThatDontMatchAndClearingShowsThemAgain()
        {
            // a folder that is not on disk: no file watcher starts; the items come as MainWindowTask hands them over
            string dir = Path.Combine(temp, "absent"), sub = Path.Combine(dir, "sub");
            var vm = new MainViewModel();
            vm.AddRootFolder(dir);
            // Passing the root node selects it as the folder whose items fill the list.
            vm.SelectFolderChangedCmd.Execute(vm.Folders[0]);
            var items = new[]
            {
                new ListItemViewModel { ItemType = ListItemType.Folder, ItemPath = dir, ItemName = dir },
                new ListItemViewModel { ItemType = ListItemType.File, ItemPath = Path.Combine(dir, "Pump_01.jpg"), ItemName = "Pump_01.jpg" },
                new ListItemViewModel { ItemType = ListItemType.File, ItemPath = Path.Combine(dir, "valve.jpg"), ItemName = "valve.jpg" },
                new ListItemViewModel { ItemType = ListItemType.Folder, ItemPath = sub, ItemName = sub },
                new ListItemViewModel { ItemType = ListItemType.File, ItemPath = Path.Combine(sub, "valve2.lrp"), ItemName = "valve2.lrp" },
            };
            foreach (var item in items)
            {
                vm.AddFolderListFiles(item);
            }
            // Items stay in the order they were added.
            Assert.Equal(items, vm.FolderListFiles);

            bool[] shown() => vm.FolderListFiles.Select(i => i.IsVisible).ToArray();
            vm.SearchSelectFolder(null, "pump");
            // Filtering may finish later, so the check polls for up to 5 s and reports the actual
            // flags on failure. "pump" matches "Pump_01.jpg" regardless of case, the dir entry
            // stays, and valve and the sub entries are hidden.
            Assert.True(SpinWait.SpinUntil(() => shown().SequenceEqual(new[] { true, true, false, false, false }), 5000), string.Join(",", shown()));

            vm.RefreshSelectFolder(null);                // F5 with "pump" still in the box: the list loads again
            foreach (var item in items.Take(3))
            {
                vm.AddFolderListFiles(item);
            }
            // Checked at once, with no waiting: the re-added items show the search that is still
            // set.
            Assert.True(vm.FolderListFiles[1].IsVisible);
            Assert.False(vm.FolderListFiles[2].IsVisible);

            vm.SearchSelectFolder(null, string.Empty);   // as cancelSearch_Click
            // Empty search text must make every entry visible again.
            Assert.True(SpinWait.SpinUntil(() => shown().All(v => v), 5000), string.Join(",", shown()));
        }
    }
}
