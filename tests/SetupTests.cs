/*
 * Runs the setup's install and uninstall routines the way its window and the silent command line
 * do, checking both the returned flag and the result text. The constructor forces English so
 * messages compare literally, and Dispose resets the language and removes the temp folder. The
 * last test starts a dummy process named like the launcher and shows both routines refuse to act
 * while it runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace HolidayPort.Tests
{
    /// <summary>The setup's own flow, as its window and /uninstall /silent run it.</summary>
    public class SetupTests : IDisposable
    {
        readonly string dir = Temp.Dir();

        public SetupTests() { T.SetLanguage("en"); }

        public void Dispose()
        {
            T.SetLanguage("auto");
            Temp.Remove(dir);
        }

        [Fact]
        public void InstallCopiesTheDataUpdatesOverItAndOpensTheLauncher()
        {
            string target = Path.Combine(dir, "Port");
            string game = Temp.Game(Path.Combine(dir, "HOLIDAY"), "MAPS/SPIEL1.MAP");
            long seen = 0;
            string result;
            // The made-up game is copied with progress reported; seen keeps the last byte count,
            // which must be positive.
            Assert.True(Program.Install(target, false, new string[] { game }, true, delegate (long n, long total) { seen = n; }, out result));
            Assert.Equal(T.Get("data_done"), result);
            Assert.True(seen > 0);
            string data = GameData.DataDir(target);
            // After the copy, the settings point at the data folder.
            Assert.Equal(data, PortSettings.Load(target).DataDir);

            // The update keeps the settings and the data that is there.
            PortSettings.SaveUpdateLast(target, "2026-12-16");
            // No sources are given, so nothing is copied and the result is setup_done rather than
            // data_done. The stored key and the single save game remain.
            Assert.True(Program.Install(target, false, new string[0], false, null, out result));
            Assert.Equal(T.Get("setup_done"), result);
            Assert.Equal("2026-12-16", PortSettings.Load(target).UpdateLast);
            Assert.Equal(1, GameData.CountSaveGames(data));

            using (Process launcher = Program.StartLauncher(target))
            {
                // The launcher still running after two seconds counts as a good start. It is then
                // killed so Uninstall can remove its files.
                Assert.False(launcher.WaitForExit(2000));
                launcher.Kill();
                launcher.WaitForExit();
            }
            new Installer(null).Uninstall(target);
        }

        [Fact]
        public void InstallEndsWithoutDataOrWithAFailedCopy()
        {
            string result;
            string target = Path.Combine(dir, "Port");
            Assert.True(Program.Install(target, false, new string[0], false, null, out result));
            Assert.Equal(T.Get("data_nogame"), result);
            // A missing source folder still installs the port and returns true, but DataDir stays
            // unset.
            Assert.True(Program.Install(target, false, new string[] { Path.Combine(dir, "none") }, true, null, out result));
            Assert.StartsWith("Port installed, game data incomplete: ", result);
            Assert.Null(PortSettings.Load(target).DataDir);
            new Installer(null).Uninstall(target);

            File.WriteAllText(Path.Combine(dir, "file"), "");
            // A file standing where the target folder should be makes the install fail with an
            // Error: message.
            Assert.False(Program.Install(Path.Combine(dir, "file"), false, new string[0], false, null, out result));
            Assert.StartsWith("Error: ", result);
        }

        [Fact]
        public void SilentUninstallBacksUpTheSaveGames()
        {
            string target = Path.Combine(dir, "Port");
            // The save name is unique because the backup lands in the shared default folder
            // outside the temp dir.
            string save = "HPTEST" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".MAP";
            string result;
            Program.Install(target, false, new string[] { Temp.Game(Path.Combine(dir, "HOLIDAY"), "MAPS/" + save) }, true, null, out result);
            Assert.True(Program.Uninstall(target, true, out result));
            Assert.Equal(T.Get("setup_removed_saves", GameData.DefaultSaveBackup()), result);
            Assert.False(Directory.Exists(target));
            string backup = Path.Combine(GameData.DefaultSaveBackup(), save);
            Assert.True(File.Exists(backup));
            // Cleans up the shared folder, deleting it only when nothing else is left in it.
            File.Delete(backup);
            if (Directory.GetFileSystemEntries(GameData.DefaultSaveBackup()).Length == 0) Directory.Delete(GameData.DefaultSaveBackup());
        }

        [Fact]
        public void InstallAndUninstallRefuseWhileTheLauncherRuns()
        {
            // A program named like the launcher; here a copy of sleep.
            string launcher = Path.Combine(dir, "HolidayLauncher");
            File.Copy("/bin/sleep", launcher);
            // The copy is made executable so it can be started by its path.
            Process.Start("chmod", "+x \"" + launcher + "\"").WaitForExit();
            // The argument 30 keeps the process alive during the checks, and finally kills it even
            // when an assertion fails.
            using (Process p = Process.Start(launcher, "30"))
            {
                string result;
                try
                {
                    Assert.False(Program.Install(Path.Combine(dir, "Port"), false, new string[0], false, null, out result));
                    Assert.Equal(T.Get("setup_running"), result);
                    // The install is refused before any folder is created.
                    Assert.False(Directory.Exists(Path.Combine(dir, "Port")));
                    Assert.False(Program.Uninstall(dir, true, out result));
                    Assert.Equal(T.Get("setup_running"), result);
                }
                finally { p.Kill(); p.WaitForExit(); }
            }
        }
    }
}
