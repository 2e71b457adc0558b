/*
 * Writes the assembly's first embedded manifest resource to a fixed file under the 32-bit Program
 * Files folder, creating the folder if needed, and returns that file's full path.
 */
using System;
using System.IO;
using System.Reflection;

namespace Soldezo.Chromeleon.COM.Installer
{
    class ResourceExtractor
    {
        public string ExtractDll()
        {
            //Extract DLL

            var programFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var targetDir = Path.Combine(programFilesx86, "Cytebex Informatics", "SOLDEZO", "ChromeleonIntegration");
            var targetFile = Path.Combine(targetDir, "Soldezo.Chromeleon.COM.dll");

            Directory.CreateDirectory(targetDir);

            // Index 0 is taken without checking its name, so the DLL must be the first resource;
            // if there are no resources, the indexing throws.
            var resourceName = Assembly.GetExecutingAssembly().GetManifestResourceNames()[0];

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // FileMode.Create overwrites an existing file, so a reinstall replaces the old
                // DLL.
                using (FileStream fileStream = new FileStream(targetFile, FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                }
            }

            return targetFile;
        }
    }
}
