/*
 * Declares the handler signatures for the controller's events: module handlers get a bare
 * module-name string, and the others get an EventArgs subclass or plain System.EventArgs.
 */
namespace Fenriro.SystemController
{
    public delegate void ModuleEventHandler(object sender, string ModuleName);

    public delegate void DriveEventHandler(object sender, DriveEventArgs e);

    public delegate void MessageEventHandler(object sender, MessageEventArgs e);

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    public delegate void NewTimeEventHandler(object sender, NewTimeEventArgs e);

    public delegate void ModuleModifyListEventHandler(object sender, System.EventArgs e);

    public delegate void ModuleListModifiedEventHandler(object sender, System.EventArgs e);
}
