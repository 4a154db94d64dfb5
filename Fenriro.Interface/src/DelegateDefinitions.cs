using System;
using System.Collections.Generic;
using Fenriro.Interface;
using System.Windows.Forms;
using Fenriro.Common;

namespace Fenriro.Interface
{
    /// <summary>
    /// Called when the snapshot download finishes; the two lists are expected to be the same
    /// length, one change percentage for each snapshot time.
    /// </summary>
    public delegate void OnActiveSnapshotsDownloadManagerFinished(List<DateTime> ActiveSnapshots, List<int> ChangePercentages);

    /// <summary>
    /// handles the event when a new top-level folder or file device
    /// is chosen (eg. moving around on the root-level where we can
    /// change-folders between &quot;My Documents, My Pictures, My Videos, etc
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event arg</param>
    public delegate void TopLevelFolderSelectedEventHandler(object sender, TopLevelFolderSelectedEventArgs e);

    /// <summary>
    /// when the user chooses to open a file (a plain understated folder or file image) in the file
    /// explorer window
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event arguments</param>
    public delegate void FileSelectedEventHandler(object sender, FileSelectedEventArgs e);

    /// <summary>
    /// handles the event when a user has chosen a point in time (snapshot) when they
    /// want to 'pin' their browsing to one point in time
    /// </summary>
    /// <param name="sender">sender </param>
    /// <param name="e">event arguments</param>
    public delegate void SnapshotSelectedEventHandler(object sender, SnapshotSelectedEventArgs e);

    /// <summary>
    /// Passes the list view item itself rather than event arguments.
    /// </summary>
    public delegate void ListViewEventHandler(Object Sender, ListViewItem Item);
}
