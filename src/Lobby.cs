/*
 * Shares the logs we have read with the rest of the lobby through each player's member data,
 * checked at most once a second. Update writes our sorted list, then rebuilds Others from every
 * other member's entry, while Stop withdraws ours whenever the setting is off or no local player
 * is found.
 */
namespace GTFOLogTracker;

using System.Collections.Generic;
using SNetwork;
using UnityEngine;

// The logs the other players in the lobby have read, through the lobby's member data, once a second: ours go in
// under Key, theirs are read from theirs. A log read by anyone since sharing began counts for everyone.
static class Lobby
{
    const string Key = "GTFOLogTracker.read";
    public sealed class Member { public string Name; public HashSet<uint> Read; }

    static float _next;
    /// <summary>
    /// Our read logs when sharing began; anything read after that is credited to every other
    /// member.
    /// </summary>
    static HashSet<uint> _before;
    /// <summary>
    /// The last text written, so member data changes only when our list does; Stop sets it to null
    /// so sharing again writes at once.
    /// </summary>
    static string _shared;
    public static bool Sharing { get; private set; }
    public static List<Member> Others { get; } = new();

    public static void Update()
    {
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 1f;
        var lobby = SNet_Lobby.Current;
        var me = lobby?.Players.Find(p => p.IsLocal);
        if (!Settings.Others || me == null) { Stop(me); return; }

        var mine = AchievementManager.ReadLogs;
        if (!Sharing)
        {
            Sharing = true;
            _before = new HashSet<uint>(mine);
            Plugin.L.LogInfo($"lobby: sharing the logs read with the {lobby.Players.Count - 1} other players");
        }
        var ids = new List<uint>(mine);
        // Sorting makes equal sets give equal text, for example "101,103,201".
        ids.Sort();
        var text = string.Join(",", ids);
        if (text != _shared) me.Data[Key] = _shared = text;

        var readHere = new HashSet<uint>(mine);
        readHere.ExceptWith(_before);
        Others.Clear();
        foreach (var player in lobby.Players)
            if (!player.IsLocal && player.Data.TryGetValue(Key, out var theirs))
            {
                var read = new HashSet<uint>(readHere);
                // Empty or non-numeric entries are skipped, so "101,,x" adds only 101.
                foreach (var id in theirs.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
                    if (uint.TryParse(id, out var one)) read.Add(one);
                Others.Add(new Member { Name = player.NickName, Read = read });
            }
    }

    static void Stop(SNet_Player me)
    {
        me?.Data.Remove(Key);
        _shared = null;
        Others.Clear();
        if (!Sharing) return;
        Sharing = false;
        Plugin.L.LogInfo("lobby: not sharing the logs read");
    }
}
