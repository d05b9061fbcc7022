// Stand-in for the Windows Installer session API (Microsoft.Deployment.WindowsInstaller): the real
// assembly hands every call to msi.dll, the Windows Installer engine, which these machines lack.
// Only the members that the custom actions call are here.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure
    }

    /// <summary>
    /// Marks a public static method that the installer may call by its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    /// <summary>
    /// The install's properties and its log.
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// An unset property reads as null.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string value;
                return _properties.TryGetValue(property, out value) ? value : null;
            }
            set { _properties[property] = value; }
        }

        /// <summary>
        /// Writes the message as a line on standard output, where msiexec writes it to the install log.
        /// </summary>
        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
