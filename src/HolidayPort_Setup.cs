using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace HolidayPort
{
    /// <summary>
    /// Finds, copies, backs up and removes the game data in the Spiel\ folder of an install.
    /// </summary>
    static class GameData
    {
        public const string Folder = "Spiel";

        public static string DataDir(string installDir)
        {
            return Path.Combine(installDir, Folder);
        }

        /// <summary>A ready CD-ROM drive with a genuine game directory on it, or null.</summary>
        public static string FindCd()
        {
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try
                {
                    // IsReady is checked before the directory test. A drive that throws is skipped
                    // by the catch.
                    if (d.DriveType == DriveType.CDRom && d.IsReady && GameDir.Valid(d.RootDirectory.FullName))
                    {
                        return d.RootDirectory.FullName;
                    }
                }
                catch (Exception)
                {
                    // a drive that cannot be read is simply skipped
                }
            }
            return null;
        }

        static string Full(string d)
        {
            // The trailing separator is trimmed so that "C:\Game\" and "C:\Game" compare equal,
            // and so that callers can append exactly one separator.
            return Path.GetFullPath(d).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <remarks>
        /// The game directory found on this machine first, then a CD. Never our own Spiel\ —
        /// seeding the data folder with itself makes no sense.
        /// </remarks>
        public static List<string> FindSources(string installDir)
        {
            List<string> dirs = new List<string>();
            string target = Full(DataDir(installDir));
            // The local install comes before the CD, so it takes precedence in Plan.
            foreach (string s in new string[] { GameDir.Find(), FindCd() })
            {
                // A source is dropped if it is the target itself or repeats an earlier source,
                // compared case-insensitively after normalising.
                if (s != null && !String.Equals(Full(s), target, StringComparison.OrdinalIgnoreCase) &&
                    !dirs.Exists(delegate (string x) { return String.Equals(Full(x), Full(s), StringComparison.OrdinalIgnoreCase); }))
                {
                    dirs.Add(s);
                }
            }
            return dirs;
        }

        /// <summary>Whether the directory lies on a CD-ROM drive.</summary>
        public static bool IsCd(string dir)
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir))).DriveType == DriveType.CDRom;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <remarks>
        /// Relative path -> the copy to use. The FIRST source wins, file for file.
        ///
        /// Never copy onto a file that already exists at the target.
        /// </remarks>
        static SortedDictionary<string, string> Plan(IList<string> sources, string target, out long bytes)
        {
            SortedDictionary<string, string> plan = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bytes = 0;
            // The MAPS filter applies only when the target already passes as a game directory. A
            // fresh target still gets every map from the source.
            bool targetIsGame = target != null && GameDir.Valid(target);
            foreach (string source in sources)
            {
                string src = Full(source) + Path.DirectorySeparatorChar;
                List<string> files = new List<string>();
                foreach (string d in Dirs)
                {
                    string dir = Path.Combine(src, d);
                    if (Directory.Exists(dir)) files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                }
                foreach (string file in files)
                {
                    // The source prefix ends in one separator, so rel starts directly with a
                    // folder name such as "MAPS\...".
                    string rel = file.Substring(src.Length);
                    // The first source wins. Sources are tried in the order given, so the game
                    // found on this machine outranks the CD file for file.
                    if (plan.ContainsKey(rel)) continue;
                    // Files already present in the target are left out of the plan, which is also
                    // what lets the CreateNew open below succeed.
                    if (target != null && File.Exists(Path.Combine(target, rel))) continue;
                    // When the target already holds a game, no savegames are fetched into it:
                    // of MAPS\ only TUTORIAL.MAP is taken.
                    if (targetIsGame && rel.StartsWith("MAPS" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                        !String.Equals(Path.GetFileName(rel), "TUTORIAL.MAP", StringComparison.OrdinalIgnoreCase)) continue;
                    plan[rel] = file;
                    bytes += new FileInfo(file).Length;
                }
            }
            return plan;
        }

        public static long SizeMb(IList<string> sources, string target)
        {
            long total;
            // Any failure while planning reports 0 MB instead of throwing.
            try { Plan(sources, target, out total); }
            catch (Exception) { return 0; }
            // Rounds up to whole MiB. For example, 1 byte gives 1 and 1,048,577 bytes give 2.
            return (total + (1 << 20) - 1) >> 20;
        }

        public static void Copy(IList<string> sources, string target, Action<long, long> progress, Action<string> log)
        {
            // A null log is replaced by a no-op, so the calls below need no null checks.
            if (log == null) log = delegate (string s) { };
            long total;
            long done = 0;
            SortedDictionary<string, string> plan = Plan(sources, target, out total);
            log("Spieldaten von " + String.Join(" + ", sources) + " nach " + target +
                ": " + plan.Count + " Dateien, " + (total >> 20) + " MB");
            Directory.CreateDirectory(target);
            string drive = Path.GetPathRoot(Path.GetFullPath(target));
            // The free space must hold the planned bytes plus 16 MiB of headroom. For 700 MiB of
            // data, at least 716 MiB must be free.
            if (new DriveInfo(drive).AvailableFreeSpace < total + (16 << 20))
            {
                throw new IOException(T.Get("data_nospace", drive, (total >> 20) + 16));
            }
            byte[] buf = new byte[1 << 20];
            foreach (KeyValuePair<string, string> kv in plan)
            {
                string dest = Path.Combine(target, kv.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                using (FileStream i = new FileStream(kv.Value, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream o = new FileStream(dest, FileMode.CreateNew, FileAccess.Write))
                {
                    try
                    {
                        int n;
                        while ((n = i.Read(buf, 0, buf.Length)) > 0)
                        {
                            o.Write(buf, 0, n);
                            done += n;
                            // Progress is reported after every chunk of up to 1 MiB, against the
                            // planned total.
                            if (progress != null) progress(done, total);
                        }
                    }
                    catch (Exception)
                    {
                        // A part-written file would pass as copied on the next try, as Plan skips
                        // existing files.
                        o.Dispose();
                        File.Delete(dest);
                        throw;
                    }
                }
                // The source timestamps are kept on the copy.
                File.SetLastWriteTimeUtc(dest, File.GetLastWriteTimeUtc(kv.Value));
                // files from a CD are read-only; the copy must stay writable and deletable
                File.SetAttributes(dest, FileAttributes.Normal);
            }
            // The check runs after copying because only the combined sources have to make up a
            // complete game. Files copied so far stay in the target.
            if (!GameDir.Valid(target))
            {
                throw new IOException(T.Get("data_incomplete", target));
            }
            log("  fertig");
        }

        /// <summary>*.MAP except TUTORIAL.MAP.</summary>
        static IEnumerable<string> SaveGames(string dataDir)
        {
            string maps = Path.Combine(dataDir, "MAPS");
            if (!Directory.Exists(maps)) yield break;
            foreach (string f in Directory.GetFiles(maps, "*.MAP"))
            {
                if (!String.Equals(Path.GetFileName(f), "TUTORIAL.MAP", StringComparison.OrdinalIgnoreCase)) yield return f;
            }
        }

        public static int CountSaveGames(string dataDir)
        {
            int n = 0;
            foreach (string f in SaveGames(dataDir)) n++;
            return n;
        }

        public static string DefaultSaveBackup()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Holiday Island Spielstände");
        }

        /// <summary>
        /// Copies the savegames into a folder that survives the uninstall.
        /// </summary>
        public static int BackupSaveGames(string dataDir, string toDir, Action<string> log)
        {
            int n = 0;
            foreach (string f in SaveGames(dataDir))
            {
                // The folder is created inside the loop, so no empty backup folder appears when
                // there are no savegames.
                Directory.CreateDirectory(toDir);
                string stem = Path.GetFileNameWithoutExtension(f);
                string dest = Path.Combine(toDir, Path.GetFileName(f));
                // Existing backups are never overwritten. A second SAVE.MAP becomes "SAVE
                // (2).MAP", then "SAVE (3).MAP".
                for (int i = 2; File.Exists(dest); i++) dest = Path.Combine(toDir, stem + " (" + i + ")" + Path.GetExtension(f));
                File.Copy(f, dest);
                // a copy of a read-only file would stay read-only
                File.SetAttributes(dest, FileAttributes.Normal);
                if (log != null) log("  gesichert: " + dest);
                n++;
            }
            return n;
        }

        public static void Delete(string dataDir)
        {
            if (!Directory.Exists(dataDir)) return;
            foreach (string f in Directory.GetFiles(dataDir, "*", SearchOption.AllDirectories))
            {
                // Read-only attributes are cleared first because a recursive Directory.Delete
                // fails on read-only files.
                File.SetAttributes(f, FileAttributes.Normal);
            }
            Directory.Delete(dataDir, true);
        }

        static readonly string[] Dirs = new string[]
        {
            "DATA", "GRAFIK", "TEXTE", "MAPS", "SZENARIO", "FILMHI", "FILMLO",
            "MUSIK", "SOUND", "SOUNDLO", "SPRADEU1", "SPRADEU2", "SPRADEU3", "UPGRADE"
        };
    }

    /// <summary>
    /// Installation to %LOCALAPPDATA% instead of Program Files; the uninstall entry is
    /// written under HKCU, nothing under HKLM.
    /// </summary>
    class Installer
    {
        public const string AppId = "HolidayIslandPort";
        public const string LauncherExe = "HolidayLauncher.exe";
        public const string UninstallExe = "uninstall.exe";
        const string ListFile = "install.lst";
        const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + AppId;
        const string DataLine = "data:Spiel";

        /// <remarks>
        /// Files created at runtime that the uninstaller removes even though no
        /// <see cref="ListFile"/> mentions them.
        /// </remarks>
        static readonly string[] Created = new string[] { "holiday_port.ini", "holiday_port.ini.tmp", "holiday_port.log", "screenshot.bmp", ListFile };

        readonly Action<string> log;
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        static extern bool DeleteFile(string name);

        public Installer(Action<string> log)
        {
            this.log = log ?? delegate (string s) { };
        }

        public static string DefaultDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs", "Holiday Island Port");
        }

        public static string InstalledDir(out string version)
        {
            version = null;
            // This returns null when the key is missing or the location is empty. The version is
            // set only if the key exists.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                if (k == null) return null;
                version = k.GetValue("DisplayVersion") as string;
                string loc = k.GetValue("InstallLocation") as string;
                return String.IsNullOrEmpty(loc) ? null : loc;
            }
        }

        static string StartMenuDir()
        {
            string programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            // Mono names no Start menu (an empty string); its links go below the user's
            // application data instead of the current folder.
            if (programs.Length == 0) programs = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(programs, "Holiday Island Port");
        }

        static string DesktopLink()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), T.Get("shortcut_launcher") + ".lnk");
        }

        /// <param name="withData">
        /// Records the Spiel\ folder in the list even when it does not exist in the target yet.
        /// </param>
        public void Install(string dir, bool desktop, bool startMenu, bool withData = false)
        {
            log("Installieren nach " + dir);
            Directory.CreateDirectory(dir);

            List<string> files = new List<string>();
            Assembly self = Assembly.GetExecutingAssembly();
            foreach (string res in self.GetManifestResourceNames())
            {
                if (!res.StartsWith("payload/", StringComparison.Ordinal)) continue;
                // 8 is the length of "payload/". Resource names use '/', which is mapped to the
                // local separator.
                string rel = res.Substring(8).Replace('/', Path.DirectorySeparatorChar);
                string dest = Path.Combine(dir, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                using (Stream s = self.GetManifestResourceStream(res))
                using (MemoryStream m = new MemoryStream())
                {
                    s.CopyTo(m);
                    // written atomically: an aborted install leaves no half-written file
                    FileUtil.WriteAtomic(dest, m.ToArray());
                }
                // drop the Mark of the Web from the extracted file
                Unblock(dest);
                files.Add(rel);
                log("  " + rel);
            }

            // The uninstaller is this very exe. Copy ourselves, do not ship a second file.
            string setupExe = Application.ExecutablePath;
            string uninst = Path.Combine(dir, UninstallExe);
            // When running as the installed uninstall.exe, copying the file onto itself would
            // fail, so that copy is skipped.
            if (!String.Equals(Path.GetFullPath(setupExe), Path.GetFullPath(uninst), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(setupExe, uninst, true);
            }
            // The file is listed even when the copy was skipped, because it exists in the target
            // either way.
            files.Add(UninstallExe);

            string exe = Path.Combine(dir, LauncherExe);
            List<string> links = new List<string>();
            if (startMenu)
            {
                string lnk = Path.Combine(StartMenuDir(), T.Get("shortcut_launcher") + ".lnk");
                Shortcut.Create(lnk, exe, dir, exe, "Holiday Island Port");
                links.Add(lnk);
                string un = Path.Combine(StartMenuDir(), T.Get("shortcut_uninstall") + ".lnk");
                Shortcut.Create(un, uninst, dir, uninst, T.Get("shortcut_uninstall"), "/uninstall");
                links.Add(un);
            }
            if (desktop)
            {
                Shortcut.Create(DesktopLink(), exe, dir, exe, "Holiday Island Port");
                links.Add(DesktopLink());
            }

            List<string> lines = new List<string>(files);
            foreach (string l in links) lines.Add("lnk:" + l);
            // A single marker line stands for the whole data folder. Uninstall then deletes Spiel\
            // as a tree instead of file by file.
            if (withData || Directory.Exists(GameData.DataDir(dir)))
            {
                lines.Add(DataLine);
            }
            File.WriteAllLines(Path.Combine(dir, ListFile), lines, System.Text.Encoding.UTF8);

            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(UninstallKey))
            {
                k.SetValue("DisplayName", "Holiday Island Port");
                k.SetValue("DisplayVersion", "1.2.0");
                k.SetValue("Publisher", "BellaRex");
                k.SetValue("InstallLocation", dir);
                k.SetValue("DisplayIcon", exe);
                // The path is quoted because the default folder name contains spaces.
                k.SetValue("UninstallString", "\"" + uninst + "\" /uninstall");
                k.SetValue("QuietUninstallString", "\"" + uninst + "\" /uninstall /silent");
                // These values hide the Modify and Repair buttons in Add/Remove Programs.
                k.SetValue("NoModify", 1, RegistryValueKind.DWord);
                k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            UpdateSize(dir);
            log("Fertig");
        }

        /// <summary>Everything under the install folder, for Add/Remove Programs' EstimatedSize in KB.</summary>
        public static void UpdateSize(string dir)
        {
            long bytes = 0;
            try
            {
                // A folder that cannot be read leaves the sum at whatever was counted so far. It
                // still gets written.
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) bytes += new FileInfo(f).Length;
            }
            catch (Exception) { }
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKey, true))
            {
                // EstimatedSize is a DWORD in KB. For example, 5,000,000 bytes gives 4882.
                if (k != null) k.SetValue("EstimatedSize", (int)(bytes / 1024), RegistryValueKind.DWord);
            }
        }

        static void Unblock(string path)
        {
            // A file with no such stream makes the call return false, which is ignored.
            try { DeleteFile(path + ":Zone.Identifier"); }
            catch (Exception) { /* NTFS only — FAT sticks have no ADS */ }
        }

        public void Uninstall(string dir, string savesTo = null)
        {
            log("Entfernen aus " + dir);
            string list = Path.Combine(dir, ListFile);
            List<string> files = new List<string>();
            List<string> links = new List<string>();
            bool data = false;
            if (File.Exists(list))
            {
                foreach (string line in File.ReadAllLines(list, System.Text.Encoding.UTF8))
                {
                    // Each list line is read as either a shortcut ("lnk:" plus a full path), the
                    // data marker, or a path relative to the install folder. Blank lines are
                    // ignored.
                    if (line.StartsWith("lnk:", StringComparison.Ordinal)) links.Add(line.Substring(4));
                    else if (line == DataLine) data = true;
                    else if (line.Trim().Length > 0) files.Add(line);
                }
            }

            string dataDir = GameData.DataDir(dir);
            if (data && Directory.Exists(dataDir))
            {
                // The game files are not listed one by one; the savegames are backed up first.
                if (savesTo != null) GameData.BackupSaveGames(dataDir, savesTo, log);
                GameData.Delete(dataDir);
                log("  " + GameData.Folder + "\\ (Spieldaten)");
            }

            // Runtime files are added after the list is read, so they are removed even when the
            // list file is missing.
            files.AddRange(Created);
            foreach (string link in links)
            {
                if (File.Exists(link))
                {
                    File.Delete(link);
                    log("  " + link);
                }
            }
            // The Start Menu folder is removed only when nothing else is left in it.
            if (Directory.Exists(StartMenuDir()) && Directory.GetFileSystemEntries(StartMenuDir()).Length == 0)
            {
                Directory.Delete(StartMenuDir());
            }

            foreach (string f in files)
            {
                string p = Path.GetFullPath(Path.Combine(dir, f));
                // Entries that resolve outside the install folder, such as ones climbing out with
                // "..", are skipped, so a list line can never delete a file elsewhere.
                if (!p.StartsWith(Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) continue;
                if (File.Exists(p))
                {
                    File.SetAttributes(p, FileAttributes.Normal);
                    File.Delete(p);
                    log("  " + f);
                }
            }

            // Only remove folders that are really empty.
            string[] sub = Directory.Exists(dir) ? Directory.GetDirectories(dir, "*", SearchOption.AllDirectories) : new string[0];
            // Longest paths first, so a child folder is always tried before its parent and a chain
            // of empty folders can be removed in one pass.
            Array.Sort(sub, delegate (string a, string b) { return b.Length.CompareTo(a.Length); });
            foreach (string d in sub)
            {
                if (Directory.Exists(d) && Directory.GetFileSystemEntries(d).Length == 0) Directory.Delete(d);
            }
            if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0) Directory.Delete(dir);

            string version;
            string installed = InstalledDir(out version);
            // The uninstall entry is removed only when it is missing or points at this folder.
            // Removing a second copy elsewhere leaves the entry of the current install in place.
            if (installed == null || String.Equals(Path.GetFullPath(installed).TrimEnd(Path.DirectorySeparatorChar),
                                                   Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            }
            log("Fertig");
        }
    }

    static class Shortcut
    {
        public static void Create(string lnk, string target, string workDir, string icon, string description, string arguments = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(lnk));
            // The shell's COM object on Windows; elsewhere a class with its ProgId beside the exe.
            dynamic shell = Microsoft.VisualBasic.Interaction.CreateObject("WScript.Shell");
            try
            {
                dynamic s = shell.CreateShortcut(lnk);
                s.TargetPath = target;
                s.Arguments = arguments;   // always assign: a previous shortcut in a user dir must not keep /uninstall
                s.WorkingDirectory = workDir;
                s.IconLocation = icon + ",0";
                s.Description = description;
                s.Save();
                // The COM objects are released right away so the shortcut file is not held open.
                if (System.Runtime.InteropServices.Marshal.IsComObject(s)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(s);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(shell)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
            }
        }
    }

    /// <summary>
    /// Starts the setup window, or as the uninstall.exe that Install leaves behind, the uninstall.
    /// </summary>
    static class Program
    {
        /// <summary>Installer and GameData write their log lines here.</summary>
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "HolidayPort_Setup.log");

        [STAThread]
        static void Main(string[] args)
        {
            bool uninstall = Array.IndexOf(args, "/uninstall") >= 0;
            string version;
            // The uninstaller removes the folder it sits in; the setup looks for the registered install.
            string folder = uninstall ? Path.GetDirectoryName(Application.ExecutablePath) : Installer.InstalledDir(out version);
            // The language chosen in the launcher wins over the system's.
            if (folder != null) T.SetLanguage(PortSettings.Load(folder).UiLanguage);
            if (uninstall && Array.IndexOf(args, "/silent") >= 0)
            {
                string result;
                Uninstall(folder, true, out result);
                Log(result);
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new SetupForm(uninstall ? folder : null));
        }

        public static void Log(string line)
        {
            // The data copy logs from its worker thread.
            lock (LogFile) File.AppendAllText(LogFile, line + Environment.NewLine);
        }

        /// <summary>Whether the port or its launcher runs; their files can't be replaced then.</summary>
        static bool Running()
        {
            return Process.GetProcessesByName("holiday_port").Length > 0 || Process.GetProcessesByName("HolidayLauncher").Length > 0;
        }

        /// <summary>
        /// Installs the port into target, then copies the game data from the sources when copying.
        /// False when the port is not installed; result is the text that ends the setup.
        /// </summary>
        public static bool Install(string target, bool desktop, IList<string> sources, bool copying, Action<long, long> progress, out string result)
        {
            if (Running()) { result = T.Get("setup_running"); return false; }
            try { new Installer(Log).Install(target, desktop, true, copying); }
            catch (Exception e) { result = T.Get("setup_failed", e.Message); return false; }
            string data = GameData.DataDir(target);
            if (copying)
            {
                // A failed copy leaves the port installed; the launcher can still be given a game folder.
                try { GameData.Copy(sources, data, progress, Log); result = T.Get("data_done"); }
                catch (Exception e) { result = T.Get("data_failed", e.Message); }
                Installer.UpdateSize(target);
            }
            else result = T.Get(GameDir.Valid(data) ? "setup_done" : "data_nogame");
            if (GameDir.Valid(data))
            {
                PortSettings settings = PortSettings.Load(target);
                settings.DataDir = data;
                settings.Save();
            }
            return true;
        }

        /// <summary>Opens the launcher of the install in target.</summary>
        public static Process StartLauncher(string target)
        {
            return Process.Start(Path.Combine(target, Installer.LauncherExe));
        }

        /// <summary>
        /// Removes the install in folder, its save games backed up first when backup is set.
        /// False when nothing was removed; result is the text that ends the uninstall.
        /// </summary>
        public static bool Uninstall(string folder, bool backup, out string result)
        {
            if (Running()) { result = T.Get("setup_running"); return false; }
            string saves = backup && GameData.CountSaveGames(GameData.DataDir(folder)) > 0 ? GameData.DefaultSaveBackup() : null;
            try { new Installer(Log).Uninstall(folder, saves); }
            catch (Exception e) { result = T.Get("setup_failed", e.Message); return false; }
            result = saves != null ? T.Get("setup_removed_saves", saves) : T.Get("setup_removed");
            return true;
        }
    }

    /// <summary>The setup window; given an install folder, the uninstall window for it.</summary>
    class SetupForm : Form
    {
        readonly string folder, installed;
        readonly Panel banner = new Panel();
        readonly TextBox target = new TextBox();
        readonly CheckBox desktop = new CheckBox(), copy = new CheckBox(), saves = new CheckBox();
        readonly Label source = new Label(), status = new Label();
        readonly ProgressBar bar = new ProgressBar();
        readonly Button go = new Button();
        List<string> sources;
        string picked;
        long toCopy;
        bool done;

        public SetupForm(string folder)
        {
            this.folder = folder;
            Text = T.Get("setup_title");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            banner.Paint += delegate (object o, PaintEventArgs e) { Banner.Paint(e.Graphics, banner.ClientRectangle, T.Get("motto")); };
            Put(banner, "", 0, 0, 560, 120);
            int y = 136;
            if (folder == null)
            {
                string version;
                installed = Installer.InstalledDir(out version);
                if (installed != null) { Put(new Label(), T.Get("setup_installed", version), 16, y, 528, 20); y += 24; }
                Put(new Label(), T.Get("setup_target"), 16, y + 4, 130, 20);
                Put(target, installed ?? Installer.DefaultDir(), 150, y, 290, 24);
                target.Validated += delegate (object o, EventArgs e) { Follow(); };
                Put(new Button(), T.Get("btn_browse"), 448, y - 1, 96, 26).Click += delegate (object o, EventArgs e)
                {
                    FolderBrowserDialog d = new FolderBrowserDialog();
                    d.SelectedPath = target.Text;
                    if (d.ShowDialog(this) == DialogResult.OK) { target.Text = d.SelectedPath; Follow(); }
                };
                y += 32;
                Put(desktop, T.Get("setup_shortcut"), 16, y, 528, 24);
                desktop.Checked = true;
                y += 28;
                Put(copy, T.Get("setup_source"), 16, y, 424, 24);
                copy.Checked = true;
                Put(source, "", 34, y + 26, 406, 36);
                Put(new Button(), T.Get("btn_browse"), 448, y + 22, 96, 26).Click += delegate (object o, EventArgs e)
                {
                    FolderBrowserDialog d = new FolderBrowserDialog();
                    d.Description = T.Get("source_pick");
                    if (d.ShowDialog(this) != DialogResult.OK) return;
                    string game = GameDir.Normalize(d.SelectedPath);
                    if (game == null) { MessageBox.Show(this, T.Get("source_invalid"), Text); return; }
                    picked = game;
                    Follow();
                };
                y += 70;
                Follow();
            }
            else
            {
                Banner.SetGameDir(GameData.DataDir(folder));
                int count = GameData.CountSaveGames(GameData.DataDir(folder));
                // Without save games there is nothing to back up, and the box stays hidden.
                Put(saves, T.Get("uninst_saves", count, GameData.DefaultSaveBackup()), 16, y, 528, 40);
                saves.Checked = true;
                saves.Visible = count > 0;
                go.Text = T.Get("setup_uninstall");
                y += 48;
            }
            Put(bar, "", 16, y, 528, 16).Visible = false;
            Put(status, "", 16, y + 22, 528, 40);
            y += 70;
            Put(go, go.Text, 328, y, 104, 28).Click += delegate (object o, EventArgs e) { Go(); };
            Put(new Button(), T.Get("btn_close"), 440, y, 104, 28).Click += delegate (object o, EventArgs e) { Close(); };
            ClientSize = new Size(Theme.S(560), Theme.S(y + 44));
        }

        /// <summary>Places a control at a position and size given for 96 dpi.</summary>
        Control Put(Control c, string text, int x, int y, int w, int h)
        {
            c.Text = text;
            c.SetBounds(Theme.S(x), Theme.S(y), Theme.S(w), Theme.S(h));
            Controls.Add(c);
            return c;
        }

        /// <summary>The source line and the button follow the target and a picked source.</summary>
        void Follow()
        {
            string data = GameData.DataDir(target.Text);
            sources = picked != null ? new List<string>(new string[] { picked }) : GameData.FindSources(target.Text);
            Banner.SetGameDir(sources.Count > 0 ? sources[0] : null);
            banner.Invalidate();
            List<string> names = new List<string>();
            foreach (string s in sources) names.Add(GameData.IsCd(s) ? T.Get("setup_source_cd", s) : s);
            toCopy = GameData.SizeMb(sources, data);
            if (sources.Count == 0) source.Text = T.Get(GameDir.Valid(data) ? "setup_source_have" : "setup_source_none");
            else source.Text = T.Get(toCopy > 0 ? "setup_source_size" : "setup_source_done", String.Join(" + ", names.ToArray()), toCopy);
            copy.Enabled = sources.Count > 0;
            bool update = installed != null && String.Equals(Path.GetFullPath(installed).TrimEnd(Path.DirectorySeparatorChar),
                                                             Path.GetFullPath(target.Text).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
            go.Text = T.Get(update ? "setup_update" : "setup_install");
        }

        void Go()
        {
            string result;
            if (folder != null)
            {
                done = Program.Uninstall(folder, saves.Visible && saves.Checked, out result);
                status.Text = result;
                go.Enabled = !done;
                return;
            }
            if (done)
            {
                Program.StartLauncher(target.Text);
                Close();
                return;
            }
            string dir = target.Text;
            bool link = desktop.Checked;
            // Only what is left to copy is copied; with nothing left the data is there already.
            bool copying = copy.Checked && sources.Count > 0 && toCopy > 0;
            List<string> from = sources;
            go.Enabled = false;
            bar.Visible = copying;
            status.Text = copying ? T.Get("data_copying", 0) : "";
            Thread worker = new Thread(delegate ()
            {
                bool ok = Program.Install(dir, link, from, copying, delegate (long n, long total)
                {
                    int percent = total > 0 ? (int)(n * 100 / total) : 100;
                    BeginInvoke((MethodInvoker)delegate { bar.Value = percent; status.Text = T.Get("data_copying", percent); });
                }, out result);
                // Closing the window during the copy ends it; there is no window left to tell.
                if (!IsHandleCreated) return;
                BeginInvoke((MethodInvoker)delegate
                {
                    status.Text = result;
                    done = ok;
                    if (ok) go.Text = T.Get("setup_start");
                    go.Enabled = true;
                });
            });
            // The shell's COM object for the links wants a single-threaded apartment.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }
    }
}
