/*
 * Drives the installer and the game-data copier end to end against throwaway folders under the
 * temp path. Each test gets a fresh folder from Temp.Dir, and Dispose resets the text language and
 * deletes that folder with GameData.Delete, so tests never see each other's files. The first test
 * checks the install.lst list written by Install, and that Uninstall removes only what that list
 * names. The others cover save-game backups, copying from several sources, redoing a broken copy
 * and the error for an incomplete game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace HolidayPort.Tests
{
    /// <summary>Install, game data and uninstall through Installer and GameData.</summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Made anew for every test, since xUnit creates a new instance for each fact.
        /// </summary>
        readonly string dir = Temp.Dir();

        public void Dispose()
        {
            // Some tests switch the language, so it is reset to auto to keep later tests on the
            // system language.
            T.SetLanguage("auto");
            Temp.Remove(dir);
        }

        [Fact]
        public void InstallAndUninstallLeaveOnlyForeignFiles()
        {
            string target = Path.Combine(dir, "Port");
            new Installer(null).Install(target, true, true, true);
            // The list read back drives the checks that follow: its first two lines are the
            // launcher and the uninstaller, and its last line is the data entry.
            string[] list = File.ReadAllLines(Path.Combine(target, "install.lst"));
            Assert.Equal(new string[] { "HolidayLauncher.exe", Installer.UninstallExe }, new string[] { list[0], list[1] });
            Assert.True(File.Exists(Path.Combine(target, "HolidayLauncher.exe")));
            Assert.True(File.Exists(Path.Combine(target, Installer.UninstallExe)));
            Assert.Equal("data:Spiel", list[list.Length - 1]);
            List<string> links = new List<string>();
            // Entries prefixed with lnk: are shortcut paths, and Substring(4) strips the
            // four-character prefix, so lnk:a.lnk becomes a.lnk.
            foreach (string l in list) if (l.StartsWith("lnk:")) links.Add(l.Substring(4));
            Assert.Equal(3, links.Count);
            // The shortcuts are read as text with key=value lines. The second one carries
            // /uninstall as its arguments, and the third targets the launcher in the install
            // folder.
            Assert.Contains("Arguments=/uninstall", File.ReadAllText(links[1]));
            Assert.Contains("TargetPath=" + Path.Combine(target, "HolidayLauncher.exe"), File.ReadAllText(links[2]));
            string version;
            // InstalledDir reads back the per-user uninstall registration, giving the folder as
            // the result and the version through the out parameter.
            Assert.Equal(target, Installer.InstalledDir(out version));
            Assert.Equal("1.2.0", version);
            // The size is read as an int. If the key were missing, OpenSubKey would return null
            // and the GetValue call would throw.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\HolidayIslandPort"))
                Assert.True((int)k.GetValue("EstimatedSize") > 0);

            // The game files themselves are not listed line by line; the final assertion shows
            // Uninstall removes them through the data: entry.
            Temp.Game(GameData.DataDir(target));
            File.WriteAllText(Path.Combine(target, "mine.txt"), "");
            File.WriteAllText(Path.Combine(dir, "outside.txt"), "");
            // outside.txt lies one level above the target, and the appended list line reaches it
            // through the parent directory; the file must survive Uninstall.
            File.AppendAllText(Path.Combine(target, "install.lst"), ".." + Path.DirectorySeparatorChar + "outside.txt\n");
            new Installer(null).Uninstall(target);
            // Only the unlisted mine.txt remains, so the target folder stays while everything the
            // list named is gone, including the uninstaller.
            Assert.Equal(new string[] { Path.Combine(target, "mine.txt") }, Directory.GetFileSystemEntries(target, "*", SearchOption.AllDirectories));
            Assert.True(File.Exists(Path.Combine(dir, "outside.txt")));
            // The shortcuts lie outside the target but are listed, so Uninstall deletes them.
            foreach (string l in links) Assert.False(File.Exists(l));
            Assert.Null(Installer.InstalledDir(out version));
        }

        [Fact]
        public void SaveGamesAreBackedUpBesideEarlierBackups()
        {
            // Three maps are added, and the expected count of 2 shows the tutorial map is not
            // treated as a save game.
            string data = Temp.Game(Path.Combine(dir, "Spiel"), "MAPS/TUTORIAL.MAP", "MAPS/SAVE.MAP", "MAPS/SPIEL1.MAP");
            string backup = Path.Combine(dir, "backup");
            Directory.CreateDirectory(backup);
            // An earlier backup is already named SAVE.MAP. The new copy must not overwrite it and
            // instead gets " (2)" before the extension.
            File.WriteAllText(Path.Combine(backup, "SAVE.MAP"), "old");
            Assert.Equal(2, GameData.CountSaveGames(data));
            Assert.Equal(2, GameData.BackupSaveGames(data, backup, null));
            Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "SAVE.MAP")));
            // Temp.Game writes each file's relative name as its content, so this shows which file
            // landed in the renamed copy.
            Assert.Equal("MAPS/SAVE.MAP", File.ReadAllText(Path.Combine(backup, "SAVE (2).MAP")));
            Assert.True(File.Exists(Path.Combine(backup, "SPIEL1.MAP")));
            Assert.False(File.Exists(Path.Combine(backup, "TUTORIAL.MAP")));
        }

        [Fact]
        public void CopyTakesTheFirstSourceAndOverwritesNothing()
        {
            string first = Temp.Game(Path.Combine(dir, "first"), "MAPS/SAVE.MAP", "MAPS/TUTORIAL.MAP");
            string second = Temp.Game(Path.Combine(dir, "second"), "MUSIK/TITEL.MID");
            // Both sources hold HAUSDATA.DAT but with different contents, so the test can tell
            // which source won.
            File.WriteAllText(Path.Combine(second, "DATA", "HAUSDATA.DAT"), "second");
            // The read-only source must arrive writable, as asserted after the copy.
            File.SetAttributes(Path.Combine(second, "MUSIK", "TITEL.MID"), FileAttributes.ReadOnly);
            string target = Path.Combine(dir, "Spiel");
            List<string> sources = new List<string>(new string[] { first, second });
            // A few bytes of data still give 1. The expected 0 after the copy shows that files
            // already present at the target are not counted.
            Assert.Equal(1, GameData.SizeMb(sources, target));

            GameData.Copy(sources, target, null, null);
            // The content is the first source's own name, so the first source wins for a file both
            // sources hold.
            Assert.Equal("DATA/HAUSDATA.DAT", File.ReadAllText(Path.Combine(target, "DATA", "HAUSDATA.DAT")));
            Assert.Equal((FileAttributes)0, File.GetAttributes(Path.Combine(target, "MUSIK", "TITEL.MID")) & FileAttributes.ReadOnly);
            Assert.True(File.Exists(Path.Combine(target, "MAPS", "SAVE.MAP")));
            Assert.Equal(0, GameData.SizeMb(sources, target));

            // Into a folder that already holds a game: no save games, but the tutorial.
            string other = Temp.Game(Path.Combine(dir, "other"));
            File.WriteAllText(Path.Combine(other, "DATA", "HAUSDATA.DAT"), "mine");
            GameData.Copy(new string[] { first }, other, null, null);
            Assert.Equal("mine", File.ReadAllText(Path.Combine(other, "DATA", "HAUSDATA.DAT")));
            // The save game is skipped because the target already held a game, while the tutorial
            // map is still copied.
            Assert.False(File.Exists(Path.Combine(other, "MAPS", "SAVE.MAP")));
            Assert.True(File.Exists(Path.Combine(other, "MAPS", "TUTORIAL.MAP")));
        }

        [Fact]
        public void CopyBrokenOffMidFileIsRedoneOnTheNextTry()
        {
            string cd = Temp.Game(Path.Combine(dir, "cd"));
            // (2 << 20) + 1 is 2097153 bytes, which is checked exactly after the retry.
            File.WriteAllBytes(Path.Combine(cd, "DATA", "HAUSDATA.DAT"), new byte[(2 << 20) + 1]);
            string target = Path.Combine(dir, "Spiel");
            // The progress delegate throws on its first call and breaks the copy off. The second
            // call, without a callback, must redo the partial file rather than keep it.
            Assert.Throws<IOException>(delegate { GameData.Copy(new string[] { cd }, target, delegate (long n, long total) { throw new IOException("scratched"); }, null); });
            GameData.Copy(new string[] { cd }, target, null, null);
            Assert.Equal((2 << 20) + 1, new FileInfo(Path.Combine(target, "DATA", "HAUSDATA.DAT")).Length);
        }

        [Fact]
        public void CopyThatMakesNoWholeGameThrows()
        {
            string part = Path.Combine(dir, "part");
            Temp.Game(part);
            // Without TEXTE, the source lacks one of the base folders Temp.Game creates, so the
            // copied result is not a whole game.
            Directory.Delete(Path.Combine(part, "TEXTE"), true);
            // English is forced so the message can be compared word for word.
            T.SetLanguage("en");
            IOException e = Assert.Throws<IOException>(delegate { GameData.Copy(new string[] { part }, Path.Combine(dir, "Spiel"), null, null); });
            Assert.Equal("Game folder " + Path.Combine(dir, "Spiel") + " is incomplete after copying.", e.Message);
        }
    }

    /// <summary>Temporary folders and made-up game folders.</summary>
    static class Temp
    {
        public static string Dir()
        {
            // The GUID in N format is 32 hex digits without dashes, which keeps folders from
            // different runs apart.
            string d = Path.Combine(Path.GetTempPath(), "hptest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        public static void Remove(string d)
        {
            // Uses the program's own delete and skips folders that are already gone.
            if (Directory.Exists(d)) GameData.Delete(d);
        }

        /// <summary>A game folder (DATA/HAUSDATA.DAT, GRAFIK, TEXTE) with more files; each holds its own name.</summary>
        public static string Game(string d, params string[] more)
        {
            List<string> files = new List<string>(new string[] { "DATA/HAUSDATA.DAT", "GRAFIK/TITEL.BMP", "TEXTE/DEUTSCH.TXT" });
            files.AddRange(more);
            foreach (string f in files)
            {
                // Callers write paths with forward slashes; these are turned into the platform
                // separator, and missing folders are created first.
                string path = Path.Combine(d, f.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, f);
            }
            return d;
        }
    }
}
