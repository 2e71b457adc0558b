/*
 * Console entry point that installs the integration DLL. It extracts the embedded DLL to disk,
 * deletes the existing COM+ application, unregisters and re-registers the DLL with RegAsm, and
 * then creates a new COM+ application for the wrapper class. The steps run in this fixed order on
 * one extracted path. Any exception skips the remaining steps, prints a hint chosen by the
 * exception type, and sets exit code 1. In both cases the window waits for a key press before
 * closing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Soldezo.Chromeleon.COM.Installer
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                //Show program info
                Console.WriteLine();
                Console.WriteLine("RegSci: Utility for registering interface between SOLDEZO and Chromeleon 7.2");
                Console.WriteLine("Copyright (C) Cytebex Informatics. All rights reserved.");
                Console.WriteLine();
                Console.WriteLine();

                //Create helper classes
                Console.Write("Creating helper classes...");
                var extractor = new ResourceExtractor();
                var complus = new ComPlusAdmin();
                var regasm = new RegAsm();
                Console.WriteLine(" done.");


                //Extract the DLL from resources
                Console.Write("Extracting new DLL...");
                // The returned path is used for both RegAsm calls. Writing the file can fail with
                // an IOException if another process holds it open, and the catch block reports
                // that case specially.
                var dllPath = extractor.ExtractDll();
                Console.WriteLine(" done.");
                Console.WriteLine();


                //Delete existing COM+ application
                Console.Write("Deleting old COM+ application...");
                complus.DeleteApplication("SoldezoChromeleonIntegration");
                Console.WriteLine(" done.");

                //Uninstall the old DLL
                Console.Write("Unregistering old DLL...");
                // This unregisters the newly extracted file, not an earlier copy. The exit code is
                // only printed, so a nonzero result does not stop the install.
                var result = regasm.Unregister(dllPath);
                Console.WriteLine(" done. Process exit code: " + result);
                Console.WriteLine();

                //Install the new DLL
                Console.Write("Registering new DLL...");
                result = regasm.Register(dllPath);
                Console.WriteLine(" done. Process exit code: {0}", result);

                Console.Write("Creating new COM+ application...");
                // This comes last, after the DLL has been registered again at the same path.
                complus.CreateApplication("SoldezoChromeleonIntegration", "Soldezo.Chromeleon.COM.ChromeleonWrapper");
                Console.WriteLine(" done.");
                Console.WriteLine();
                Console.WriteLine();

                Console.WriteLine("The COM+ DLL has been installed and configured successfully.");
                Console.WriteLine();

                Environment.ExitCode = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception detected:");
                Console.WriteLine(ex.Message);
                Console.WriteLine();
                Console.WriteLine();

                // An IOException gets the file-lock hint, and every other exception type gets the
                // antivirus hint.
                if (ex is IOException)
                {
                    Console.WriteLine("IMPORTANT:");
                    Console.WriteLine("It's possible that a DllHost.exe process keeps a lock on the destination file (Soldezo.Chromeleon.COM.dll)");
                    Console.WriteLine("To have the lock released, close all SOLDEZO instances, and wait about five minutes before retrying.");
                    Console.WriteLine("This will give DllHost.exe a chance to detect idleness, and shut itself down (which releases the lock on the file).");
                }
                else
                {
                    Console.WriteLine("IMPORTANT:");
                    Console.WriteLine("This error may be caused by AntiVirus software interfering with RegSci.");
                    Console.WriteLine("Please temporarily disable the AntiVirus software, then run RegSci again.");
                }

                Console.WriteLine();

                Environment.ExitCode = 1;
            }

            Console.WriteLine();
            Console.WriteLine("Press any key to continue...");

            // This runs after both the success path and the failure path, so the console stays
            // open until a key is pressed.
            Console.ReadKey();
        }
    }
}
