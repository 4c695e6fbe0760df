// Stand-in for the Windows shell's shortcut maker (COM "WScript.Shell"), which Mono lacks.
// Microsoft.VisualBasic.Interaction.CreateObject finds this class by its ProgId in the program's
// folder; a link is saved as a plain text file of its values instead of a Windows .lnk file.
using System.IO;
using System.Runtime.InteropServices;

namespace WScriptShell
{
    [ProgId("WScript.Shell")]
    public class Shell
    {
        public Link CreateShortcut(string path)
        {
            return new Link(path);
        }
    }

    public class Link
    {
        private readonly string path;
        public string TargetPath, Arguments, WorkingDirectory, IconLocation, Description;

        public Link(string path) { this.path = path; }

        public void Save()
        {
            File.WriteAllLines(path, new string[] {
                "TargetPath=" + TargetPath, "Arguments=" + Arguments, "WorkingDirectory=" + WorkingDirectory,
                "IconLocation=" + IconLocation, "Description=" + Description });
        }
    }
}
