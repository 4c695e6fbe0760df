/*
 * Holds the launcher's and setup's texts in German and English, along with the colours, sizes and
 * font of their windows. T.German selects the column that every T.Get call reads, so SetLanguage
 * only affects texts fetched after it runs; strings fetched earlier stay in the old language.
 * Theme.S converts sizes given for 96 dpi to the screen's dpi, reading the dpi once and caching it
 * in a static field. Display creates the fonts the banner draws with.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace HolidayPort
{
    /// <summary>Sprache des Starters. "auto" folgt der Systemsprache.</summary>
    internal static class T
    {
        /// <summary>
        /// Starts from the system's UI language before any setting is applied, so texts are German
        /// only when that language is German.
        /// </summary>
        public static bool German = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";

        public static void SetLanguage(string lang)
        {
            // Only the exact codes 'de' and 'en' force a language. 'auto', null, 'DE' or any other
            // value falls back to the system's UI language, as at start-up.
            if (lang == "de") German = true;
            else if (lang == "en") German = false;
            else German = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
        }

        /// <summary>Text des Schlüssels in der aktuellen Sprache, mit args in {0}, {1} ….</summary>
        public static string Get(string key, params object[] args)
        {
            // Column 0 holds German and column 1 English. An unknown key throws
            // KeyNotFoundException, because the dictionary's default comparer matches keys
            // exactly. A text needing more arguments than given throws FormatException;
            // 'gfx_monitor', for instance, needs four. Literal braces in a text would have to be
            // doubled. Example: with German false, Get("upd_loading", 42) gives 'Downloading
            // update … 42 %'.
            return string.Format(S[key][German ? 0 : 1], args);
        }

        /// <summary>
        /// Maps each key to a pair of texts, German first and English second; every entry has both.
        /// The 'fix_' keys are the key names of the INI file's [fixes] section with 'fix_' in
        /// front. The highest placeholder in a text sets how many arguments Get needs:
        /// setup_source_size, data_nospace, uninst_saves and setup_update_failed take two each,
        /// gfx_monitor four, and the other texts with {0} take one.
        /// </summary>
        private static readonly Dictionary<string, string[]> S = new Dictionary<string, string[]>
        {
            { "title", new[] { "Holiday Island - Port", "Holiday Island - Port" } },
            { "nav_gfx", new[] { "Grafik", "Graphics" } },
            { "nav_sound", new[] { "Ton", "Sound" } },
            { "nav_game", new[] { "Spiel", "Game" } },
            { "nav_info", new[] { "Info", "About" } },
            { "btn_play", new[] { "SPIELEN", "PLAY" } },
            { "btn_apply", new[] { "Übernehmen", "Apply" } }, { "btn_close", new[] { "Schließen", "Close" } }, { "btn_browse", new[] { "Ändern …", "Change …" } },
            { "motto", new[] { "Ab in den Urlaub!", "Off on holiday!" } }, { "on", new[] { "An", "On" } }, { "off", new[] { "Aus", "Off" } },
            { "gfx_mode", new[] { "Anzeige", "Display" } }, { "gfx_full", new[] { "Vollbild", "Fullscreen" } }, { "gfx_window", new[] { "Fenster", "Window" } }, { "gfx_scale", new[] { "Vergrößerung", "Scaling" } }, { "gfx_auto", new[] { "Automatisch", "Automatic" } },
            { "gfx_vsync", new[] { "VSync", "VSync" } },
            { "gfx_monitor", new[] { "Erkannte Monitorauflösung {0} x {1} – Spielfläche {2} x {3}", "Detected monitor resolution {0} x {1} – play area {2} x {3}" } },
            { "snd_on", new[] { "Ton und Musik", "Sound and music" } },
            { "snd_hint", new[] { "Lautstärken und Musikstücke gibt es im Spiel unter Optionen.", "Volumes and music tracks are in the game's options." } },
            { "game_dir", new[] { "Spielordner", "Game folder" } },
            { "game_mode", new[] { "Spielweise", "Mode" } },
            { "game_fixed", new[] { "Mit Korrekturen", "With fixes" } },
            { "game_original", new[] { "Originalgetreu", "As the original" } },
            { "fix_meldung_nach_laden", new[] { "Meldung nach dem Laden", "News after loading" } },
            { "fix_fenster_im_bild", new[] { "Fenster im Bild halten", "Keep windows on screen" } },
            { "fix_fenster_vorn_halten", new[] { "Menüs beim Bauen sichtbar lassen", "Keep menus visible while building" } },
            { "fix_sabotage_im_bild", new[] { "Sabotagemenü im Bild halten", "Keep sabotage menu on screen" } },
            { "fix_lange_dateinamen", new[] { "Lange Dateinamen anzeigen", "Show long file names" } },
            { "game_intro", new[] { "Vorspann", "Intro" } },
            { "game_edge", new[] { "Scrollen am Bildrand", "Edge scrolling" } },
            { "game_ui_lang", new[] { "Sprache des Starters", "Launcher language" } },
            { "lang_auto", new[] { "Automatisch", "Automatic" } },
            { "dir_missing", new[] { "Spielordner fehlt – bitte den Ordner mit HOLIDAY.EXE wählen",
                "Game folder missing – please choose the folder with HOLIDAY.EXE" } },
            { "dir_bad", new[] { "Kein Holiday-Island-Ordner (DATA, GRAFIK, TEXTE fehlen)",
                "Not a Holiday Island folder (DATA, GRAFIK, TEXTE missing)" } },
            { "dir_nofilms", new[] { "Filme fehlen – das Spiel läuft ohne Filme", "Movies missing – the game runs without them" } },
            { "dir_pick", new[] { "Ordner von Holiday Island wählen (mit HOLIDAY.EXE und DATA)",
                "Choose the Holiday Island folder (with HOLIDAY.EXE and DATA)" } },
            { "info_text", new[] { "Holiday Island Port von Ole Hafenmann – Nachbau von Holiday Island (Sunflowers, 1996) für Windows 10/11, nach dem Code des Originals. Spieldateien kommen aus Ihrer eigenen Installation.\n\nSDL3 (zlib-Lizenz)\nTasten im Spiel: Pfeile scrollen, Q/E drehen, 1–8 Vergrößerung, F12 Bildschirmfoto",
                                   "Holiday Island Port by Ole Hafenmann – a rebuild of Holiday Island (Sunflowers, 1996) for Windows 10/11, following the original's code. Game files come from your own installation.\n\nSDL3 (zlib license)\nKeys in the game: arrows scroll, Q/E rotate, 1–8 scaling, F12 screenshot" } },
            { "info_folder", new[] { "Spielordner öffnen", "Open game folder" } },
            { "info_uninstall", new[] { "Port entfernen …", "Uninstall port …" } },
            { "st_saved", new[] { "Einstellungen gespeichert", "Settings saved" } },
            { "st_nogame", new[] { "Spielordner fehlt", "Game folder missing" } },
            { "st_noport", new[] { "holiday_port.exe nicht gefunden", "holiday_port.exe not found" } },
            { "st_running", new[] { "Holiday Island Port läuft bereits", "Holiday Island Port is already running" } },
            { "err_start", new[] { "Start fehlgeschlagen: {0}", "Could not start: {0}" } },

            { "upd_auto", new[] { "Einmal am Tag nach Updates suchen", "Look for updates once a day" } },
            { "upd_check", new[] { "Jetzt suchen", "Check now" } },
            { "upd_install", new[] { "Update {0} installieren", "Install update {0}" } },
            { "upd_page", new[] { "Seite öffnen", "Open page" } },
            { "upd_checking", new[] { "Suche nach Updates …", "Looking for updates …" } },
            { "upd_none", new[] { "Version {0} ist die neueste.", "Version {0} is the latest." } },
            { "upd_found", new[] { "Neue Version {0} verfügbar – unter Info installieren",
                "New version {0} available – install it under About" } },
            { "upd_found_info", new[] { "Neue Version {0} verfügbar.", "New version {0} available." } },
            { "upd_failed", new[] { "Keine Verbindung zu GitHub: {0}", "Could not reach GitHub: {0}" } },
            { "upd_manual", new[] { "Diese Kopie wurde nicht mit dem Setup installiert – bitte von der Seite laden.",
                "This copy was not installed with the setup – please download it from the page." } },
            { "upd_ask", new[] { "Holiday Island Port {0} herunterladen und installieren?\n\nDer Starter schließt sich und öffnet sich nach dem Update wieder. Einstellungen, Spielstände und Spieldaten bleiben erhalten.",
                "Download and install Holiday Island Port {0}?\n\nThe launcher closes and opens again after the update. Settings, save games and game data are kept." } },
            { "upd_loading", new[] { "Lade Update … {0} %", "Downloading update … {0} %" } },
            { "upd_noasset", new[] { "Die Veröffentlichung enthält kein Setup.", "The release contains no setup." } },
            { "upd_nosha", new[] { "Die Veröffentlichung nennt keine Prüfsumme – Update abgebrochen.",
                "The release names no checksum – update cancelled." } },
            { "upd_badsha", new[] { "Prüfsumme des Downloads stimmt nicht – Update abgebrochen.",
                "The download's checksum does not match – update cancelled." } },
            { "setup_update_failed", new[] { "Das Update ist fehlgeschlagen:\n{0}\n\nProtokoll: {1}",
                "The update failed:\n{0}\n\nLog: {1}" } },

            { "setup_title", new[] { "Holiday Island Port - Setup", "Holiday Island Port - Setup" } },
            { "setup_target", new[] { "Installieren nach", "Install to" } },
            { "setup_install", new[] { "Installieren", "Install" } },
            { "setup_update", new[] { "Aktualisieren", "Update" } },
            { "setup_uninstall", new[] { "Entfernen", "Uninstall" } },
            { "setup_installed", new[] { "Installiert: Version {0}", "Installed: version {0}" } },
            { "setup_shortcut", new[] { "Verknüpfung auf dem Desktop", "Desktop shortcut" } },
            { "setup_done", new[] { "Fertig. Holiday Island Port ist installiert.", "Done. Holiday Island Port is installed." } },
            { "setup_removed", new[] { "Holiday Island Port wurde entfernt.", "Holiday Island Port has been removed." } },
            { "setup_failed", new[] { "Fehler: {0}", "Error: {0}" } },
            { "setup_running", new[] { "Bitte zuerst Holiday Island Port und den Starter schließen.",
                "Please close Holiday Island Port and its launcher first." } },
            { "setup_start", new[] { "Starter öffnen", "Open launcher" } },

            { "setup_source", new[] { "Spieldaten übernehmen von", "Copy the game data from" } },
            { "setup_source_size", new[] { "{0}  (noch {1} MB)", "{0}  ({1} MB to copy)" } },
            { "setup_source_done", new[] { "{0}  (bereits übernommen)", "{0}  (already copied)" } },
            { "setup_source_cd", new[] { "CD {0}", "CD {0}" } },
            { "setup_source_none", new[] { "Kein Spiel gefunden: Ordner des Originals oder CD-Laufwerk wählen",
                "No game found: choose the original game folder or the CD drive" } },
            { "setup_source_have", new[] { "Bereits übernommen (Ordner Spiel im Programmordner)",
                "Already copied (folder Spiel in the program folder)" } },
            { "source_pick", new[] { "Ordner des Originalspiels oder CD-Laufwerk wählen",
                "Choose the original game folder or the CD drive" } },
            { "source_invalid", new[] { "Dort liegt kein Holiday Island (DATA, GRAFIK und TEXTE fehlen).",
                "No Holiday Island there (DATA, GRAFIK and TEXTE are missing)." } },
            { "data_copying", new[] { "Kopiere Spieldaten … {0} %", "Copying the game data … {0} %" } },
            { "data_done", new[] { "Fertig. Holiday Island Port und die Spieldaten sind installiert.",
                "Done. Holiday Island Port and the game data are installed." } },
            { "data_failed", new[] { "Port installiert, Spieldaten unvollständig: {0}",
                "Port installed, game data incomplete: {0}" } },
            { "data_nogame", new[] { "Port installiert, ohne Spieldaten: im Starter unter „Spiel“ den Spielordner wählen.",
                "Port installed without game data: choose the game folder in the launcher under \"Game\"." } },
            { "data_nospace", new[] { "Zu wenig Platz auf {0} (nötig: {1} MB).", "Not enough space on {0} ({1} MB needed)." } },
            { "data_incomplete", new[] { "Spielordner {0} ist nach dem Kopieren unvollständig.", "Game folder {0} is incomplete after copying." } },
            { "uninst_saves", new[] { "Eigene Spielstände ({0}) vorher sichern nach {1}", "Back up my save games ({0}) to {1} first" } },
            { "setup_removed_saves", new[] { "Holiday Island Port wurde entfernt. Spielstände gesichert in {0}.",
                "Holiday Island Port has been removed. Save games backed up to {0}." } },
            { "shortcut_launcher", new[] { "Holiday Island Port", "Holiday Island Port" } },
            { "shortcut_uninstall", new[] { "Holiday Island Port entfernen", "Uninstall Holiday Island Port" } },
        };
    }

    /// <summary>Farben, Maße und Schrift der Fenster.</summary>
    internal static class Theme
    {
        /// <summary>The dark background that the title picture fades into.</summary>
        public static readonly Color Back = Color.FromArgb(20, 24, 32);
        /// <summary>The light warm colour of the title.</summary>
        public static readonly Color Accent = Color.FromArgb(255, 224, 170);
        /// <summary>The colour of the tag.</summary>
        public static readonly Color Brass = Color.FromArgb(205, 170, 90);
        /// <summary>The line under the banner.</summary>
        public static readonly Color Border = Color.FromArgb(70, 76, 88);

        /// <summary>
        /// Horizontal dpi of the screen. Zero means not yet read; S fills it on first use and
        /// applies it to vertical sizes too.
        /// </summary>
        private static float dpi;

        /// <summary>Eine für 96 dpi angegebene Größe, auf die dpi des Bildschirms umgerechnet.</summary>
        public static int S(int px)
        {
            // The screen's dpi is read once; it does not change while the setup runs.
            if (dpi == 0) using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) dpi = g.DpiX;
            // Rounds to the nearest whole pixel with Math.Round's default to-even rule. At 144 dpi
            // S(80) is 120, and at 120 dpi S(10) gives 12.5, which rounds to 12. Negative sizes
            // scale the same way.
            return (int)Math.Round(px * dpi / 96f);
        }

        /// <summary>Schrift für die Beschriftung des Banners.</summary>
        public static Font Display(float size, FontStyle style)
        {
            // The size is in points and is not passed through S. Each call makes a new Font, which
            // the caller must dispose, as Banner does with using blocks.
            return new Font("Segoe UI", size, style);
        }
    }
}
