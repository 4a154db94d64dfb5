// Stand-in for System.Management.ManagementBaseObject (WMI, System.Management.dll): one WMI
// object whose properties are read by name.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The property's value, null when this object has no value for it. A name the class does
        /// not have throws, as WMI does.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!Properties.TryGetValue(propertyName, out value))
                {
                    throw new ArgumentException("Not found: " + propertyName, "propertyName");
                }
                return value;
            }
        }
    }
}
