// Stand-in for Fenriro.CommArch.LannotoService.ErrorObject, an error report of the online error
// report service.
using System;

namespace Fenriro.CommArch.LannotoService
{
    public class ErrorObject
    {
        public int VersionType;
        public int DotNetErrorCode;
        public string DotNetErrorMessage = "";
        public string DotNetStackTrace = "";
        public int ErrorCode;
        public bool HasModuleErrors;
        public string IpAddress = "";
        public string LicenseKey = "";
        public DateTime TimeStamp;
        public string UniqueID = "";
        public string VersionOfInstall = "";
        public ErrorObjectModule[] ModuleErrors = new ErrorObjectModule[0];
    }
}
