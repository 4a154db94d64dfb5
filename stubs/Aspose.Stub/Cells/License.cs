// Stand-in for Aspose.Cells.License, the renderer's own licence call. There is no renderer to
// unlock here, so the call is taken as it is and no licence file is looked for.
namespace Aspose.Cells
{
    public class License
    {
        public void SetLicense(string LicenseName)
        {
        }
    }
}
