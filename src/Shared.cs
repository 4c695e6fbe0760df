/*
 * Finds and checks the game folder, and reads and writes the port's INI settings without losing
 * comments or layout. GameDir.Valid decides what counts as a game folder, and both Normalize and
 * Find build on it. PortSettings.Load reads every value through one IniDoc that it keeps. Save
 * writes the values back through that same document, whose own Save hands the whole text to
 * FileUtil.WriteAtomic. IniDoc holds all lines in order and edits only the line of a key, so keys
 * and sections it does not know survive a save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace HolidayPort
{
    /// <summary>Spielordner ermitteln und prüfen.</summary>
    internal static class GameDir
    {
        /// <summary>Gültig, wenn DATA/HAUSDATA.DAT da ist und die Ordner GRAFIK und TEXTE.</summary>
        public static bool Valid(string dir)
        {
            try
            {
                return !string.IsNullOrEmpty(dir)
                    && File.Exists(Path.Combine(dir, "DATA", "HAUSDATA.DAT"))
                    && Directory.Exists(Path.Combine(dir, "GRAFIK"))
                    && Directory.Exists(Path.Combine(dir, "TEXTE"));
            }
            catch (Exception) { return false; }
        }

        /// <summary>Filme liegen in einem von zwei Unterordnern: FILMHI (Standard) oder FILMLO.</summary>
        public static bool HasFilms(string dir)
        {
            return Directory.Exists(Path.Combine(dir, "FILMHI")) || Directory.Exists(Path.Combine(dir, "FILMLO"));
        }

        /// <summary>Auf den Spielordner hochlaufen, falls eine Datei oder der Elternordner gemeint ist.</summary>
        public static string Normalize(string dir)
        {
            if (string.IsNullOrEmpty(dir)) return null;
            // A path to a file is replaced by its folder. Then the folder itself and after it each
            // direct subfolder are tested, and the first valid one is returned, or null.
            if (File.Exists(dir)) dir = Path.GetDirectoryName(dir);
            if (Valid(dir)) return dir;
            try
            {
                foreach (string sub in Directory.GetDirectories(dir))
                    if (Valid(sub)) return sub;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>Erste passende Ordnerkombination finden.</summary>
        public static string Find()
        {
            HashSet<string> tried = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Each candidate passes through add, which skips null and any folder already tried,
            // compared without case, so a folder reached by two passes is checked only once. It
            // returns the folder only when it is valid.
            Func<string, string> add = delegate(string d) { if (d == null || !tried.Add(d)) return null; return Valid(d) ? d : null; };

            List<string> roots = new List<string>();
            foreach (DriveInfo dr in DriveInfo.GetDrives())
            {
                try
                {
                    if (!dr.IsReady) continue;
                    if (dr.DriveType == DriveType.Fixed || dr.DriveType == DriveType.Removable) roots.Add(dr.RootDirectory.FullName);
                }
                catch (Exception) { }
            }

            string[] names = { "HOLIDAY", "Holiday Island", "HOLIDAYISLAND", "Spiele\\HOLIDAY", "Spiele\\Holiday Island", "Games\\HOLIDAY", "Games\\Holiday Island", "Sunflowers\\HOLIDAY", "Sunflowers\\Holiday Island" };
            // The first pass checks the fixed folder names directly under each drive root, e.g.
            // C:\Games\HOLIDAY. Drives are taken in the order DriveInfo.GetDrives lists them, and
            // names in array order.
            foreach (string root in roots)
                foreach (string name in names)
                {
                    string hit = add(Path.Combine(root, name));
                    if (hit != null) return hit;
                }

            // Typische Programmordner
            foreach (string programs in new string[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) })
            {
                foreach (string name in new string[] { "HOLIDAY", "Holiday Island", "Sunflowers\\Holiday Island" })
                {
                    // GetFolderPath yields an empty string when the folder does not exist on the
                    // system. Path.Combine would then give a relative path, so that entry is
                    // skipped.
                    string hit = programs.Length > 0 ? add(Path.Combine(programs, name)) : null;
                    if (hit != null) return hit;
                }
            }

            // Eine und zwei Ebenen tief
            foreach (string root in roots)
            {
                string[] children;
                // The last pass checks every folder one and two levels below each root, in the
                // order the file system lists them. Roots or children that cannot be listed, for
                // lack of rights for instance, are skipped; a child itself is still tested before
                // its listing is tried.
                try { children = Directory.GetDirectories(root); } catch (Exception) { continue; }
                foreach (string child in children)
                {
                    string hit = add(child);
                    if (hit != null) return hit;
                    string[] grand;
                    try { grand = Directory.GetDirectories(child); } catch (Exception) { continue; }
                    foreach (string g in grand)
                    {
                        hit = add(g);
                        if (hit != null) return hit;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>Schreibende INI-Datei unter Erhalt aller Kommentar- und Trennzeilen.</summary>
    internal class IniDoc
    {
        private readonly List<string> lines;
        private readonly string path;
        private IniDoc(string path, List<string> lines) { this.path = path; this.lines = lines; }

        public static IniDoc Load(string path)
        {
            // A missing file starts an empty document, which Save then creates. The file is read
            // and written with Encoding.Default both ways.
            List<string> l = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
            return new IniDoc(path, l);
        }

        public string Get(string section, string key, string fallback = null)
        {
            int i = Find(section, key);
            if (i < 0) return fallback;
            // The value is everything after the first '=', trimmed. A present key with nothing
            // after it gives an empty string, not the fallback.
            string raw = lines[i]; return raw.Substring(raw.IndexOf('=') + 1).Trim();
        }

        public void Set(string section, string key, string value)
        {
            int i = Find(section, key);
            if (i >= 0)
            {
                string raw = lines[i]; int eq = raw.IndexOf('=');
                // An existing line keeps its key text and indentation up to the '=', plus one
                // space after it if there was one, and the rest is replaced. For example, '  scale
                // = 2' set to 3 becomes '  scale = 3'.
                string name = raw.Substring(0, eq + 1), gap = eq + 1 < raw.Length && raw[eq + 1] == ' ' ? " " : "";
                lines[i] = name + gap + value; return;
            }
            int s = FindSection(section);
            // A missing section is appended at the end. A blank separator line goes before it
            // unless the file is empty or already ends with a blank line.
            if (s < 0) { if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0) lines.Add(""); lines.Add("[" + section + "]"); lines.Add(key + "=" + value); return; }
            // Inside an existing section, the new key goes after its last non-blank line. With
            // '[port]', 'a=1', '', '[fixes]', the search stops at '[fixes]' and steps back over
            // the blank line, so 'b=0' lands before it and the separator is kept.
            int insert = s + 1;
            while (insert < lines.Count && !lines[insert].TrimStart().StartsWith("[")) insert++;
            while (insert > s + 1 && lines[insert - 1].Trim().Length == 0) insert--;
            lines.Insert(insert, key + "=" + value);
        }

        public void Save()
        {
            // Lines are joined with CRLF and the text ends with one, whatever line endings the
            // file had.
            string text = string.Join("\r\n", lines) + "\r\n";
            FileUtil.WriteAtomic(path, Encoding.Default.GetBytes(text));
        }

        private int FindSection(string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                // Section names match without case and ignore spaces inside the brackets. With
                // duplicate sections, the first one is used.
                if (t.StartsWith("[") && t.EndsWith("]") && string.Equals(t.Substring(1, t.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        private int Find(string section, string key)
        {
            int s = FindSection(section); if (s < 0) return -1;
            for (int i = s + 1; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                // The search ends at the next section header, and lines starting with ';' or '#'
                // are never taken for keys. Lines whose first character is '=' have no key and are
                // skipped; with duplicate keys, the first one wins.
                if (t.StartsWith("[")) break;
                if (t.StartsWith(";") || t.StartsWith("#")) continue;
                int eq = t.IndexOf('=');
                if (eq > 0 && string.Equals(t.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }

    /// <summary>Einstellungen für Starter und Spiel (holiday_port.ini).</summary>
    internal class PortSettings
    {
        public const string File = "holiday_port.ini";
        private readonly IniDoc ini;
        public string DataDir;
        public bool Windowed, Original, VSync = true, Sound = true, Intro = true, EdgeScroll = true;
        public bool FixMeldung = true, FixFenster = true, FixVorn = true, FixSabotage = true, FixLangeNamen = true;
        public int Scale;
        public string UiLanguage = "auto";
        public bool UpdateCheck = true;
        public string UpdateLast = "";

        private PortSettings(IniDoc ini) { this.ini = ini; }

        private static bool B(string v, bool def)
        {
            // Only a missing key yields the default. Any present value outside the listed true
            // words, such as '2' or an empty value, reads as false.
            if (v == null) return def; v = v.Trim().ToLowerInvariant();
            return v == "1" || v == "true" || v == "ja" || v == "yes" || v == "on";
        }

        public static PortSettings Load(string dir)
        {
            PortSettings s = new PortSettings(IniDoc.Load(Path.Combine(dir, File)));
            IniDoc d = s.ini;
            s.DataDir = d.Get("port", "data_dir", null);
            s.Windowed = B(d.Get("port", "windowed", null), false);
            // Scale is clamped to 0..8, and text that is not an integer gives 0. For example, '12'
            // becomes 8 and '-3' becomes 0.
            int scale; s.Scale = int.TryParse(d.Get("port", "scale", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out scale) ? Math.Max(0, Math.Min(8, scale)) : 0;
            s.VSync = B(d.Get("port", "vsync", null), true);
            s.Sound = B(d.Get("port", "sound", null), true);
            s.Intro = B(d.Get("port", "intro", null), true);
            s.Original = B(d.Get("port", "original", null), false);
            s.EdgeScroll = B(d.Get("port", "edge_scroll", null), true);
            s.FixMeldung = B(d.Get("fixes", "meldung_nach_laden", null), true);
            s.FixFenster = B(d.Get("fixes", "fenster_im_bild", null), true);
            s.FixVorn = B(d.Get("fixes", "fenster_vorn_halten", null), true);
            s.FixSabotage = B(d.Get("fixes", "sabotage_im_bild", null), true);
            s.FixLangeNamen = B(d.Get("fixes", "lange_dateinamen", null), true);
            // The language code is trimmed and lower-cased so that 'DE' still matches the exact
            // 'de' that T.SetLanguage compares against.
            s.UiLanguage = (d.Get("launcher", "lang", "auto") ?? "auto").Trim().ToLowerInvariant();
            s.UpdateCheck = B(d.Get("launcher", "update_check", null), true);
            s.UpdateLast = (d.Get("launcher", "update_last", "") ?? "").Trim();
            return s;
        }

        /// <summary>
        /// Writes 1 and 0, both of which B reads back to the same value.
        /// </summary>
        private static string V(bool b) { return b ? "1" : "0"; }

        /// <summary>Datum der letzten Update-Prüfung allein sichern.</summary>
        public static void SaveUpdateLast(string dir, string day)
        {
            // Loads the file afresh and changes only update_last, leaving all other lines as they
            // are on disk.
            IniDoc doc = IniDoc.Load(Path.Combine(dir, File));
            doc.Set("launcher", "update_last", day);
            doc.Save();
        }

        public void Save()
        {
            // An empty DataDir or UpdateLast writes nothing, so an existing line for it stays as
            // it was. All other settings are always written, which adds any keys that are missing.
            if (!string.IsNullOrEmpty(DataDir)) ini.Set("port", "data_dir", DataDir);
            ini.Set("port", "windowed", V(Windowed));
            ini.Set("port", "scale", Scale.ToString(CultureInfo.InvariantCulture));
            ini.Set("port", "vsync", V(VSync));
            ini.Set("port", "sound", V(Sound));
            ini.Set("port", "intro", V(Intro));
            ini.Set("port", "original", V(Original));
            ini.Set("port", "edge_scroll", V(EdgeScroll));
            ini.Set("fixes", "meldung_nach_laden", V(FixMeldung));
            ini.Set("fixes", "fenster_im_bild", V(FixFenster));
            ini.Set("fixes", "fenster_vorn_halten", V(FixVorn));
            ini.Set("fixes", "sabotage_im_bild", V(FixSabotage));
            ini.Set("fixes", "lange_dateinamen", V(FixLangeNamen));
            ini.Set("launcher", "lang", UiLanguage);
            ini.Set("launcher", "update_check", V(UpdateCheck));
            if (!string.IsNullOrEmpty(UpdateLast)) ini.Set("launcher", "update_last", UpdateLast);
            ini.Save();
        }
    }

    internal static class FileUtil
    {
        /// <summary>Datei über Umbenennen ersetzen – ein Absturz beim Schreiben hinterlässt keine halbe Datei.</summary>
        public static void WriteAtomic(string path, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            string tmp = path + ".tmp";
            // The data goes to path plus '.tmp' first, overwriting a leftover from an earlier run.
            // The target is touched only once that write has finished.
            File.WriteAllBytes(tmp, data);
            if (File.Exists(path))
            {
                // Clearing attributes such as read-only lets File.Replace overwrite the target. No
                // backup file is kept.
                File.SetAttributes(path, FileAttributes.Normal);
                File.Replace(tmp, path, null);
            }
            else File.Move(tmp, path);
        }
    }
}
