// Stand-in for System.Management.ManagementClass (WMI, System.Management.dll).
namespace System.Management
{
    public class ManagementClass : ManagementObject
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            // Serves only classes the searcher stub serves; others throw, unlike WMI.
            return new ManagementObjectSearcher("SELECT * FROM " + className).Get();
        }
    }
}
