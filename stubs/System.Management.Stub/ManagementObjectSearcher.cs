// Stand-in for System.Management.ManagementObjectSearcher (WMI, System.Management.dll). It reads
// the WQL "SELECT * FROM <class> [WHERE <property> = <value> [AND|OR ...]]" and answers the class
// Win32_LogicalDisk from this machine's mounts (see LogicalDisks); other classes are not served.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Condition = new Regex(@"\G\s*(\w+)\s*=\s*(?:""((?:\\.|[^""\\])*)""|'((?:\\.|[^'\\])*)'|([^\s""']+))\s*(AND\b|OR\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match select = Select.Match(queryString);
            if (!select.Success)
            {
                throw new ArgumentException("Invalid query: " + queryString);
            }
            if (!select.Groups[1].Value.Equals("Win32_LogicalDisk", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The WMI stand-in answers Win32_LogicalDisk only, not " + select.Groups[1].Value + ".");
            }
            // Only "=" tests joined by AND and OR are read, with AND binding tighter. WMI also
            // accepts other operators, NOT, parentheses and property lists, which this stub
            // rejects.
            List<List<KeyValuePair<string, string>>> anyOf = Where(select.Groups[2].Value);
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (ManagementObject disk in LogicalDisks.Read())
            {
                // Values are compared as invariant-culture text, ignoring case, rather than by the
                // property's own type as WMI does.
                if (anyOf.Count == 0 || anyOf.Exists(allOf => allOf.TrueForAll(test => String.Equals(Convert.ToString(disk[test.Key], CultureInfo.InvariantCulture), test.Value, StringComparison.OrdinalIgnoreCase))))
                {
                    found.Add(disk);
                }
            }
            return new ManagementObjectCollection(found);
        }

        /// <summary>
        /// The WHERE clause as OR-ed groups of AND-ed "property = value" tests; none for no clause.
        /// </summary>
        private List<List<KeyValuePair<string, string>>> Where(string clause)
        {
            List<List<KeyValuePair<string, string>>> anyOf = new List<List<KeyValuePair<string, string>>>();
            List<KeyValuePair<string, string>> allOf = new List<KeyValuePair<string, string>>();
            int position = 0;
            while (position < clause.Length)
            {
                Match test = Condition.Match(clause, position);
                if (!test.Success || test.Length == 0)
                {
                    throw new ArgumentException("Invalid query: " + queryString);
                }
                string value = test.Groups[2].Success ? test.Groups[2].Value : test.Groups[3].Success ? test.Groups[3].Value : test.Groups[4].Value;
                allOf.Add(new KeyValuePair<string, string>(test.Groups[1].Value, Regex.Replace(value, @"\\(.)", "$1")));
                if (!test.Groups[5].Value.Equals("AND", StringComparison.OrdinalIgnoreCase))
                {
                    anyOf.Add(allOf);
                    allOf = new List<KeyValuePair<string, string>>();
                }
                position = test.Index + test.Length;
            }
            if (allOf.Count > 0)
            {
                throw new ArgumentException("Invalid query: " + queryString);
            }
            return anyOf;
        }
    }
}
