// Stand-in for the Windows Script Host shell COM object (IWshRuntimeLibrary) that ClientWarningWriter
// uses to put a shortcut to the log folder. There is no COM here: the shortcut is written as a small
// text file naming its target and description.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string aPath)
        {
            return new Shortcut(aPath);
        }

        private class Shortcut : IWshShortcut
        {
            private readonly string mPath;

            public Shortcut(string aPath)
            {
                mPath = aPath;
                string[] lines = File.Exists(aPath) ? File.ReadAllLines(aPath) : new string[0];
                TargetPath = lines.Length > 0 ? lines[0] : "";
                Description = lines.Length > 1 ? lines[1] : "";
            }

            public string TargetPath { get; set; }
            public string Description { get; set; }

            public void Save()
            {
                File.WriteAllLines(mPath, new[] { TargetPath, Description });
            }
        }
    }
}
