namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// What the control panel shows: its menu of pages, or the snapshot browser.
    /// </summary>
    public enum Mode
    {
        Manager,
        Browser
    }
}
