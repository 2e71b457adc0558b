/*
 * Registers or unregisters an assembly for COM by running the current runtime's RegAsm.exe as a
 * hidden child process; each public method builds the process, adds the quoted path and one
 * switch, and returns the tool's exit code.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Soldezo.Chromeleon.COM.Installer
{
    class RegAsm
    {
        public int Register(string dllPath)
        {
            var process = CreateProcess();

            // The quotes keep a path that contains spaces as one argument.
            process.StartInfo.Arguments = "\"" + dllPath + "\" /codebase";

            return RunProcess(process);
        }

        public int Unregister(string dllPath)
        {
            var process = CreateProcess();

            process.StartInfo.Arguments = "\"" + dllPath + "\" /unregister";

            return RunProcess(process);
        }

        private Process CreateProcess()
        {
            var frameworkDir = RuntimeEnvironment.GetRuntimeDirectory();

            var process = new Process();
            process.StartInfo.FileName = Path.Combine(frameworkDir, "RegAsm.exe");
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            return process;
        }

        private int RunProcess(Process process)
        {
            process.Start();
            // This blocks until the tool exits, because ExitCode can only be read after that.
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
