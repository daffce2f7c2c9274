// The rules and error paths that the jobs rest on, through the same start as JobTests.
using System.Linq;
using LevelGeneration;
using Player;
using UnityEngine;
using Xunit;

public class RuleTests
{
    public RuleTests() => Game.Fresh();

    [Fact]
    public void READ_LOGS_with_none_read_says_how_many_are_unread()
    {
        // Clearing the read logs and running a frame leaves all five of R1 unread, so the popup
        // opens on a sentence instead of a log.
        AchievementManager.ReadLogs.Clear();
        Host.Frames();
        Game.PressReadLogs();
        Assert.StartsWith("None of the 5 achievement logs of R1 is read yet.", Game.Popup.m_upperText.text);
    }

    [Fact]
    public void FIND_LOGS_answers_only_the_local_player_and_goes_with_its_setting()
    {
        var terminal = Host.Enter(0).Zones[0].Terminals[0];
        // A PlayerAgent other than the local player's gets only the echoed command; with the
        // setting off the command is refused, while LOGS still lists the terminal's files.
        Assert.Equal(new[] { "> FIND_LOGS" }, Host.Type(terminal, "FIND_LOGS", new PlayerAgent()));
        Game.Set("FIND_LOGS", "false");
        Assert.Equal("'FIND_LOGS' is not a valid command.", Host.Type(terminal, "FIND_LOGS").Last());
        Assert.Equal(new[] { "> LOGS", "LOG_A1_ONE", "NOTES" }, Host.Type(terminal, "LOGS").Take(3));
    }

    [Fact]
    public void Markers_go_once_read_when_turned_off_and_when_the_level_ends()
    {
        Game.Set("Terminals", "true");
        var floor = Host.Enter(0);
        Host.Type(floor.Zones[1].Terminals[0], "READ LOG_A1_TWO");
        // Markers follow the read logs both ways, and are dropped when the setting is turned off
        // and when the floor is cleared even with the setting back on.
        Host.Frames();
        Assert.Empty(GuiManager.NavMarkerLayer.Markers);
        AchievementManager.ReadLogs.Remove(102);
        Host.Frames();
        Assert.Single(GuiManager.NavMarkerLayer.Markers);
        Game.Set("Terminals", "false");
        Assert.Empty(GuiManager.NavMarkerLayer.Markers);
        Game.Set("Terminals", "true");
        Builder.CurrentFloor = null;
        Host.Frames();
        Assert.Empty(GuiManager.NavMarkerLayer.Markers);
    }

    [Fact]
    public void The_lobby_shares_nothing_with_its_setting_off()
    {
        Game.Set("Logs others need", "true");
        var me = Game.Lobby();
        Host.Choose(0);
        Game.Set("Logs others need", "false");
        // Turning sharing off removes this player's published value and Ann's count from the
        // window line.
        Assert.False(me.Data.ContainsKey("GTFOLogTracker.read"));
        Assert.EndsWith("missing: ZONE 2", Game.Line("expedition window"));
    }
}
