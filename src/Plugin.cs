/*
 * Load sets up the shared log source, reads the settings from the plugin's own config file, adds
 * the Driver component and patches each type in the assembly that carries a HarmonyPatch
 * attribute. Driver then calls each part's Update every frame, always in the same order.
 */
namespace GTFOLogTracker;

using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "melravel.GTFOLogTracker";
    public const string Name = "GTFOLogTracker";
    public const string Version = "0.3.0";
    internal static ManualLogSource L;

    public override void Load()
    {
        L = Log;
        Settings.Init(new ConfigFile(System.IO.Path.Combine(Paths.ConfigPath, "GTFOLogTracker.cfg"), true, new BepInPlugin(Guid, Name, Version)));
        AddComponent<Driver>();
        var harmony = new Harmony(Guid);
        // Each type is patched by itself, so one failing type is logged and skipped while the rest
        // still get patched.
        foreach (var type in AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
            if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                try { harmony.CreateClassProcessor(type).Patch(); }
                catch (System.Exception x) { L.LogError($"patch {type.FullName} failed: {x.Message}"); }
        L.LogInfo($"{Name} {Version} loaded: the achievement logs read and missing on the rundown page " +
                  $"({(Settings.Menu ? "on" : "off")}), READ LOGS there ({(Settings.Reader ? "on" : "off")}), markers on the terminals that hold a " +
                  $"missing one ({(Settings.Markers ? "on" : "off")}), FIND_LOGS at terminals ({(Settings.Command ? "on" : "off")}), the count " +
                  $"under LOGS ({(Settings.LogsCount ? "on" : "off")}), the logs others in the lobby need ({(Settings.Others ? "on" : "off")}).");
    }
}

// One object the game keeps alive for the whole session. A throw in any of these would cost the rest
// of them their turn each frame, so each runs by itself.
public class Driver : MonoBehaviour
{
    static int _errors;
    public Driver(System.IntPtr ptr) : base(ptr) { }
    /// <summary>
    /// Settings, Logs and Lobby run ahead of Menu, which reads them.
    /// </summary>
    void Update()
    {
        Safe("settings", Settings.Update);
        Safe("logs", Logs.Update);
        Safe("lobby", Lobby.Update);
        Safe("menu", Menu.Update);
        Safe("reader", Reader.Update);
        Safe("level", Level.Update);
        Safe("markers", Markers.Update);
    }
    static void Safe(string what, System.Action run)
    {
        try { run(); }
        catch (System.Exception x) { if (_errors++ < 10) Plugin.L.LogError($"{what}: {x}"); }
    }
}
