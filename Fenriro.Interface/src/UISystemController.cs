/*
 * Holds the interface's shared state as static properties. This covers the main form and its
 * helper controls, the active mode, module, include, snapshot and source paths, display options,
 * and the paths chosen for restore. Any code can read or replace these values, so together they
 * form one global context for the current view. The slider control is created on first read and
 * tied to whatever MainForm is set at that moment. Dispose resets most values to their start-up
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Fenriro.Common;

namespace Fenriro.Interface
{
    public static class UISystemController
    {

        //Heat maps
        static Panel heatMapsPanel = null;
        static public Panel HeatMapsPanel { get => heatMapsPanel; set => heatMapsPanel = value; }

        static bool showHeatMaps = false;
        static public bool ShowHeatMaps { get => showHeatMaps; set => showHeatMaps = value; }


        static Control mainForm = null;
        static ToolTip mainToolTip = null;
        static ContextMenuStrip sliderItemContextMenu = null;
        static FolderBrowserControl folderBrowserControl = null;
        static public Control MainForm { get => mainForm; set => mainForm = value; }
        static public ToolTip MainToolTip { get => mainToolTip; set => mainToolTip = value; }
        static public ContextMenuStrip SliderItemContextMenu { get => sliderItemContextMenu; set => sliderItemContextMenu = value; }
        static public FolderBrowserControl FolderBrowserControl { get => folderBrowserControl; set => folderBrowserControl = value; }

        static bool filePreviewMode = false;
        static bool disableThumbnails = false;
        static string startupPath = "";
        static long thumbnailMemorySize = 0;
        /// <summary>
        /// Starts as Current, and Dispose sets it back to Current.
        /// </summary>
        static ActiveModeType activeMode = ActiveModeType.Current;
        static public bool FilePreviewMode { get => filePreviewMode; set => filePreviewMode = value; }
        static public bool DisableThumbnails { get => disableThumbnails; set => disableThumbnails = value; }
        static public string StartupPath { get => startupPath; set => startupPath = value; }
        static public long ThumbnailMemorySize { get => thumbnailMemorySize; set => thumbnailMemorySize = value; }
        static public ActiveModeType ActiveMode { get => activeMode; set => activeMode = value; }

        static Mode activeUIMode = Mode.None;
        static public Mode ActiveUIMode { get => activeUIMode; set => activeUIMode = value; }

        static SliderControl sliderControl = null;
        /// <summary>
        /// Set MainForm before the first read, because the control is built with the form current
        /// then and is kept until it is replaced or reset by Dispose.
        /// </summary>
        static public SliderControl SliderControl { get {
                if (sliderControl == null)
                {
                    sliderControl = new SliderControl(MainForm);
                }
                return sliderControl;
            } set => sliderControl = value; }

        static FolderBrowser folderBrowser = null;
        static public FolderBrowser FolderBrowser { get => folderBrowser; set => folderBrowser = value; }


        static XMLModule activeModule = null;
        static public XMLModule ActiveModule { get => activeModule; set => activeModule = value; }

        static XMLResults activeSnapshot = null;
        static public XMLResults ActiveSnapshot { get => activeSnapshot; set => activeSnapshot = value; }

        static XMLInclude activeModuleInclude = null;
        static public XMLInclude ActiveModuleInclude { get => activeModuleInclude; set => activeModuleInclude = value; }

        static string activeSourcePath = "";
        /// <summary>
        /// The value passes through AddFinalSlashToCopyOfPath on the way in, so the value read back
        /// may differ from the one assigned.
        /// </summary>
        static public string ActiveSourcePath { get => activeSourcePath; set => activeSourcePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(value); }

        static string activeSourceFilePath = "";
        static public string ActiveSourceFilePath { get => activeSourceFilePath; set => activeSourceFilePath = value; }


        static Dictionary<string, List<string>> changesCache
            = new Dictionary<string, List<string>>();

        static public void ClearChangesCache()
        {
            changesCache.Clear();
        }


        static XMLResults startupSnapshot = null;
        static public XMLResults StartupSnapshot { get => startupSnapshot; set => startupSnapshot = value; }



        /// <summary>
        /// Resets the shared context but leaves ActiveUIMode at ModuleMenu rather than the initial
        /// None. The panels, menus, browsers, include, task box, display flags and restore list
        /// keep their values. Clearing SliderControl means the next read builds a new control, so
        /// MainForm must be set again before that.
        /// </summary>
        static public void Dispose()
        {
            ActiveMode = ActiveModeType.Current;
            ActiveModule = null;
            ActiveSnapshot = null;
            ActiveSourcePath = "";
            ActiveSourceFilePath = "";
            ActiveUIMode = Mode.ModuleMenu;
            MainForm = null;
            MainToolTip = null;
            SliderControl = null;
            StartupPath = "";
            StartupSnapshot = null;
        }

        /// <summary>
        /// The list instance is shared, so adding to it changes what every other reader sees until
        /// a new list is assigned.
        /// </summary>
        static List<String> selectedPathsForRestore = new List<string>();
        static public List<string> SelectedPathsForRestore { get => selectedPathsForRestore; set => selectedPathsForRestore = value; }


        static TaskBox mainTaskBox = null;
        static public TaskBox MainTaskBox { get => mainTaskBox; set => mainTaskBox = value; }
    }
}
