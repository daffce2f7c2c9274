namespace GTFOLogTracker;

using System.Collections.Generic;
using Player;
using UnityEngine;

// In a level, four times a second: a nav marker on each terminal holding an achievement log still needed, in the
// Colour setting; looked at, it names the files, the zone and the distance. Gone once nobody needs them.
static class Markers
{
    // What a marker shows when the player's view is this many degrees off it or fewer.
    const float LookedAt = 10f;
    static float _next;
    static readonly Dictionary<nint, NavMarker> Placed = new();

    public static void Update()
    {
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 0.25f;
        var files = new Dictionary<nint, List<Level.Spot>>();
        if (Settings.Markers)
            foreach (var spot in Level.Needed())
            {
                if (!files.TryGetValue(spot.Terminal.Pointer, out var here)) files[spot.Terminal.Pointer] = here = new();
                here.Add(spot);
            }
        var layer = GuiManager.NavMarkerLayer;
        foreach (var key in new List<nint>(Placed.Keys))
            if (!files.ContainsKey(key)) { layer.RemoveMarker(Placed[key]); Placed.Remove(key); }

        var player = PlayerManager.LocalPlayer;
        foreach (var (key, here) in files)
        {
            var at = here[0].Terminal.transform.position;
            if (!Placed.TryGetValue(key, out var marker)) Placed[key] = marker = layer.PlaceMarker(at);
            marker.Colour = Settings.MarkerColour;
            var to = player != null ? at - player.Position : default;
            var names = new List<string>();
            foreach (var spot in here) names.Add(spot.File);
            marker.Title = player != null && Vector3.Angle(player.Forward, to) <= LookedAt
                ? $"{string.Join(", ", names)}\n{here[0].Zone}\n{to.magnitude:0} m" : "";
        }
    }
}
