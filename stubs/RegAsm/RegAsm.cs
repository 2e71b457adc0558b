// Stand-in for the .NET Framework's RegAsm.exe, which Mono lacks. It takes RegSci's two calls,
// RegAsm "<dll>" /codebase and RegAsm "<dll>" /unregister, for each public class with a [Guid].
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

class RegAsm
{
    static int Main(string[] args)
    {
        Assembly assembly;
        try
        {
            assembly = Assembly.LoadFrom(args[0]);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("RegAsm : error RA0000 : " + ex.Message);
            return 100;
        }

        foreach (var type in assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract))
        {
            var guid = type.GetCustomAttribute<GuidAttribute>();
            // Classes without a [Guid] are skipped here, whereas RegAsm registers every
            // COM-visible public class and generates a GUID when none is given; [ComVisible] and
            // [ProgId] are not read.
            if (guid == null)
                continue;
            var clsid = @"CLSID\{" + guid.Value.ToUpperInvariant() + "}";
            if (args[1] == "/unregister")
            {
                Registry.ClassesRoot.DeleteSubKeyTree(type.FullName, false);
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
                continue;
            }
            using (var progId = Registry.ClassesRoot.CreateSubKey(type.FullName + @"\CLSID"))
                progId.SetValue("", clsid.Substring(6));
            using (var server = Registry.ClassesRoot.CreateSubKey(clsid + @"\InprocServer32"))
            {
                server.SetValue("", "mscoree.dll");
                server.SetValue("Class", type.FullName);
                server.SetValue("Assembly", assembly.FullName);
                server.SetValue("CodeBase", assembly.CodeBase);
            }
        }
        return 0;
    }
}
