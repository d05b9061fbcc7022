// Stand-in for msiexec, the Windows Installer host: it loads a custom-action library, calls the
// public static [CustomAction] method named by the entry point with a session holding the given
// properties, prints the result and exits 0 on Success, 1 on Failure.
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Linq;
using System.Reflection;

namespace Msiexec
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono msiexec.exe <custom-action dll> <EntryPoint> [Property=Value ...]");
                return 2;
            }
            MethodInfo action = Assembly.LoadFrom(args[0]).GetExportedTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Single(m => m.Name == args[1] && m.IsDefined(typeof(CustomActionAttribute), false));
            Session session = new Session();
            foreach (string property in args.Skip(2))
            {
                int eq = property.IndexOf('=');
                session[property.Substring(0, eq)] = property.Substring(eq + 1);
            }
            ActionResult result = (ActionResult)action.Invoke(null, new object[] { session });
            Console.WriteLine(result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
