/*
 * Collects log reports onto an arriving disk: it runs a report script from the program folder with
 * cscript, waits up to a minute, and copies every file from a temporary output folder into
 * logReports on the disk, overwriting files of the same name. It does nothing at startup, always
 * returns 0 and swallows every exception, so it never causes an eject or restart by itself.
 */
using System.IO;
using System.Diagnostics;
using System.Reflection;
using NetworkConfig;

namespace UpdateService
{
    public class LogCollectorManager : IConfigItem
    {
        public bool StartUpCheck()
        {
            return false;
        }

        public int DiskArrived(string DrivePath)
        {
            int ret = 0;
            try
            {
                string destDir = DrivePath + "logReports";
                bool dirExists = Directory.Exists(destDir);
                DirectoryInfo di = Directory.CreateDirectory(destDir);

                string vbsPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\report\incidentReporter.vbs";

                if (File.Exists(vbsPath))
                {
                    Process p = Process.Start("cscript.exe", "\"" + vbsPath + "\" /S=manikin /Z /R");
                    p.WaitForExit(60000);
                    string zipPath = Path.GetTempPath() + @"\Zalrevel Report Zipped";
                    foreach (string file in Directory.GetFiles(zipPath))
                    {
                        File.Copy(file, destDir + @"\" + Path.GetFileName(file), true);
                    }
                }

            }
            catch { }

            return ret;
        }
    }
}
