/*
 * Drives the folder browser and the exclusion review window on their own, without the rest of the
 * control panel. The browser test builds a temporary folder with one subfolder and seeds the
 * include list. It then checks how ticking nodes moves paths between the include and exclude
 * lists, and which events fire. The default-excludes test saves, reloads and saves again to show
 * the file round-trips unchanged. The review test removes an existing exclusion, then adds a new
 * one and withdraws it. Both classes share the "Master path" collection, so no other test that
 * touches that path runs alongside them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Common.Controls;
using Fenriro.Manager.ControlPanel;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// The folder tree and the exclusion review of the control panel's add / remove folders page.
    /// </summary>
    [Collection("Master path")]
    public class ControlPanelPartsTests : IDisposable
    {
        /// <summary>
        /// A folder unique to each test instance, so repeated or parallel runs never share files;
        /// Dispose deletes it with everything under it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenriro-browser-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// Searches the whole control tree by name and casts the first match; with no match the
        /// indexing throws, which fails the test at once.
        /// </summary>
        private static T Find<T>(Control Parent, string Name) where T : Control
        {
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        [Fact]
        public void TickingAndUntickingFoldersMakesTheIncludeAndExcludeLists()
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            Directory.CreateDirectory(Path.Combine(dir, "Docs"));
            using (Form form = new Form())
            {
                FileSystemBrowser browser = new FileSystemBrowser();
                form.Controls.Add(browser);
                form.Show();
                List<bool> changes = new List<bool>();
                // Records the flag of every NewIncludeExcludePath event; the final assertion
                // expects four events: true from LoadNodes, then false from each of the three
                // ticks.
                browser.NewIncludeExcludePath += delegate(object sender, bool TriggeredByRefresh) { changes.Add(TriggeredByRefresh); };

                // As the setup wizard saves it, with a backslash at the end.
                browser.IncludeList.Add(dir + "\\");
                browser.LoadNodes();
                // The backslash-ended entry comes back ending in the platform separator, so
                // LoadNodes rewrites the entry it was given.
                Assert.Equal(new string[] { dir + sep }, browser.IncludeList);

                // ExpandPath opens the tree down to Docs and selects it; Docs shows ticked because
                // its parent is included.
                browser.ExpandPath(Path.Combine(dir, "Docs"));
                TreeNode docs = Find<TreeView>(browser, "tvFolders").SelectedNode;
                Assert.Equal("Docs", docs.Text);
                Assert.True(docs.Checked);

                docs.Checked = false;
                // Unticking a child of an included folder adds the child, with a trailing
                // separator, to the exclude list and leaves the include list alone; ticking it
                // again withdraws the exclusion.
                Assert.Equal(new string[] { dir + sep + "Docs" + sep }, browser.ExcludeList);
                docs.Checked = true;
                Assert.Empty(browser.ExcludeList);

                // Unticking the parent removes its include entry and unticks the child with it.
                docs.Parent.Checked = false;
                Assert.Empty(browser.IncludeList);
                Assert.False(docs.Checked);
                Assert.Equal(new bool[] { true, false, false, false }, changes);
            }
        }

        [Fact]
        public void DefaultExcludesOfANewPlanAreSavedAndReadBackUnchanged()
        {
            // Both reads below use this same path, so the comparison depends only on the two saves
            // writing identical text.
            string file = XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt";
            FileSystemBrowser browser = new FileSystemBrowser();
            browser.RegisterDefaultExcludes();
            browser.ParsePathList(true);
            // After ParsePathList(true), the master folder itself must be among the excludes, as a
            // full path with a trailing separator.
            Assert.Contains(new DirectoryInfo(XMLMasterFile.GetMasterPath()).FullName + Path.DirectorySeparatorChar, browser.ExcludeList);

            browser.SerializeDefaultExcludes();
            string saved = File.ReadAllText(file);
            // Save, reload, save: a difference between the two saves would mean the reload lost or
            // altered an entry.
            browser.ReloadDefaultExcludes();
            browser.SerializeDefaultExcludes();
            Assert.Equal(saved, File.ReadAllText(file));
        }

        [Fact]
        public void ExclusionReviewReturnsTheRemovedAndTheAddedExclusions()
        {
            // One exclusion by folder with an empty filter and one by filter with an empty path,
            // the two shapes the review lists.
            XMLExclude folder = new XMLExclude();
            folder.Path = "/data/cache/";
            folder.FileFilter = "";
            XMLExclude files = new XMLExclude();
            files.Path = "";
            files.FileFilter = "*.bak";
            using (frmExclusionReview review = new frmExclusionReview(new List<XMLExclude> { folder, files }))
            {
                review.Show();
                ListView list = Find<ListView>(review, "lstExclusions");
                // Removing the first row, which existed before the window opened, records it in
                // ExclusionsToRemove.
                list.Items[0].Selected = true;
                Find<Button>(review, "btnRemove").PerformClick();
                // A filter typed with no path becomes a new entry whose path is empty.
                Find<TextBox>(review, "txtFileFilter").Text = "*.tmp";
                Find<Button>(review, "btnAdd").PerformClick();
                Assert.Equal("*.tmp", review.ExclusionsToAdd[0].FileFilter);
                Assert.Equal("", review.ExclusionsToAdd[0].Path);

                // One added here and removed again is only taken back.
                list.Items[1].Selected = true;
                Find<Button>(review, "btnRemove").PerformClick();
                Assert.Empty(review.ExclusionsToAdd);
                Assert.Equal(new XMLExclude[] { folder }, review.ExclusionsToRemove);
                // Only the *.bak row is left.
                Assert.Single(list.Items);
            }
        }
    }
}
