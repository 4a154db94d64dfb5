// Stand-in for System.Management.ManagementObject (WMI, System.Management.dll).
namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>
        /// Objects related through an association (ASSOCIATORS OF). This stand-in holds only
        /// Win32_LogicalDisk objects, which the program never follows to other classes.
        /// </summary>
        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            throw new NotSupportedException("The WMI stand-in has no associations to " + relatedClass + ".");
        }
    }
}
