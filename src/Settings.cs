/*
 * Binds the mod's options in the BepInEx ConfigFile given to Init and exposes them as static
 * properties, plus a marker colour derived from the Colour text. Init must run before Update or
 * any property is read, since they use _file and the bound entries. Update compares the file's
 * last write time at most once a second; when it changes, it reloads the file and reruns Apply.
 * Version counts Apply calls: one in Init and one per successful reload.
 */
using BepInEx.Configuration;
using System;
using System.IO;
using UnityEngine;

namespace GTFOLogTracker;

/// <summary>
/// The mod's settings in its own config file, read again when the file
/// changes while the game runs.
/// </summary>
internal static class Settings
{
    static ConfigFile _file;
    /// <summary>
    /// _written is the last write time seen; _lookAt is the unscaled time of the next check.
    /// </summary>
    static DateTime _written;
    static float _lookAt;

    static ConfigEntry<bool> _menu, _done, _reader, _markers, _command, _logsCount, _others;
    static ConfigEntry<string> _colour;
    public static int Version { get; private set; }

    /// <summary>
    /// Each property reads the entry's current Value, so a reload shows at once. They are null
    /// until Init runs.
    /// </summary>
    public static bool Menu => _menu.Value;
    public static bool ShowDone => _done.Value;
    public static bool Reader => _reader.Value;
    public static bool Markers => _markers.Value;
    public static bool Command => _command.Value;
    public static bool LogsCount => _logsCount.Value;
    public static bool Others => _others.Value;
    public static Color MarkerColour { get; private set; }
    public static string MarkerHex { get; private set; }

    /// <summary>
    /// The switches that the game's settings page shows, in its order; each is bound to the entry of
    /// the same section and key in Init.
    /// </summary>
    public static readonly Switch[] All =
    {
        new("Rundown page", "Counts", "Log counts", "Under each expedition, above the tier marker and on each rundown button: the achievement logs read."),
        new("Rundown page", "Levels done", "Counts of levels done", "Expeditions whose logs are all read show their count too, greyed."),
        new("Rundown page", "Read logs button", "READ LOGS button", "Above CREDITS: READ LOGS, to read again the logs you have read."),
        new("Markers", "Terminals", "Terminal markers", "In a level: a marker on every terminal that holds an achievement log not read yet."),
        new("Terminal", "FIND_LOGS", "FIND_LOGS command", "At any terminal, FIND_LOGS lists the terminals holding a log still needed."),
        new("Terminal", "Count under LOGS", "Count under LOGS", "A terminal's LOGS list ends with the logs read and the files still needed."),
        new("Lobby", "Logs others need", "Logs others need", "In a lobby: share the logs read with the other players who have this mod, and show theirs."),
    };

    public static void Init(ConfigFile config)
    {
        _file = config;
        // Bind takes section, key, default and description; the returned entry holds the file's
        // value, or the default when there is none.
        _menu = config.Bind("Rundown page", "Counts", true,
            "On the rundown page: under each expedition how many of its achievement logs are read "
            + "(LOGS 1/3), beside the rundown's sectors cleared the rundown's and all rundowns' "
            + "counts, and in an expedition's window the zones whose logs are still missing.");
        _done = config.Bind("Rundown page", "Levels done", true,
            "Expeditions whose logs are all read show their count too, greyed. Off: only expeditions "
            + "with a log still missing show one.");
        _reader = config.Bind("Rundown page", "Read logs button", true,
            "On the rundown page, above CREDITS: READ LOGS opens the rundown's logs you have read, to "
            + "read them again (in the game's popup, one at a time; D-pad or arrow keys left/right turn "
            + "the pages, up/down go from log to log).");
        _markers = config.Bind("Markers", "Terminals", false,
            "In a level: a marker on every terminal that holds an achievement log not read yet (a "
            + "terminal icon; looked at: the file's name, its zone and the distance). It goes once "
            + "the log is read, by anyone in the lobby. Off: FIND_LOGS at any terminal tells where "
            + "they are.");
        _colour = config.Bind("Markers", "Colour", "#5CE1A6",
            "The markers' colour, as #RRGGBB. Green by default, apart from the players' ping colours.");
        _command = config.Bind("Terminal", "FIND_LOGS", true,
            "At any terminal the command FIND_LOGS lists the level's terminals holding an achievement "
            + "log you haven't read, with their zone and the file to READ. Only on your own screen.");
        _logsCount = config.Bind("Terminal", "Count under LOGS", true,
            "The terminal's LOGS list ends with how many achievement logs you have read "
            + "(75 / 188) and which of its files you still need.");
        _others = config.Bind("Lobby", "Logs others need", false,
            "In a lobby, host or client: the logs you have read are shared with the other players "
            + "who have this mod with this setting on, and theirs shown: FIND_LOGS, LOGS and the "
            + "markers include the logs they still need, saying who needs them (a log read by anyone "
            + "in the lobby counts for everyone), and an expedition's window their counts. Shared "
            + "through the Steam lobby; players without the mod see nothing of it.");
        // The entries bound above, so that a switch and its property read one value.
        foreach (var s in All) s.Entry = config.Bind(s.Section, s.Key, s.Default, s.Help);

        Apply();
        // Recorded after Init, so an unchanged file causes no reload on the first check.
        _written = Written();
    }

    /// <summary>
    /// A switch flipped on the settings page, written to the file at once.
    /// </summary>
    public static void Set(Switch s, bool on)
    {
        s.Entry.Value = on;
        _file.Save();
        // The file written here is no edit to read again.
        _written = Written();
        Plugin.L.LogInfo($"settings: {s.Section} / {s.Key} {(on ? "on" : "off")}");
    }

    /// <summary>
    /// Watches the config file for edits, a second apart.
    /// </summary>
    public static void Update()
    {
        // Unscaled time, so pausing or changing the time scale does not change the one-second
        // spacing.
        if (Time.unscaledTime < _lookAt) return;
        _lookAt = Time.unscaledTime + 1f;

        var now = Written();
        // Any difference triggers a reload, even an earlier time. If Written keeps failing, both
        // values are MinValue and nothing happens.
        if (now == _written) return;
        // Updated before the reload, so a reload that throws is not retried until the file changes
        // again.
        _written = now;
        try
        {
            _file.Reload();
            Apply();
            Plugin.L.LogInfo($"settings read again: counts {(Menu ? "on" : "off")}, levels done "
                + $"{(ShowDone ? "shown" : "hidden")}, READ LOGS {(Reader ? "on" : "off")}, "
                + $"markers {(Markers ? "on" : "off")} in {MarkerHex}, FIND_LOGS {(Command ? "on" : "off")}, "
                + $"count under LOGS {(LogsCount ? "on" : "off")}, logs others need {(Others ? "on" : "off")}");
        }
        catch (Exception ex) { Plugin.L.LogWarning($"settings: {ex.Message}"); }
    }

    /// <summary>
    /// Loads the colour, the default one where it isn't #RRGGBB, and steps
    /// the version.
    /// </summary>
    static void Apply()
    {
        // Example: " 5ce1a6" becomes "#5ce1a6", which passes and gives MarkerHex "#5CE1A6".
        var value = (_colour.Value ?? "").Trim();
        if (!value.StartsWith("#")) value = "#" + value;
        // The length check rejects forms the parser accepts, such as "#FFF" or "#RRGGBBAA"; both
        // fall back to the default.
        if (!ColorUtility.TryParseHtmlString(value, out var colour) || value.Length != 7)
        {
            Plugin.L.LogWarning($"settings: Colour '{_colour.Value}' isn't #RRGGBB; #5CE1A6 instead");
            value = "#5CE1A6";
            // Parsed again so that colour holds the default.
            ColorUtility.TryParseHtmlString(value, out colour);
        }
        MarkerColour = colour;
        MarkerHex = value.ToUpperInvariant();
        Version++;
    }

    static DateTime Written()
    {
        // MinValue on any exception.
        try { return File.GetLastWriteTimeUtc(_file.ConfigFilePath); }
        catch { return DateTime.MinValue; }
    }
}
