namespace Fenriro.Interface
{
    public enum ActiveModeType
    {
        /// <summary>
        /// The numbers must follow the order of the toggle button labels in the main form, since
        /// the two are matched by position.
        /// </summary>
        Current=0,//corresponds to the order in the whToggleButtonLabel widget in the main form
        Latest=1,
        History=2,
        /// <summary>
        /// The mode of another version's SliderItem (user snapshots); no item of this version
        /// takes it, so SliderItem's Snapshots branches never run.
        /// </summary>
        Snapshots=3
    }

    public enum Mode
    {
        None,
        ModuleMenu,
        FolderBrowser,
        FilePreview
    }
}
