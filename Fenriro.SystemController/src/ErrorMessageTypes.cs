namespace Fenriro.SystemController
{
    /// <summary>
    /// Message numbers (MessageEventArgs.ErrorNumber) of the engine errors the status handler
    /// passes on; the engine's own error number travels in ModuleErrors. They are the 9200 to
    /// 9202 titles that StatusMessages and the manager's balloon handle.
    /// </summary>
    public enum ErrorMessageTypes
    {
        ReportGlobalError = 9200,
        ModuleError = 9201,
        ModuleErrorNoMessage = 9202,
    }
}
