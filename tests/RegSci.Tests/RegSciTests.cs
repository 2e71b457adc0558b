using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using Xunit;

namespace RegSci.Tests
{
    // Runs RegSci.exe under Mono as users do, against the stand-ins in stubs/, with a registry of the test run's own.
    public class RegSciTests
    {
        const string AppName = "SoldezoChromeleonIntegration";
        const string ProgId = "Soldezo.Chromeleon.COM.ChromeleonWrapper";
        const string Applications = @"SOFTWARE\COMAdmin\Applications";
        static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Static, so one random folder serves the whole run; the registry sits beside it at
        /// WorkDir + ".registry", so deleting WorkDir does not delete the registry.
        /// </summary>
        static readonly string WorkDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        static RegSciTests()
        {
            // Set before any registry access in this class; child processes started later copy
            // this environment, so RegSci writes to the same registry the asserts read.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", WorkDir + ".registry");
        }

        public RegSciTests()
        {
            // The false argument lets a missing key pass without throwing; deleting all of CLSID
            // is harmless because this registry belongs to the test run alone.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\COMAdmin", false);
            Registry.ClassesRoot.DeleteSubKeyTree(ProgId, false);
            Registry.ClassesRoot.DeleteSubKeyTree("CLSID", false);
            if (Directory.Exists(WorkDir))
                Directory.Delete(WorkDir, true);
            Directory.CreateDirectory(WorkDir);
        }

        static int Run(bool catalog, out string output)
        {
            // Maps the test output folder onto the program's, e.g.
            // .../tests/RegSci.Tests/bin/Debug/ becomes .../src/bin/Debug/RegSci.exe, so both
            // projects must keep the same relative layout.
            var exe = Path.Combine(Output.Replace(Path.Combine("tests", "RegSci.Tests"), "src"), "RegSci.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                WorkingDirectory = WorkDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Only with catalog is the stub's output folder on MONO_PATH;
            // RunWithoutCatalogGivesAntiVirusAdvice runs without it.
            if (catalog)
                start.EnvironmentVariables["MONO_PATH"] = Output.Replace(Path.Combine("tests", "RegSci.Tests"), Path.Combine("stubs", "COMAdmin"));
            using (var process = Process.Start(start))
            {
                // Closing input at once means any read by RegSci sees end of stream instead of
                // waiting for a user.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot block
                // the child while this process waits for it.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void RunWithoutCatalogGivesAntiVirusAdvice()
        {
            Assert.Equal(1, Run(false, out var output));
            Assert.Contains("Exception detected:", output);
            Assert.Contains("AntiVirus", output);
            Assert.DoesNotContain("DllHost.exe", output);
        }

        [Fact]
        public void FileInPlaceOfTargetFolderGivesLockAdvice()
        {
            // A plain file takes the name of the folder RegSci installs into under its working
            // directory, so creating that folder fails.
            File.WriteAllText(Path.Combine(WorkDir, "Cytebex Informatics"), "");
            Assert.Equal(1, Run(true, out var output));
            Assert.Contains("a DllHost.exe process keeps a lock", output);
            Assert.DoesNotContain("AntiVirus", output);
        }

        [Fact]
        public void FreshInstallRegistersDllAndCreatesApplication()
        {
            Assert.Equal(0, Run(true, out var output));
            Assert.Contains("Unregistering old DLL... done. Process exit code: 0", output);
            Assert.Contains("Registering new DLL... done. Process exit code: 0", output);
            Assert.Contains("The COM+ DLL has been installed and configured successfully.", output);

            var dll = Path.Combine(WorkDir, "Cytebex Informatics", "SOLDEZO", "ChromeleonIntegration", "Soldezo.Chromeleon.COM.dll");
            Assert.NotNull(Assembly.LoadFile(dll).GetType(ProgId));
            // The ProgID's CLSID value leads to the InprocServer32 key, whose CodeBase URI must
            // point to the installed copy in WorkDir.
            var clsid = Value(Registry.ClassesRoot, ProgId + @"\CLSID", "");
            Assert.Equal(dll, new Uri((string)Value(Registry.ClassesRoot, @"CLSID\" + clsid + @"\InprocServer32", "CodeBase")).LocalPath);

            var app = Find(Applications, "Name", AppName);
            // Each Find returns the path of the single matching object, which becomes the parent
            // of the next collection searched.
            var role = Find(app + @"\Roles", "Name", "CreatorOwner");
            Find(role + @"\UsersInRole", "User", WindowsIdentity.GetCurrent().Name);
            Find(app + @"\Components", "ProgID", ProgId);
        }

        [Fact]
        public void SecondRunReplacesOnlyItsOwnApplication()
        {
            foreach (var key in new[] { "old", "other" })
            {
                using (var app = Registry.LocalMachine.CreateSubKey(Applications + @"\" + key))
                    app.SetValue("Name", key == "old" ? AppName : "Other");
            }

            Assert.Equal(0, Run(true, out _));

            // The application must still exist exactly once but under a new key, so the old object
            // was replaced, while the other application keeps its key.
            Assert.NotEqual(Applications + @"\old", Find(Applications, "Name", AppName));
            Assert.Equal(Applications + @"\other", Find(Applications, "Name", "Other"));
        }

        // The path of the one object in the collection whose value name is value.
        static string Find(string collection, string name, string value)
        {
            // Assert.Single fails when no subkey or more than one matches; a missing value gives
            // null, which never equals value.
            using (var key = Registry.LocalMachine.OpenSubKey(collection))
                return collection + @"\" + Assert.Single(key.GetSubKeyNames(), sub => value.Equals(Value(key, sub, name)));
        }

        static object Value(RegistryKey root, string path, string name)
        {
            // If path is absent, key is null and this call throws, failing the test.
            using (var key = root.OpenSubKey(path))
                return key.GetValue(name);
        }
    }
}
