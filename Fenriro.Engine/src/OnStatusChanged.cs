namespace Fenriro.Engine
{
    /// <summary>
    /// Raised by a ModuleManager when its status or error changes; the engine logs it and, when
    /// DoWriteStatus is set, sends the status to the interface.
    /// </summary>
    public delegate void OnStatusChanged(object sender, OnStatusChangedEventArgs EventArgs);
}
