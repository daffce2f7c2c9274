// The start: the host's part as the game and its mod loader do it, on the stand-in in stubs/. It points the
// loader's config folder at a folder, fills the game with a small rundown, loads the plug-in, runs frames, opens
// the rundown page and prints what the plug-in put there; then reads a log at a terminal and prints it again.
using System;
using System.Collections.Generic;
using BepInEx;
using CellMenu;
using GameData;
using GTFOLogTracker;
using LevelGeneration;
using Player;
using TMPro;
using UnityEngine;

public static class Host
{
    public static readonly List<RundownDataBlock> Rundowns = new();
    public static readonly PlayerAgent Me = new() { IsLocallyOwned = true };
    public static CM_PageRundown_New Page => MainMenuGuiLayer.Current.PageRundownNew;
    public static string Config => System.IO.Path.Combine(Paths.ConfigPath, "GTFOLogTracker.cfg");

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "config");
        Print();
        Choose(1);
        Print();
        var floor = Enter(0);
        var terminal = floor.Zones[1].Terminals[0];
        foreach (var line in Type(terminal, "FIND_LOGS")) Console.WriteLine(line);
        foreach (var line in Type(terminal, "READ LOG_A1_TWO")) Console.WriteLine(line.Length > 80 ? line[..80] + "..." : line);
        Builder.CurrentFloor = null;
        Frames();
        Print();
    }

    // Once a process: the game's data, the plug-in loaded, a few frames, the rundown page on the first rundown.
    public static void Start(string folder)
    {
        if (Rundowns.Count > 0) return;
        Paths.ConfigPath = folder;
        Rundown(1, "R1", ("A", 0, new[] { new[] { (101u, "LOG_A1_ONE"), (900u, "NOTES") }, new[] { (102u, "LOG_A1_TWO") } }),
                         ("A", 1, new[] { new[] { (103u, "LOG_A2") }, new[] { (104u, "LOG_A2_B") } }),
                         ("B", 0, new[] { new[] { (105u, "LOG_B1") } }));
        Rundown(2, "R2", ("A", 0, new[] { new[] { (201u, "LOG_R2_ONE"), (202u, "LOG_R2_TWO") } }));
        foreach (var id in new uint[] { 101, 103, 201 }) AchievementManager.ReadLogs.Add(id);
        new Plugin().Load();
        Frames();
        Page.Open(Rundowns[0]);
        Frames();
    }

    // A rundown of expeditions, each a list of zones, each zone one terminal with its files; every file but
    // NOTES is an achievement log, and its text says so at length.
    static void Rundown(uint id, string name, params (string tier, int index, (uint id, string file)[][] zones)[] expeditions)
    {
        var rundown = new RundownDataBlock { persistentID = id, name = name };
        foreach (var (tier, index, zones) in expeditions)
        {
            var layout = new LevelLayoutDataBlock { persistentID = id * 100 + (uint) rundown.Expeditions.Count };
            foreach (var files in zones)
            {
                var zone = new ExpeditionZoneData { Alias = layout.Zones.Count + 1 };
                var terminal = new TerminalPlacementData();
                foreach (var (text, file) in files)
                {
                    terminal.LocalLogFiles.Add(new TerminalLogFileData { FileName = file, FileContent = text });
                    TextDataBlock.AddBlock(new TextDataBlock { persistentID = text, English = string.Concat(System.Linq.Enumerable.Repeat($"{file}: what was seen down there. ", 40)) });
                    if (file != "NOTES") rundown.AchievementLogs.Add(text);
                }
                zone.TerminalPlacements.Add(terminal);
                layout.Zones.Add(zone);
            }
            LevelLayoutDataBlock.AddBlock(layout);
            rundown.Expeditions.Add(new ExpeditionInTierData { Tier = tier, Index = index, LevelLayoutData = layout.persistentID });
        }
        RundownDataBlock.AddBlock(rundown);
        Rundowns.Add(rundown);
    }

    public static void Frames(int count = 12)
    {
        for (var i = 0; i < count; i++) Engine.Frame();
    }

    // The expedition window opened on an expedition of the page's rundown.
    public static void Choose(int expedition)
    {
        Page.m_expeditionWindow.m_data = Page.m_currentRundownData.Expeditions[expedition];
        Page.m_expeditionWindow.gameObject.SetActive(true);
        Frames();
    }

    // The plug-in's lines on the page that show, by what they sit in: "R1A1", "tier marker", "R2", ...
    public static Dictionary<string, string> Lines()
    {
        var lines = new Dictionary<string, string>();
        void Walk(Transform at)
        {
            if (at.name.StartsWith("GTFOLogTracker") && at.gameObject.activeInHierarchy)
                lines[at.parent.name] = at.gameObject.GetComponentInChildren<TextMeshPro>().text;
            for (var i = 0; i < at.childCount; i++) Walk(at.GetChild(i));
        }
        Walk(Page.transform);
        return lines;
    }

    static void Print()
    {
        foreach (var (at, text) in Lines()) Console.WriteLine($"{at,-18} {text}");
        Console.WriteLine();
    }

    // The level of an expedition of the first rundown, the player at its start.
    public static LG_Floor Enter(int expedition)
    {
        PlayerManager.LocalPlayer = Me;
        var floor = Builder.Build(Rundowns[0].Expeditions[expedition]);
        Frames();
        return floor;
    }

    // A line typed at a terminal, by this player unless another is given; the lines it added to the screen.
    public static List<string> Type(LG_ComputerTerminal terminal, string line, PlayerAgent sender = null)
    {
        var output = terminal.m_command.Output;
        var before = output.Count;
        terminal.m_command.ReceiveCommand(line, sender ?? Me);
        return output.GetRange(before, output.Count - before);
    }
}
