namespace GTFOLogTracker;

using System.Collections.Generic;
using GameData;

// The achievement logs of every rundown, learnt once from the game's data blocks: each one's text id, its
// expedition, the zone and the terminal file that hold it. Which of them are read is the game's own record,
// asked at each call, so a log read at a terminal counts at once.
static class Logs
{
    public sealed class Place { public uint Id; public string Where; public string File; }

    static readonly List<uint> Rundowns = new();
    static readonly Dictionary<uint, string> Names = new();
    static readonly Dictionary<uint, List<(ExpeditionInTierData exp, string name)>> ByRundown = new();
    static readonly Dictionary<nint, List<Place>> ByExpedition = new();
    static readonly HashSet<uint> All = new();

    public static bool Known { get; private set; }
    public static int Total => All.Count;
    public static int ReadCount
    {
        get
        {
            var read = 0;
            foreach (var id in All) if (IsRead(id)) read++;
            return read;
        }
    }

    // The game's data blocks come in after the plug-in loads, so they are looked for each frame until there.
    public static void Update()
    {
        if (Known) return;
        var rundowns = RundownDataBlock.GetAllBlocks();
        if (rundowns == null || rundowns.Count == 0) return;
        foreach (var rundown in rundowns)
        {
            var wanted = new HashSet<uint>(rundown.AchievementLogs);
            var expeditions = new List<(ExpeditionInTierData exp, string name)>();
            foreach (var exp in rundown.Expeditions)
            {
                var places = new List<Place>();
                var layout = LevelLayoutDataBlock.GetBlock(exp.LevelLayoutData);
                if (layout != null)
                    foreach (var zone in layout.Zones)
                        foreach (var terminal in zone.TerminalPlacements)
                            foreach (var file in terminal.LocalLogFiles)
                                if (wanted.Contains(file.FileContent))
                                {
                                    places.Add(new Place { Id = file.FileContent, Where = $"ZONE {zone.Alias}", File = file.FileName });
                                    All.Add(file.FileContent);
                                }
                ByExpedition[exp.Pointer] = places;
                expeditions.Add((exp, $"{rundown.name}{exp.Tier}{exp.Index + 1}"));
            }
            Rundowns.Add(rundown.persistentID);
            Names[rundown.persistentID] = rundown.name;
            ByRundown[rundown.persistentID] = expeditions;
        }
        Known = true;
        Plugin.L.LogInfo($"logs: {Total} achievement logs in {Rundowns.Count} rundowns, {ReadCount} read");
    }

    public static bool IsRead(uint id) => AchievementManager.ReadLogs.Contains(id);
    public static bool Needed(uint id) => !IsRead(id);

    public static List<Place> In(ExpeditionInTierData exp) =>
        exp != null && ByExpedition.TryGetValue(exp.Pointer, out var places) ? places : new List<Place>();

    // Each log once, read by you or, given a read set, by its owner.
    public static (int read, int all) Count(List<Place> places, HashSet<uint> read = null)
    {
        var seen = new HashSet<uint>();
        var done = 0;
        foreach (var place in places)
            if (seen.Add(place.Id) && (read != null ? read.Contains(place.Id) : IsRead(place.Id))) done++;
        return (done, seen.Count);
    }

    public static (int read, int all) InRundown(uint rundown)
    {
        var places = new List<Place>();
        foreach (var (exp, _) in Expeditions(rundown)) places.AddRange(In(exp));
        return Count(places);
    }

    public static List<uint> RundownIds() => new(Rundowns);
    public static string ShortName(uint rundown) => Names.TryGetValue(rundown, out var name) ? name : $"rundown {rundown}";

    public static List<(ExpeditionInTierData exp, string name)> Expeditions(uint rundown) =>
        ByRundown.TryGetValue(rundown, out var expeditions) ? expeditions : new();
}
