using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.Manager.SetupWizard;
using Fenriro.UICommon;

namespace Fenriro.Manager.Common.Controls
{
	/// <summary>
	/// TriggeredByRefresh is true when the lists were only reloaded, false when the user changed
	/// them.
	/// </summary>
	public delegate void OnNewIncludeExcludeEvent(object sender, bool TriggeredByRefresh);

	/// <summary>
	/// The folders of this machine as a tree with check boxes. IncludeList and ExcludeList hold the
	/// plan and the tree shows it: a folder is ticked when the nearest of its own path and its
	/// parents' paths found in the two lists is an include. Folders are read when first expanded.
	/// </summary>
	public partial class FileSystemBrowser : UserControl
	{
		public event OnNewIncludeExcludeEvent NewIncludeExcludePath;

		public FileSystemBrowser()
		{
			this.InitializeComponent();
		}

		public List<string> IncludeList
		{
			get
			{
				return this.includeList;
			}
		}

		public List<string> ExcludeList
		{
			get
			{
				return this.excludeList;
			}
		}

		/// <summary>
		/// Excludes with a file filter. Shown files are unticked when one names them in their
		/// folder.
		/// </summary>
		public List<XMLExclude> ExcludedFilesList
		{
			get
			{
				return this.excludedFilesList;
			}
		}

		/// <summary>
		/// Prepared modules for special folders, by module name. The owner reads them when it saves.
		/// </summary>
		public Dictionary<string, XMLModule> SpecialFolders
		{
			get
			{
				return this.specialFolders;
			}
			set
			{
				this.specialFolders = value;
			}
		}

		/// <summary>
		/// The path of each special folder module, by module name.
		/// </summary>
		public Dictionary<string, string> SpecialFolderList
		{
			get
			{
				return this.specialFolderList;
			}
			set
			{
				this.specialFolderList = value;
			}
		}

		/// <summary>
		/// Read when a folder is expanded, so set it before LoadNodes.
		/// </summary>
		public bool ShowFiles
		{
			get
			{
				return this.showFiles;
			}
			set
			{
				this.showFiles = value;
			}
		}

		/// <summary>
		/// The folder the backups are written to; its node is greyed.
		/// </summary>
		public string BackupLocation
		{
			get
			{
				return this.backupLocation;
			}
			set
			{
				this.backupLocation = value;
			}
		}

		/// <summary>
		/// Rebuilds the tree from its roots, all collapsed: the file system roots ("/" here, the
		/// drives on Windows) and the user's home folder. The lists are then prepared and the owner
		/// is told, as a refresh.
		/// </summary>
		public void LoadNodes()
		{
			List<string> roots = new List<string>();
			if (Path.DirectorySeparatorChar == '\\')
			{
				roots.AddRange(Environment.GetLogicalDrives());
			}
			else
			{
				roots.Add("/");
			}

			string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			if (home != "" && !roots.Contains(FolderPath(home)))
			{
				roots.Add(home);
			}

			this.tvFolders.BeginUpdate();
			this.tvFolders.Nodes.Clear();
			foreach (string root in roots)
			{
				this.tvFolders.Nodes.Add(this.CreateNode(FolderPath(root), root));
			}
			this.tvFolders.EndUpdate();

			this.ParsePathList(true);
			this.RedrawTreeView();
		}

		/// <summary>
		/// Opens the tree down to Path and selects the deepest folder of it found.
		/// </summary>
		public void ExpandPath(string Path)
		{
			string path = FolderPath(Path);
			TreeNodeCollection nodes = this.tvFolders.Nodes;
			TreeNode found = null;

			while (true)
			{
				// Among the roots the longest match wins, so a path in the home folder opens there.
				TreeNode next = null;
				foreach (TreeNode node in nodes)
				{
					if (node.Tag != null && path.StartsWith((string)node.Tag) && (next == null || ((string)node.Tag).Length > ((string)next.Tag).Length))
					{
						next = node;
					}
				}

				if (next == null)
				{
					break;
				}

				found = next;
				this.LoadChildren(found);
				if ((string)found.Tag == path)
				{
					break;
				}
				found.Expand();
				nodes = found.Nodes;
			}

			if (found != null)
			{
				this.tvFolders.SelectedNode = found;
				found.EnsureVisible();
			}
		}

		/// <summary>
		/// Puts the default excludes of a new plan in the lists, from the setup wizard's rules, and
		/// keeps them for SerializeDefaultExcludes.
		/// </summary>
		public void RegisterDefaultExcludes()
		{
			XMLModule defaults = new XMLModule();
			// An empty include path takes every default exclude, wherever it lies.
			SetupWizardBackupSource.RegisterDefaultExcludes(defaults, "");

			foreach (XMLExclude exclude in defaults.ExcludeList)
			{
				if (String.IsNullOrEmpty(exclude.FileFilter))
				{
					this.excludeList.Add(exclude.Path);
				}
				else
				{
					this.excludedFilesList.Add(exclude);
				}
			}
		}

		/// <summary>
		/// A saved plan already holds its default excludes; only the saved default list is read
		/// back, so that SerializeDefaultExcludes writes it unchanged.
		/// </summary>
		public void ReloadDefaultExcludes()
		{
			SetupWizardBackupSource.ReloadDefaultExcludes();
		}

		public void SerializeDefaultExcludes()
		{
			SetupWizardBackupSource.SerializeDefaultExcludes();
		}

		/// <summary>
		/// Brings the special folder paths to the form of the lists, so they can be compared.
		/// </summary>
		public void PrepareSpecialFolderPaths()
		{
			foreach (string name in new List<string>(this.specialFolderList.Keys))
			{
				this.specialFolderList[name] = FolderPath(this.specialFolderList[name]);
			}
		}

		/// <summary>
		/// Brings every path of the include and exclude lists to the form the tree uses, drops
		/// repeats, and tells the owner that the lists have changed.
		/// </summary>
		public void ParsePathList(bool TriggeredByRefresh)
		{
			PreparePathList(this.includeList);
			PreparePathList(this.excludeList);

			if (this.NewIncludeExcludePath != null)
			{
				this.NewIncludeExcludePath(this, TriggeredByRefresh);
			}
		}

		/// <summary>
		/// Sets every loaded node's tick from the lists. A folder with a choice of its own further
		/// down is shown in blue, so it can be found while collapsed.
		/// </summary>
		public void RedrawTreeView()
		{
			this.redrawing = true;
			this.tvFolders.BeginUpdate();
			foreach (TreeNode node in this.tvFolders.Nodes)
			{
				this.RedrawNode(node);
			}
			this.tvFolders.EndUpdate();
			this.redrawing = false;
		}

		private void RedrawNode(TreeNode Node)
		{
			// Skips the placeholder of a folder not read yet.
			if (Node.Tag == null)
			{
				return;
			}

			string path = (string)Node.Tag;
			if (IsFolder(path))
			{
				Node.Checked = this.IsIncluded(path);
				Node.ForeColor = this.HasEntriesBelow(path) ? Color.SteelBlue : this.tvFolders.ForeColor;
				if (this.backupLocation != "" && path == FolderPath(this.backupLocation))
				{
					Node.ForeColor = Color.Gray;
				}
			}
			else
			{
				Node.Checked = this.IsIncluded((string)Node.Parent.Tag) && this.FindFileExclude(path) == null;
			}

			foreach (TreeNode child in Node.Nodes)
			{
				this.RedrawNode(child);
			}
		}

		/// <summary>
		/// A folder path as the lists keep it: with the separators of this system and one at the
		/// end, so a folder is a prefix only of the paths inside it ("/home/ann/" of
		/// "/home/ann/Documents/"). Under Mono with MONO_IOMAP the backslash is the other
		/// separator, so a saved "/home/ann\" comes out the same.
		/// </summary>
		private static string FolderPath(string Path)
		{
			string path = WhCopyUtilities.RemoveFinalSlashFromPath(Path.Trim().Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar));
			return path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? path : path + System.IO.Path.DirectorySeparatorChar;
		}

		private static bool IsFolder(string Path)
		{
			return Path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString());
		}

		private static void PreparePathList(List<string> Paths)
		{
			List<string> prepared = new List<string>();
			foreach (string path in Paths)
			{
				string folder = FolderPath(path);
				if (!prepared.Contains(folder))
				{
					prepared.Add(folder);
				}
			}
			Paths.Clear();
			Paths.AddRange(prepared);
		}

		/// <summary>
		/// True when the nearest entry at or above Path is an include. An include and an exclude of
		/// the same path count as the include, as when the plan is saved.
		/// </summary>
		private bool IsIncluded(string Path)
		{
			string nearest = null;
			bool included = false;

			foreach (string include in this.includeList)
			{
				if (Path.StartsWith(include) && (nearest == null || include.Length > nearest.Length))
				{
					nearest = include;
					included = true;
				}
			}

			foreach (string exclude in this.excludeList)
			{
				if (Path.StartsWith(exclude) && (nearest == null || exclude.Length > nearest.Length))
				{
					nearest = exclude;
					included = false;
				}
			}

			return included;
		}

		/// <summary>
		/// True when a folder below Path is chosen otherwise than Path itself.
		/// </summary>
		private bool HasEntriesBelow(string Path)
		{
			foreach (string entry in this.IsIncluded(Path) ? this.excludeList : this.includeList)
			{
				if (entry != Path && entry.StartsWith(Path))
				{
					return true;
				}
			}

			return false;
		}

		private XMLExclude FindFileExclude(string FilePath)
		{
			string folder = FolderPath(System.IO.Path.GetDirectoryName(FilePath));
			string name = System.IO.Path.GetFileName(FilePath);

			foreach (XMLExclude exclude in this.excludedFilesList)
			{
				if (exclude.FileFilter == name && exclude.Path != null && FolderPath(exclude.Path) == folder)
				{
					return exclude;
				}
			}

			return null;
		}

		private TreeNode CreateNode(string Path, string Text)
		{
			TreeNode node = new TreeNode(Text);
			node.Tag = Path;

			// A folder gets a placeholder child, replaced by its contents when first expanded.
			if (IsFolder(Path))
			{
				node.Nodes.Add(new TreeNode());
			}

			return node;
		}

		/// <summary>
		/// Reads a folder's subfolders (and files when ShowFiles), once. A folder that cannot be
		/// read is left empty.
		/// </summary>
		private void LoadChildren(TreeNode Node)
		{
			if (Node.Nodes.Count != 1 || Node.Nodes[0].Tag != null)
			{
				return;
			}

			Node.Nodes.Clear();
			try
			{
				DirectoryInfo folder = new DirectoryInfo((string)Node.Tag);

				DirectoryInfo[] folders = folder.GetDirectories();
				Array.Sort(folders, delegate(DirectoryInfo a, DirectoryInfo b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
				foreach (DirectoryInfo child in folders)
				{
					Node.Nodes.Add(this.CreateNode(FolderPath(child.FullName), child.Name));
				}

				if (this.showFiles)
				{
					FileInfo[] files = folder.GetFiles();
					Array.Sort(files, delegate(FileInfo a, FileInfo b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
					foreach (FileInfo file in files)
					{
						Node.Nodes.Add(this.CreateNode(file.FullName, file.Name));
					}
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("FileSystemBrowser - LoadChildren - " + Node.Tag + ": " + ex.Message);
			}

			this.redrawing = true;
			foreach (TreeNode child in Node.Nodes)
			{
				this.RedrawNode(child);
			}
			this.redrawing = false;
		}

		private void tvFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			this.LoadChildren(e.Node);
		}

		/// <summary>
		/// Ticking a folder takes back its own exclude and includes it unless a parent already does;
		/// its excludes further down stay. Unticking drops the includes at and below it and
		/// excludes it when a parent is included. A file is unticked by a file exclude of its
		/// folder; a file of a folder not in the plan cannot be ticked.
		/// </summary>
		private void tvFolders_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (this.redrawing)
			{
				return;
			}

			string path = (string)e.Node.Tag;
			if (!IsFolder(path))
			{
				XMLExclude fileExclude = this.FindFileExclude(path);
				if (!e.Node.Checked && fileExclude == null)
				{
					fileExclude = new XMLExclude();
					fileExclude.Path = FolderPath(System.IO.Path.GetDirectoryName(path));
					fileExclude.FileFilter = System.IO.Path.GetFileName(path);
					fileExclude.Recursive = false;
					this.excludedFilesList.Add(fileExclude);
				}
				else if (e.Node.Checked && fileExclude != null)
				{
					this.excludedFilesList.Remove(fileExclude);
				}
			}
			else if (e.Node.Checked)
			{
				this.excludeList.Remove(path);
				if (!this.IsIncluded(path))
				{
					this.includeList.Add(path);
				}
			}
			else
			{
				this.includeList.RemoveAll(delegate(string include) { return include.StartsWith(path); });
				if (this.IsIncluded(path))
				{
					this.excludeList.Add(path);
				}
			}

			this.ParsePathList(false);
			this.RedrawTreeView();
		}

		private List<string> includeList = new List<string>();

		private List<string> excludeList = new List<string>();

		private List<XMLExclude> excludedFilesList = new List<XMLExclude>();

		private Dictionary<string, XMLModule> specialFolders;

		private Dictionary<string, string> specialFolderList;

		private bool showFiles = true;

		private string backupLocation = "";

		/// <summary>
		/// Set while the ticks are set from the lists, so those changes are not taken as the user's.
		/// </summary>
		private bool redrawing;
	}
}
