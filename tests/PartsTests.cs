/*
 * Checks the building blocks the install jobs rest on: translated texts, the ini reader and
 * writer, the settings read through it, locating a game folder, atomic file writes and the painted
 * banner. The assembly attribute makes every test class run one at a time. Each instance works in
 * its own temp folder and resets the language when disposed, so no test inherits another's
 * language or files.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

// T's language, the registry entry and the user's folders are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HolidayPort.Tests
{
    /// <summary>The parts that the jobs rest on: texts, settings, game folder, files, banner.</summary>
    public class PartsTests : IDisposable
    {
        readonly string dir = Temp.Dir();

        public void Dispose()
        {
            T.SetLanguage("auto");
            Temp.Remove(dir);
        }

        [Fact]
        public void TextsFollowTheChosenOrTheSystemLanguage()
        {
            T.SetLanguage("de");
            // Placeholders are filled in argument order, first the drive and then the megabytes.
            Assert.Equal("Zu wenig Platz auf D:\\ (nötig: 716 MB).", T.Get("data_nospace", "D:\\", 716));
            T.SetLanguage("en");
            Assert.Equal("Not enough space on D:\\ (716 MB needed).", T.Get("data_nospace", "D:\\", 716));
            Assert.Equal("Install", T.Get("setup_install"));
            T.SetLanguage("auto");
            // With auto, German follows the current UI culture's two-letter code, so this holds on
            // any machine.
            Assert.Equal(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de", T.German);
        }

        [Fact]
        public void IniKeepsItsLinesAndPlacesNewKeysInTheirSection()
        {
            string path = Path.Combine(dir, PortSettings.File);
            // The file is written with \n endings in the default code page. Save is expected to
            // write \r\n endings and keep comments and blank lines.
            File.WriteAllText(path, "; Starter\n[port]\nscale = 2\n; scale=5\n\n[launcher]\nlang=de\n", Encoding.Default);
            IniDoc ini = IniDoc.Load(path);
            // Lookups ignore the case of section and key, and the spaces around = are dropped, so
            // "scale = 2" reads as 2.
            Assert.Equal("2", ini.Get("PORT", "Scale"));
            // The edited line keeps its own spacing and becomes "scale = 3".
            ini.Set("port", "scale", "3");
            // A new key goes after the section's last non-blank line, here the commented ";
            // scale=5", and before the blank line.
            ini.Set("port", "sound", "0");
            // A missing section is appended at the end after a blank line. Only the first = splits
            // key from value, so the value stays "b=c".
            ini.Set("extra", "a", "b=c");
            ini.Save();
            Assert.Equal("; Starter\r\n[port]\r\nscale = 3\r\n; scale=5\r\nsound=0\r\n\r\n[launcher]\r\nlang=de\r\n\r\n[extra]\r\na=b=c\r\n",
                File.ReadAllText(path, Encoding.Default));
            Assert.Equal("b=c", IniDoc.Load(path).Get("extra", "a"));
        }

        [Fact]
        public void SettingsReadTheirWordsAndClampTheScale()
        {
            string path = Path.Combine(dir, PortSettings.File);
            // Ja and on read as true, while nein and 2 read as false. The absent edge-scroll key
            // comes out true, and scale 9 is clamped to 8.
            File.WriteAllText(path, "[port]\nwindowed=Ja\nvsync=nein\nsound=2\nintro=on\nscale=9\n[launcher]\nlang= EN \nupdate_last=2026-01-01\n");
            PortSettings s = PortSettings.Load(dir);
            Assert.True(s.Windowed);
            Assert.False(s.VSync);
            Assert.False(s.Sound);
            Assert.True(s.Intro);
            Assert.True(s.EdgeScroll);
            Assert.Equal(8, s.Scale);
            // As the setup starts: the launcher's language wins over the system's.
            T.SetLanguage(s.UiLanguage);
            Assert.Equal("Install", T.Get("setup_install"));
            File.WriteAllText(path, "[port]\nscale=-1\n");
            // Values below the range and values that cannot be read both come out as 0.
            Assert.Equal(0, PortSettings.Load(dir).Scale);
            File.WriteAllText(path, "[port]\nscale=x\n");
            Assert.Equal(0, PortSettings.Load(dir).Scale);
        }

        [Fact]
        public void SaveUpdateLastChangesOnlyItsKey()
        {
            string path = Path.Combine(dir, PortSettings.File);
            // Only the value changes; the trailing "# mine" text and the \r\n endings stay as they
            // were.
            File.WriteAllText(path, "[port]\r\nwindowed=yes # mine\r\n[launcher]\r\nupdate_last=2026-01-01\r\n");
            PortSettings.SaveUpdateLast(dir, "2026-12-16");
            Assert.Equal("[port]\r\nwindowed=yes # mine\r\n[launcher]\r\nupdate_last=2026-12-16\r\n", File.ReadAllText(path));
        }

        [Fact]
        public void GameFolderIsFoundFromAFileOrOneLevelDown()
        {
            string game = Temp.Game(Path.Combine(dir, "outer", "HOLIDAY"));
            // A folder counts as a game when it holds the base files; its parent does not.
            Assert.True(GameDir.Valid(game));
            Assert.False(GameDir.Valid(Path.Combine(dir, "outer")));
            File.WriteAllText(Path.Combine(game, "HOLIDAY.EXE"), "");
            // Normalize maps a file inside the game to its folder and a folder one level above the
            // game down to it. The temp folder, two levels up, and the empty string both give
            // null.
            Assert.Equal(game, GameDir.Normalize(Path.Combine(game, "HOLIDAY.EXE")));
            Assert.Equal(game, GameDir.Normalize(Path.Combine(dir, "outer")));
            Assert.Null(GameDir.Normalize(dir));
            Assert.Null(GameDir.Normalize(""));
        }

        [Fact]
        public void WriteAtomicReplacesAReadOnlyFile()
        {
            string path = Path.Combine(dir, "sub", "a.txt");
            // The missing sub folder is created as well.
            FileUtil.WriteAtomic(path, new byte[] { 1 });
            File.SetAttributes(path, FileAttributes.ReadOnly);
            // The write must replace a read-only file and leave no .tmp file behind.
            FileUtil.WriteAtomic(path, new byte[] { 2, 3 });
            Assert.Equal(new byte[] { 2, 3 }, File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".tmp"));
        }

        [Fact]
        public void BannerShowsTheTitlePictureOrThePaintedScene()
        {
            string game = Temp.Game(Path.Combine(dir, "HOLIDAY"));
            using (Bitmap title = new Bitmap(64, 48))
            {
                using (Graphics g = Graphics.FromImage(title)) g.Clear(Color.Red);
                // A solid red picture is saved under the file name the banner looks for.
                title.Save(Path.Combine(game, "GRAFIK", "TIT64X48.BMP"), System.Drawing.Imaging.ImageFormat.Bmp);
            }
            Banner.SetGameDir(game);
            Color withPicture = Paint();
            // dir holds no game, so the banner paints its own scene instead.
            Banner.SetGameDir(dir);
            Color scene = Paint();
            // The banner keeps the game folder in static state, so it is cleared here to stop it
            // leaking into other tests.
            Banner.SetGameDir(null);
            Assert.True(withPicture.R > 200 && withPicture.G < 40 && withPicture.B < 40, withPicture.ToString());
            // The sky's top is a dark blue.
            Assert.True(scene.B > scene.R && scene.R < 60, scene.ToString());
        }

        static Color Paint()
        {
            using (Bitmap b = new Bitmap(560, 120))
            {
                using (Graphics g = Graphics.FromImage(b)) Banner.Paint(g, new Rectangle(0, 0, 560, 120), "tag");
                // This pixel near the top left falls inside both the picture and the sky.
                return b.GetPixel(10, 4);
            }
        }
    }
}
