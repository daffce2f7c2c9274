// Stand-in for the game's data: its data blocks (rundowns, expeditions, level layouts with their zones and
// terminal files, texts), which the host fills, the localized texts, and the player's record of the logs read.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;

namespace GameData
{
    public class GameDataBlockBase<T> : Il2CppObjectBase where T : GameDataBlockBase<T>
    {
        static readonly Dictionary<uint, T> Blocks = new();
        public uint persistentID;
        public string name;
        public static void AddBlock(T block) => Blocks[block.persistentID] = block;
        public static List<T> GetAllBlocks() => new(Blocks.Values);
        public static bool HasBlock(uint id) => Blocks.ContainsKey(id);
        public static T GetBlock(uint id) => Blocks.GetValueOrDefault(id);
    }

    public class RundownDataBlock : GameDataBlockBase<RundownDataBlock>
    {
        public List<ExpeditionInTierData> Expeditions = new();
        // The text ids of the logs that the rundown's achievement asks for.
        public List<uint> AchievementLogs = new();
    }

    public class ExpeditionInTierData : Il2CppObjectBase
    {
        public string Tier = "A";
        public int Index;
        public uint LevelLayoutData;
    }

    public class LevelLayoutDataBlock : GameDataBlockBase<LevelLayoutDataBlock>
    {
        public List<ExpeditionZoneData> Zones = new();
    }

    public class ExpeditionZoneData
    {
        public int Alias;
        public List<TerminalPlacementData> TerminalPlacements = new();
    }

    public class TerminalPlacementData
    {
        public List<TerminalLogFileData> LocalLogFiles = new();
    }

    public class TerminalLogFileData
    {
        public string FileName;
        // The text id of the file's content.
        public uint FileContent;
    }

    public class TextDataBlock : GameDataBlockBase<TextDataBlock>
    {
        public string English;
    }
}

namespace Localization
{
    public static class Text
    {
        public static string Get(uint id) => GameData.TextDataBlock.GetBlock(id)?.English;
    }
}

// The player's own record of the logs read: the game adds to it when a log is read at a terminal.
public static class AchievementManager
{
    public static readonly HashSet<uint> ReadLogs = new();
}
