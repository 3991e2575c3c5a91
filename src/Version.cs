/*
 * Exposes the executing assembly's AssemblyTitle as serviceName, read once when the type is first
 * used.
 */
using System;
using System.Reflection;

namespace Elysium.TransServer.Service
{
    public class Version
    {
        static Assembly assembly = Assembly.GetExecutingAssembly();
        public static readonly String serviceName = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute))).Title;
    }
}
