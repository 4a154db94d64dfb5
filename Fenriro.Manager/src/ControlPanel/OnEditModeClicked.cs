namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Path is the folder to open in the add / remove panel, or "" for none in particular.
    /// </summary>
    public delegate void OnEditModeClicked(object sender, string path);
}
