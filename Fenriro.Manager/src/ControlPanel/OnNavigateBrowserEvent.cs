using Fenriro.Common;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Asks for the browser opened on a backed-up folder (SearchInclude of SearchModule), and on
    /// FilePath in it when that is not empty.
    /// </summary>
    public delegate void OnNavigateBrowserEvent(object sender, bool Navigate, XMLModule SearchModule, XMLInclude SearchInclude, bool ResetSnapshot, bool LoadActiveSnapshot, string FilePath);
}
