// One test a job of ../shared/JOBS.md, through Plugin.Load and the stand-in game as the example joins them.
using System.IO;
using System.Linq;
using CellMenu;
using HarmonyLib;
using LevelGeneration;
using UnityEngine;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Each test starts from Game.Fresh: read logs back to 101, 103 and 201, no floor, lobby or
    /// popup, the default .cfg restored, and frames run so the plug-in sees it all.
    /// </summary>
    public JobTests() => Game.Fresh();

    [Fact]
    public void Job1_Load_binds_the_cfg_adds_the_driver_and_patches()
    {
        var cfg = File.ReadAllText(Host.Config);
        Assert.Contains("[Lobby]", cfg);
        Assert.Contains("Colour = #5CE1A6", cfg);
        Assert.Contains("Terminals = false", cfg);
        Assert.Equal(7, Harmony.GetAllPatchedMethods().Count());
        Assert.Contains("GTFOLogTracker 0.3.0 loaded", Game.Log.ToString());
        Assert.NotNull(Game.Line("R1A1"));
    }

    [Fact]
    public void Job2_an_edited_cfg_is_read_again()
    {
        // Each Set rewrites one key and runs frames; with Counts off the R1A1 line is gone, and
        // the three-digit #FFF is refused for the default, as the logged message says.
        Game.Set("Counts", "false");
        Game.Set("Colour", "#FFF");
        Assert.Null(Game.Line("R1A1"));
        Assert.Contains("settings read again: counts off", Game.Log.ToString());
        Assert.Contains("Colour '#FFF' isn't #RRGGBB; #5CE1A6 instead", Game.Log.ToString());
    }

    [Fact]
    public void Job3_the_settings_page_shows_and_writes_the_switches()
    {
        var page = new CM_PageSettings();
        var rows = new Il2CppSystem.Collections.Generic.List<iSettingsFieldData>();
        page.CreateSubmenu(eSettingsSubMenuId.Gameplay, rows);
        // The Gameplay submenu comes back with nine rows; row 5 is the Terminals switch, since
        // flipping it from its default false returns true and writes Terminals = true.
        Assert.Equal(9, rows.Count);
        Assert.Equal("", CellSettingGlobals.GetLocalizedSettingTitle(rows[0].Id));
        Assert.Equal("Log tracker", CellSettingGlobals.GetLocalizedSettingTitle(rows[1].Id));
        Assert.Equal("Log counts", CellSettingGlobals.GetLocalizedSettingTitle(rows[2].Id));
        Assert.True(CellSettingGlobals.TryGetLocalizedSettingsTooltip(rows[5].Id, out var help));
        Assert.StartsWith("In a level", help);
        Assert.False(page.GetToggleValue(rows[5].Id));
        Assert.True(page.ToggleValue(rows[5].Id));
        Assert.Contains("Terminals = true", File.ReadAllText(Host.Config));
    }

    [Fact]
    public void Job4_the_rundown_page_counts()
    {
        // Fresh marks 101, 103 and 201 read: R1A1 has one of its two, R1 two of its five and all
        // rundowns three of seven, each shown in the orange #E8963C while incomplete.
        Assert.Equal("<color=#E8963C>LOGS 1/2</color>", Game.Line("R1A1"));
        Assert.Equal("<color=#E8963C>LOGS 1/2</color>", Game.Line("R2"));
        Assert.Equal("LOGS <color=#E8963C>2/5</color> IN THIS RUNDOWN, <color=#E8963C>3/7</color> IN ALL", Game.Line("tier marker"));
        AchievementManager.ReadLogs.Add(102);
        // Adding 102 completes R1A1, whose line turns grey #8A9099; turning Levels done off then
        // drops that line while R1A2 keeps its own.
        Host.Frames();
        Assert.Equal("<color=#8A9099>LOGS 2/2</color>", Game.Line("R1A1"));
        Game.Set("Levels done", "false");
        Assert.Null(Game.Line("R1A1"));
        Assert.NotNull(Game.Line("R1A2"));
    }

    [Fact]
    public void Job5_the_expedition_window_line()
    {
        Host.Choose(1);
        Assert.Equal("Logs read: <color=yellow>1 / 2</color>   missing: ZONE 2", Game.Line("expedition window"));
    }

    [Fact]
    public void Job6_READ_LOGS_opens_at_the_last_expedition_and_turns_pages_and_logs()
    {
        Host.Choose(0);
        Game.PressReadLogs();
        Assert.Equal("R1A1  LOG LOG_A1_ONE", Game.Popup.m_headerText.text);
        // R1 has five logs with two read, hence 3 not read yet, and the upper text of this first
        // log fills two pages.
        Assert.StartsWith("R1A1, ZONE 1   -   log 1 of 2 read in R1 (3 not read yet)   -   page 1 of 2", Game.Popup.m_lowerText.text);
        // RightArrow turns pages up to the last, then moves to the next read log, R1A2's; UpArrow
        // steps back an expedition and Escape hides the popup, leaving Popup null.
        Game.Press(KeyCode.RightArrow);
        Assert.Equal(2, Game.Popup.m_upperText.pageToDisplay);
        Game.Press(KeyCode.RightArrow);
        Assert.Equal("R1A2  LOG LOG_A2", Game.Popup.m_headerText.text);
        Game.Press(KeyCode.UpArrow);
        Assert.Equal("R1A1  LOG LOG_A1_ONE", Game.Popup.m_headerText.text);
        Game.Press(KeyCode.Escape);
        Assert.Null(Game.Popup);
    }

    [Fact]
    public void Job7_a_log_read_at_a_terminal_counts_everywhere()
    {
        Host.Choose(0);
        var floor = Host.Enter(0);
        // Reading LOG_A1_TWO at the zone 2 terminal counts after one frame: R1A1 goes from 1/2 to
        // 2/2 and R1 from 2/5 to 3/5.
        Host.Type(floor.Zones[1].Terminals[0], "READ LOG_A1_TWO");
        Host.Frames();
        Assert.Equal("<color=#8A9099>LOGS 2/2</color>", Game.Line("R1A1"));
        Assert.Equal("<color=#E8963C>LOGS 3/5</color>", Game.Line("R1"));
        Assert.Equal("Logs read: <color=yellow>2 / 2</color>   all read", Game.Line("expedition window"));
    }

    [Fact]
    public void Job8_the_lobby_shares_the_logs_read()
    {
        Game.Set("Logs others need", "true");
        var me = Game.Lobby();
        Host.Choose(0);
        // With sharing on, this player's read logs are published comma-joined; Ann's empty value
        // counts as 0/2, and Bob, with no value, gets no count.
        Assert.Equal("101,103,201", me.Data["GTFOLogTracker.read"]);
        Assert.EndsWith("missing: ZONE 2   Ann <color=#E8963C>0/2</color>", Game.Line("expedition window"));

        var terminal = Host.Enter(0).Zones[0].Terminals[0];
        Assert.Equal("  TERMINAL_2   ZONE 2   READ LOG_A1_TWO   (you, Ann)", Host.Type(terminal, "FIND_LOGS").Last());
        Host.Type(Builder.CurrentFloor.Zones[1].Terminals[0], "READ LOG_A1_TWO");
        Host.Frames();
        // Once this player reads LOG_A1_TWO, the list ends on TERMINAL_1, whose LOG_A1_ONE only
        // Ann still needs.
        Assert.Equal("  TERMINAL_1   ZONE 1   READ LOG_A1_ONE   (Ann)", Host.Type(terminal, "FIND_LOGS").Last());
        Assert.EndsWith("Ann <color=#E8963C>1/2</color>", Game.Line("expedition window"));
    }

    [Fact]
    public void Job9_FIND_LOGS_lists_the_terminals_with_a_log_needed()
    {
        var terminal = Host.Enter(0).Zones[0].Terminals[0];
        Assert.Equal(new[] { "> FIND_LOGS", "Achievement logs still needed on this level:", "  TERMINAL_2   ZONE 2   READ LOG_A1_TWO" },
                     Host.Type(terminal, "FIND_LOGS"));
        Host.Type(terminal, "READ LOG_A1_ONE");
        Host.Type(Builder.CurrentFloor.Zones[1].Terminals[0], "READ LOG_A1_TWO");
        Assert.Equal("No terminal of this level holds an achievement log still needed.", Host.Type(terminal, "FIND_LOGS").Last());
    }

    [Fact]
    public void Job10_LOGS_ends_with_the_count_and_the_files_still_needed()
    {
        var terminal = Host.Enter(0).Zones[1].Terminals[0];
        Assert.Equal(new[] { "> LOGS", "LOG_A1_TWO", "Achievement logs read: 3 / 7", "Still needed here: LOG_A1_TWO" }, Host.Type(terminal, "LOGS"));
    }

    [Fact]
    public void Job11_a_marker_on_each_terminal_with_a_log_needed()
    {
        Game.Set("Terminals", "true");
        Host.Enter(0);
        // The marker sits at the zone 2 terminal, 40 m off on x, in the configured #5CE1A6; facing
        // nearly along x shows its title, and facing z empties the title while the marker stays.
        Host.Me.Forward = new Vector3(1, 0, 0.1f);
        Host.Frames();
        var marker = Assert.Single(GuiManager.NavMarkerLayer.Markers);
        Assert.Equal(new Vector3(40, 0, 0), marker.Position);
        Assert.Equal(new Color(0x5C / 255f, 0xE1 / 255f, 0xA6 / 255f, 1), marker.Colour);
        Assert.Equal("LOG_A1_TWO\nZONE 2\n40 m", marker.Title);
        Host.Me.Forward = new Vector3(0, 0, 1);
        Host.Frames();
        Assert.Equal("", marker.Title);
    }
}
