// Stand-in for System.Management.ManagementObjectCollection (WMI, System.Management.dll): the
// result of a query, read with foreach.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> Objects)
        {
            objects = Objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }
}
