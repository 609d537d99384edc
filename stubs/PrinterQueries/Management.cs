// STAND-IN: not the real System.Management (WMI). It answers only the one query the kiosk makes,
// "SELECT * FROM Win32_Printer", with one object per CUPS queue (see CupsQueues.cs). Each object has
// "Name" (the queue name) and "WorkOffline" (true when CUPS has the queue stopped or rejecting jobs).
using System;
using System.Collections;
using System.Collections.Generic;
using PrinterQueries;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Runs the query against CUPS now. Only "SELECT * FROM Win32_Printer" is understood.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string[] words = (query ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 4
                || !words[0].Equals("SELECT", StringComparison.OrdinalIgnoreCase)
                || words[1] != "*"
                || !words[2].Equals("FROM", StringComparison.OrdinalIgnoreCase)
                || !words[3].Equals("Win32_Printer", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("This stand-in only answers SELECT * FROM Win32_Printer, not: " + query);
            }

            List<ManagementBaseObject> printers = new List<ManagementBaseObject>();
            foreach (CupsQueue queue in CupsQueues.List())
            {
                ManagementBaseObject printer = new ManagementBaseObject();
                printer.Set("Name", queue.Name);
                printer.Set("WorkOffline", !queue.Enabled || !queue.Accepting);
                printers.Add(printer);
            }
            return new ManagementObjectCollection(printers);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            this.items = items;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject()
        {
        }

        /// <summary>
        /// The property's value; property names ignore case. An unknown name throws.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    throw new ArgumentException("Not found: Win32_Printer has no property " + propertyName + " in this stand-in", "propertyName");
                }
                return value;
            }
        }

        internal void Set(string propertyName, object value)
        {
            properties[propertyName] = value;
        }
    }
}
