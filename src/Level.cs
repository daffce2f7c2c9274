namespace GTFOLogTracker;

using System.Collections.Generic;
using HarmonyLib;
using LevelGeneration;
using Player;

// In a level: the terminal command FIND_LOGS, which lists the terminals holding an achievement log still needed,
// and the count under LOGS. Both answer on the screen of the player who typed them only.
static class Level
{
    const string Command = "FIND_LOGS";
    static LG_Floor _floor;
    static bool _added;

    // A terminal's file holding a log still needed, and by whom.
    internal sealed class Spot { public LG_ComputerTerminal Terminal; public string Zone; public string File; public uint Id; public string Who; }

    // FIND_LOGS goes onto the level's terminals while the setting is on, and off them when it is turned off.
    public static void Update()
    {
        var floor = Builder.CurrentFloor;
        var want = floor != null && Settings.Command;
        if (floor == _floor && want == _added) return;
        _floor = floor;
        _added = want;
        if (floor == null) return;
        foreach (var zone in floor.Zones)
            foreach (var terminal in zone.Terminals)
                if (want) terminal.m_command.Commands.Add(Command);
                else terminal.m_command.Commands.Remove(Command);
        Plugin.L.LogInfo($"level: {Command} {(want ? "on" : "off")} at the level's terminals");
    }

    internal static List<Spot> Needed()
    {
        var spots = new List<Spot>();
        var floor = Builder.CurrentFloor;
        if (floor == null) return spots;
        var logs = new HashSet<uint>();
        foreach (var place in Logs.In(floor.Expedition)) logs.Add(place.Id);
        foreach (var zone in floor.Zones)
            foreach (var terminal in zone.Terminals)
                foreach (var file in terminal.LogFiles)
                    if (logs.Contains(file.FileContent) && Who(file.FileContent) is { } who)
                        spots.Add(new Spot { Terminal = terminal, Zone = $"ZONE {zone.Alias}", File = file.FileName, Id = file.FileContent, Who = who });
        return spots;
    }

    // "you" and the other players sharing who haven't read it, or null when nobody needs it.
    static string Who(uint id)
    {
        var who = new List<string>();
        if (Logs.Needed(id)) who.Add("you");
        if (Settings.Others && Lobby.Sharing)
            foreach (var member in Lobby.Others)
                if (!member.Read.Contains(id)) who.Add(member.Name);
        return who.Count > 0 ? string.Join(", ", who) : null;
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.ReceiveCommand))]
    static class Find
    {
        static void Postfix(LG_ComputerTerminalCommandInterpreter __instance, string line, PlayerAgent sender)
        {
            if (!Settings.Command || sender == null || !sender.IsLocallyOwned || Builder.CurrentFloor == null) return;
            if (line.Trim().ToUpperInvariant() != Command) return;
            var spots = Needed();
            if (spots.Count == 0) { __instance.AddOutput("No terminal of this level holds an achievement log still needed."); return; }
            __instance.AddOutput("Achievement logs still needed on this level:");
            var named = Settings.Others && Lobby.Sharing;
            foreach (var spot in spots)
                __instance.AddOutput($"  {spot.Terminal.ItemKey}   {spot.Zone}   READ {spot.File}" + (named ? $"   ({spot.Who})" : ""));
        }
    }

    [HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.ListLogs))]
    static class Count
    {
        static void Postfix(LG_ComputerTerminalCommandInterpreter __instance)
        {
            if (!Settings.LogsCount || Builder.CurrentFloor == null || !Logs.Known) return;
            __instance.AddOutput($"Achievement logs read: {Logs.ReadCount} / {Logs.Total}");
            var here = new List<string>();
            foreach (var spot in Needed())
                if (spot.Terminal == __instance.m_terminal && Logs.Needed(spot.Id)) here.Add(spot.File);
            if (here.Count > 0) __instance.AddOutput("Still needed here: " + string.Join(", ", here));
        }
    }
}
