// Stand-in for System.ServiceProcess.ServiceControllerStatus (System.ServiceProcess.dll), with
// the framework's values.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
    }
}
