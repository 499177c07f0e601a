// Parauga jauninājuma instalētājs (install.exe) aizvietotājservera parauga jauninājumam:
// GARVETEC.exe to palaiž jauninājuma mapē; tas pārkopē pārējās mapes datnes programmas mapē.
using System;
using System.IO;
using System.Reflection;

namespace SampleInstall
{
    static class Install
    {
        static void Main()
        {
            string self = Assembly.GetExecutingAssembly().Location;
            string updateFolder = Path.GetDirectoryName(self);
            string programFolder = Path.GetDirectoryName(updateFolder);
            foreach (string file in Directory.GetFiles(updateFolder))
            {
                if (file == self) continue;
                File.Copy(file, Path.Combine(programFolder, Path.GetFileName(file)), true);
                Console.WriteLine("Uzstādīts: " + Path.GetFileName(file));
            }
        }
    }
}
