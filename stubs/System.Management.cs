// Stand-in for System.Management (WMI), whose searcher Mono leaves unimplemented. Built as
// System.Management 4.0.0.0 beside the exe, where Mono loads it instead of its own. It holds only
// what the exe calls and answers "SELECT * FROM Win32_Process WHERE ProcessId = N" from /proc.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementQuery
    {
        public String QueryString { get; set; }
    }

    public class ObjectQuery : ManagementQuery
    {
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<String, Object> properties = new Dictionary<String, Object>();

        public Object this[String propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly ObjectQuery query = new ObjectQuery();

        public ObjectQuery Query
        {
            get { return query; }
        }

        /// <summary>The process with the queried id, with its CommandLine; none once it is gone.</summary>
        public ManagementObjectCollection Get()
        {
            // Unlike the real searcher, which runs any WQL query, this stub accepts only a
            // Win32_Process lookup by ProcessId and throws NotSupportedException for anything
            // else.
            Match match = Regex.Match(query.QueryString ?? "", @"^SELECT \* FROM Win32_Process WHERE ProcessId = (\d+)$", RegexOptions.IgnoreCase);
            if (!match.Success) { throw new NotSupportedException("only Win32_Process by ProcessId: " + query.QueryString); }
            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            try
            {
                ManagementObject process = new ManagementObject();
                // Only CommandLine is filled, so asking the indexer for any other property throws
                // KeyNotFoundException here, where the real object has every Win32_Process
                // property.
                process.properties["CommandLine"] = File.ReadAllText("/proc/" + match.Groups[1].Value + "/cmdline").TrimEnd('\0').Replace('\0', ' ');
                found.Add(process);
            }
            catch (IOException) { }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            List<ManagementBaseObject>.Enumerator objects;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects.Current; }
            }

            Object IEnumerator.Current
            {
                get { return Current; }
            }

            public Boolean MoveNext()
            {
                return objects.MoveNext();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
            }
        }
    }
}
