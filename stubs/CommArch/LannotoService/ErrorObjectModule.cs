// Stand-in for Fenriro.CommArch.LannotoService.ErrorObjectModule, one module error of an error
// report.
namespace Fenriro.CommArch.LannotoService
{
    public class ErrorObjectModule
    {
        public int ErrorCode;
    }
}
