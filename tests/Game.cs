// The game as the example starts it, once for all the tests, which run one at a time: Fresh puts back what a
// test may have changed (the logs read, the .cfg, the level, the lobby, the popup) and lets the frames take it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CellMenu;
using LevelGeneration;
using SNetwork;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    public static readonly StringWriter Log = new();
    static readonly string Defaults;

    static Game()
    {
        Console.SetOut(Log);
        Host.Start(Path.Combine(Path.GetTempPath(), "log-tracker-" + Guid.NewGuid()));
        Defaults = File.ReadAllText(Host.Config);
    }

    public static void Fresh()
    {
        AchievementManager.ReadLogs.Clear();
        AchievementManager.ReadLogs.UnionWith(new uint[] { 101, 103, 201 });
        Builder.CurrentFloor = null;
        SNet_Lobby.Current = null;
        GlobalPopupMessageManager.HidePopup();
        if (File.ReadAllText(Host.Config) != Defaults) File.WriteAllText(Host.Config, Defaults);
        Host.Frames();
    }

    // An edit of the .cfg, as a player makes it while the game runs, and a second and more of frames.
    public static void Set(string key, string value)
    {
        File.WriteAllText(Host.Config, Regex.Replace(File.ReadAllText(Host.Config), $"^{key} = .*$", $"{key} = {value}", RegexOptions.Multiline));
        Host.Frames();
    }

    // A lobby of this player, "Me", and Ann, who has the plug-in and has read nothing, and Bob, who hasn't it.
    public static SNet_Player Lobby()
    {
        var me = new SNet_Player { NickName = "Me", IsLocal = true };
        var ann = new SNet_Player { NickName = "Ann" };
        ann.Data["GTFOLogTracker.read"] = "";
        SNet_Lobby.Current = new SNet_Lobby { Players = { me, ann, new SNet_Player { NickName = "Bob" } } };
        return me;
    }

    public static string Line(string at) => Host.Lines().GetValueOrDefault(at);

    public static void Press(UnityEngine.KeyCode key)
    {
        UnityEngine.Input.Down.Add(key);
        Host.Frames(1);
    }

    public static void PressReadLogs()
    {
        var column = Host.Page.m_creditsButton.transform.parent;
        var button = Enumerable.Range(0, column.childCount).Select(column.GetChild).First(c => c.name == "GTFOLogTracker read logs");
        button.gameObject.GetComponent<CM_Item>().OnBtnPressCallback(0);
    }

    public static CM_GlobalPopup Popup => GuiManager.GlobalPopupMessageLayer.Popup;
}
