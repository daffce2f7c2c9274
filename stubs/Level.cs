// Stand-in for the game in a level: the level built from an expedition's layout (its zones and their terminals
// with their files), a terminal's command line running LOGS and READ from typed text, the local player, the lobby
// with its member data, and the nav markers; plain state that the host fills and reads, nothing drawn or sent.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameData;
using Player;
using UnityEngine;

namespace LevelGeneration
{
    public class LG_Floor
    {
        public ExpeditionInTierData Expedition;
        public readonly List<LG_Zone> Zones = new();
    }

    public class LG_Zone
    {
        public int Alias;
        public readonly List<LG_ComputerTerminal> Terminals = new();
    }

    public class LG_ComputerTerminal : MonoBehaviour
    {
        public string ItemKey;
        public List<TerminalLogFileData> LogFiles;
        public LG_ComputerTerminalCommandInterpreter m_command;
    }

    public static class Builder
    {
        public static LG_Floor CurrentFloor;

        // The level of an expedition: zone after zone 40 m apart, their terminals 10 m apart, numbered in order.
        public static LG_Floor Build(ExpeditionInTierData expedition)
        {
            var floor = new LG_Floor { Expedition = expedition };
            var layout = LevelLayoutDataBlock.GetBlock(expedition.LevelLayoutData);
            var number = 0;
            foreach (var data in layout?.Zones ?? new())
            {
                var zone = new LG_Zone { Alias = data.Alias };
                foreach (var placement in data.TerminalPlacements)
                {
                    var terminal = new GameObject("terminal").AddComponent<LG_ComputerTerminal>();
                    terminal.transform.localPosition = new Vector3(40 * floor.Zones.Count, 0, 10 * zone.Terminals.Count);
                    terminal.ItemKey = $"TERMINAL_{++number}";
                    terminal.LogFiles = placement.LocalLogFiles;
                    terminal.m_command = new LG_ComputerTerminalCommandInterpreter { m_terminal = terminal };
                    zone.Terminals.Add(terminal);
                }
                floor.Zones.Add(zone);
            }
            return CurrentFloor = floor;
        }
    }

    // A terminal's command line: the commands it knows, the lines on its screen.
    public class LG_ComputerTerminalCommandInterpreter
    {
        public LG_ComputerTerminal m_terminal;
        public readonly HashSet<string> Commands = new() { "LOGS", "READ" };
        public readonly List<string> Output = new();

        public void AddOutput(string line) => Output.Add(line);

        // A line typed by a player; its first word is the command.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveCommand(string line, PlayerAgent sender)
        {
            AddOutput("> " + line);
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length > 0 ? words[0].ToUpperInvariant() : "";
            if (!Commands.Contains(command)) AddOutput($"'{command}' is not a valid command.");
            else if (command == "LOGS") ListLogs();
            else if (command == "READ") Read(words.Length > 1 ? words[1].Trim() : "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ListLogs()
        {
            foreach (var file in m_terminal.LogFiles) AddOutput(file.FileName);
        }

        // A log read by anyone in the lobby is read for every player, in the game's record.
        void Read(string name)
        {
            var file = m_terminal.LogFiles.Find(f => string.Equals(f.FileName, name, StringComparison.OrdinalIgnoreCase));
            if (file == null) { AddOutput($"There is no file {name} on this terminal."); return; }
            AddOutput(Localization.Text.Get(file.FileContent) ?? "");
            AchievementManager.ReadLogs.Add(file.FileContent);
        }
    }
}

namespace Player
{
    public class PlayerAgent
    {
        public bool IsLocallyOwned;
        public Vector3 Position, Forward = new(0, 0, 1);
    }

    public static class PlayerManager
    {
        public static PlayerAgent LocalPlayer;
    }
}

namespace SNetwork
{
    public class SNet_Lobby
    {
        public static SNet_Lobby Current;
        public readonly List<SNet_Player> Players = new();
    }

    // A member of the lobby; Data is the member data that each player writes for themself and all can read.
    public class SNet_Player
    {
        public string NickName;
        public bool IsLocal;
        public readonly Dictionary<string, string> Data = new();
    }
}

public class NavMarker
{
    public Vector3 Position;
    public Color Colour;
    public string Title = "";
}

public class NavMarkerLayer
{
    public readonly List<NavMarker> Markers = new();

    public NavMarker PlaceMarker(Vector3 at)
    {
        var marker = new NavMarker { Position = at };
        Markers.Add(marker);
        return marker;
    }

    public void RemoveMarker(NavMarker marker) => Markers.Remove(marker);
}
