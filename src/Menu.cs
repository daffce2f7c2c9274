namespace GTFOLogTracker;

using System.Collections.Generic;
using System.Text;
using CellMenu;
using GameData;
using TMPro;
using UnityEngine;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

// The log counts on the rundown page: a line under each expedition of the tier table, a tally above the
// tier marker's header, a line in the expedition window, a line on each rundown button and a READ LOGS button.
static class Menu
{
    const string Orange = "#E8963C";
    const string Grey = "#8A9099";

    // The page is looked at four times a second at most.
    static float _next;
    static bool _reportedPage;
    static bool _reportedWindow;
    public static ExpeditionInTierData LastExpedition { get; private set; }
    public static void Update()
    {
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 0.25f;
        var page = MainMenuGuiLayer.Current?.PageRundownNew;
        if (page == null || !page.gameObject.activeInHierarchy) return;
        var on = Settings.Menu && Logs.Known && Logs.Total > 0;
        Icons(page, on);
        Summary(page, on);
        Window(page, on);
        Selections(page, on);
        ReadButton(page, Settings.Reader && Logs.Known && Logs.Total > 0);
        if (on && !_reportedPage) _reportedPage = ReportPage(page);
    }


    // Orange while some are unread, grey once all are.
    static string Count(int read, int all) => $"<color={(read < all ? Orange : Grey)}>{read}/{all}</color>";

    // A tally line under each expedition's status text on the tier table.
    static void Icons(CM_PageRundown_New page, bool on)
    {
        var expeditions = page.m_expIconsAll;
        if (expeditions == null) return;
        for (var i = 0; i < expeditions.Count; i++)
        {
            var expedition = expeditions[i];
            var status = expedition != null ? expedition.m_statusText : null;
            if (status == null) continue;
            string text = null;
            if (on && !expedition.IsHidden)
            {
                var (read, all) = Logs.Count(Logs.In(expedition.DataBlock));
                if (all > 0 && (read < all || Settings.ShowDone))
                    text = $"<color={(read < all ? Orange : Grey)}>LOGS {read}/{all}</color>";
            }
            var line = Get(expedition, status, "expedition", text != null);
            if (line == null) continue;
            // Beneath the friends-count line when one is there, beneath the status otherwise - read
            // off the game's layout rather than guessed at.
            var friends = expedition.m_hostingFriendsCountText;
            var at = status.transform.localPosition;
            var gap = friends != null ? at.y - friends.transform.localPosition.y : 0f;
            if (gap < 5f) gap = 30f;
            Set(line, text, new Vector3(at.x, at.y - gap * (Showing(friends) ? 2 : 1), at.z));
        }
    }


    // Above the tier marker's header: the tally of the rundown on the page and the one over all of them.
    static void Summary(CM_PageRundown_New page, bool on)
    {
        var marker = page.m_tierMarkerSectorSummary;
        var header = marker != null ? marker.m_header : null;
        if (header == null) return;
        string text = null;
        if (on && page.m_currentRundownData != null)
        {
            var (read, all) = Logs.InRundown(page.m_currentRundownData.persistentID);
            text = (all > 0 ? "LOGS " + Count(read, all) + " IN THIS RUNDOWN, " : "LOGS ") + Count(Logs.ReadCount, Logs.Total) + " IN ALL";
        }
        var line = Get(marker, header, "rundown summary", text != null);
        if (line == null) return;
        var gap = header.rectTransform.sizeDelta.y * header.transform.localScale.y * 0.8f;
        if (gap < 5f) gap = 35f;
        Set(line, text, header.transform.localPosition + new Vector3(0, gap, 0));
    }


    // The expedition window gets a line under its heat line: the logs read, the ones missing and,
    // when the lobby shares them, the other players' counts.
    static void Window(CM_PageRundown_New page, bool on)
    {
        var window = page.m_expeditionWindow;
        var line = window != null ? window.m_artifactHeatTitle : null;
        if (line == null) return;
        string text = null;
        if (window.gameObject.activeInHierarchy && window.m_data != null) LastExpedition = window.m_data;
        if (on && window.gameObject.activeInHierarchy)
        {
            var places = Logs.In(window.m_data);
            var (read, all) = Logs.Count(places);
            if (all > 0)
            {
                text = $"Logs read: <color=yellow>{read} / {all}</color>   {MissingText(places)}";
                if (Settings.Others && Lobby.Sharing)
                {
                    var rest = new List<string>();
                    foreach (var member in Lobby.Others)
                        if (member.Read != null)
                        {
                            var (theirs, total) = Logs.Count(places, member.Read);
                            rest.Add(member.Name + " " + Count(theirs, total));
                        }
                    text += "   " + string.Join(", ", rest);
                }
            }
        }
        var known = Lines.ContainsKey(window.Pointer);
        var ours = Get(window, line, "window", text != null, 520f);
        if (ours == null) return;
        // A new line shrinks rather than wraps when the text is too long for it.
        if (!known)
        {
            var fit = ours.Text;
            fit.enableWordWrapping = false;
            fit.fontSizeMax = fit.fontSize;
            fit.fontSizeMin = fit.fontSize * 0.55f;
            fit.enableAutoSizing = true;
        }
        // One row below the heat line, the row being the distance from the depth line above it.
        var depth = window.m_depthTitle;
        var heatAt = line.transform.localPosition;
        var gap = depth != null ? depth.transform.localPosition.y - heatAt.y : 0f;
        if (gap < 5f) gap = 28f;
        Set(ours, text, new Vector3(heatAt.x + ours.ShiftX, heatAt.y - gap, heatAt.z));
        if (text == null || _reportedWindow) return;
        _reportedWindow = true;
        Plugin.L.LogInfo($"menu: window depth line at {Pos(depth)}, heat line at {Pos(line)} size {line.rectTransform.sizeDelta} " +
                         $"pivot {line.rectTransform.pivot}; logs line at {Pos(ours.Text)} size {ours.Text.rectTransform.sizeDelta}: {text}");
    }

    // The places of the logs still needed, in order, each once with a count when it holds more than one.
    static string MissingText(List<Logs.Place> places)
    {
        // Places that differ only by a trailing number and follow each other are folded:
        // `ZONE 12, ZONE 13` reads `ZONE 12, 13`.
        var order = new List<string>();
        var count = new Dictionary<string, int>();
        var seen = new HashSet<uint>();
        foreach (var place in places)
            if (Logs.Needed(place.Id) && seen.Add(place.Id))
            {
                if (!count.ContainsKey(place.Where)) { count[place.Where] = 0; order.Add(place.Where); }
                count[place.Where]++;
            }
        if (order.Count == 0) return "all read";
        var text = new StringBuilder("missing: ");
        string last = null;
        foreach (var where in order)
        {
            var space = where.LastIndexOf(' ');
            var stem = space > 0 ? where[..space] : where;
            var number = space > 0 ? where[(space + 1)..] : "";
            var numbered = space > 0 && int.TryParse(number, out _);
            if (numbered && stem == last) text.Append(", ").Append(number);
            else
            {
                if (last != null) text.Append(", ");
                text.Append(where);
            }
            if (count[where] > 1) text.Append(" x").Append(count[where]);
            last = numbered ? stem : null;
        }
        return text.ToString();
    }


    // Each rundown button gets its tally where its friends-count line is, a row lower while that one
    // is showing something.
    static void Selections(CM_PageRundown_New page, bool on)
    {
        var selections = page.m_rundownSelections;
        if (selections == null) return;
        for (var i = 0; i < selections.Count; i++)
        {
            var selection = selections[i];
            var friends = selection != null ? selection.m_hostingFriendsCountText : null;
            if (friends == null) continue;
            string text = null;
            if (on && RundownId(selection.RundownKey, out var id))
            {
                var (read, all) = Logs.InRundown(id);
                if (all > 0 && (read < all || Settings.ShowDone))
                    text = $"<color={(read < all ? Orange : Grey)}>LOGS {read}/{all}</color>";
            }
            var line = Get(selection, friends, "rundown button", text != null);
            if (line == null) continue;
            var name = selection.m_rundownText;
            var at = friends.transform.localPosition;
            var gap = name != null ? name.transform.localPosition.y - at.y : 0f;
            if (gap < 5f) gap = 22f;
            Set(line, text, Showing(friends) ? at - new Vector3(0f, gap, 0f) : at);
        }
    }


    // A copy of the topmost of the page's credits, about and discord buttons, set a row above it,
    // that opens the reader.
    const string ReadLabel = "READ LOGS";
    static CM_Item _readButton;
    static TextMeshPro _readText;

    static void ReadButton(CM_PageRundown_New page, bool on)
    {
        CM_Item below = null;
        foreach (var candidate in new[] { page.m_creditsButton, page.m_aboutTheRundownButton, page.m_discordButton })
        {
            if (candidate == null) continue;
            if (below == null || (candidate.transform.parent == below.transform.parent
                && candidate.transform.localPosition.y > below.transform.localPosition.y)) below = candidate;
        }
        if (below == null) return;
        if (_readButton == null || _readButton.WasCollected || _readButton.transform.parent != below.transform.parent)
        {
            if (!on) return;
            var copy = UnityEngine.Object.Instantiate(below.gameObject, below.transform.parent);
            copy.name = "GTFOLogTracker read logs";
            _readButton = copy.GetComponent<CM_Item>();
            if (_readButton == null) { UnityEngine.Object.Destroy(copy); return; }
            _readButton.m_onBtnPress = new UnityEngine.Events.UnityEvent();
            _readButton.OnBtnPressCallback += DelegateSupport.ConvertDelegate<Il2CppSystem.Action<int>>(new System.Action<int>(_ => Reader.Open()));
            _readText = copy.GetComponent<TextMeshPro>() ?? copy.GetComponentInChildren<TextMeshPro>();
            // The row height is the smallest spacing over 30 between the buttons of that column, 68 when
            // there is none to read off.
            var gap = 68f;
            foreach (var candidate in new[] { page.m_creditsButton, page.m_aboutTheRundownButton, page.m_discordButton })
                if (candidate != null && candidate.Pointer != below.Pointer && candidate.transform.parent == below.transform.parent)
                {
                    var spacing = below.transform.localPosition.y - candidate.transform.localPosition.y;
                    if (spacing > 30 && spacing < gap) gap = spacing;
                }
            copy.transform.localPosition = below.transform.localPosition + new Vector3(0, gap, 0);
            _readButton.SetText(ReadLabel);
            var report = new StringBuilder($"menu: {ReadLabel} at {Pos(_readButton)}, a copy of {below.name}; the column:");
            for (var i = 0; i < below.transform.parent.childCount; i++)
            {
                var child = below.transform.parent.GetChild(i);
                if (child.gameObject.activeSelf) report.Append($" {child.name} {child.localPosition.y:0.#}");
            }
            Plugin.L.LogInfo(report.ToString());
        }
        var want = on && below.gameObject.activeInHierarchy;
        if (_readButton.gameObject.activeSelf != want) _readButton.gameObject.SetActive(want);
        if (want && _readText != null && _readText.text != ReadLabel) _readButton.SetText(ReadLabel);
    }

    static bool RundownId(string key, out uint id)
    {
        id = 0;
        if (string.IsNullOrEmpty(key)) return false;
        var divider = key.LastIndexOf('_');
        return uint.TryParse(divider >= 0 ? key[(divider + 1)..] : key, out id);
    }

    // A line of the game's that's on screen and says something.
    static bool Showing(TextMeshPro text) =>
        text != null && text.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(text.text);

    sealed class Line { public TextMeshPro Text; public string Shown; public Vector3 At; public float ShiftX; }
    static readonly Dictionary<nint, Line> Lines = new();

    // One of our lines per owner, a copy of the game's line it sits by, made only when there is something to show.
    static Line Get(Il2CppObjectBase owner, TextMeshPro like, string name, bool want, float width = 0f)
    {
        if (Lines.TryGetValue(owner.Pointer, out var line) && line.Text != null && line.Text.transform.parent == like.transform.parent) return line;
        if (!want) return null;
        var copy = UnityEngine.Object.Instantiate(like.gameObject, like.transform.parent);
        copy.name = "GTFOLogTracker " + name;
        line = new Line { Text = copy.GetComponent<TextMeshPro>(), At = new Vector3(float.NaN, 0, 0) };
        if (line.Text == null) { UnityEngine.Object.Destroy(copy); return null; }
        var rect = line.Text.rectTransform;
        // A widened line keeps its left edge where the game's was, by the shift the caller adds.
        if (width > rect.sizeDelta.x)
        {
            line.ShiftX = (width - rect.sizeDelta.x) * rect.pivot.x * copy.transform.localScale.x;
            rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
        }
        Lines[owner.Pointer] = line;
        return line;
    }

    static void Set(Line line, string text, Vector3 at)
    {
        var go = line.Text.gameObject;
        var on = text != null;
        if (go.activeSelf != on) go.SetActive(on);
        if (!on) return;
        if (line.At != at) { line.Text.transform.localPosition = at; line.At = at; }
        if (line.Shown != text) { line.Text.text = text; line.Shown = text; }
    }
    static string Pos(Component c) => c == null ? "-" : $"{c.transform.localPosition} (world {c.transform.position})";
    // Logs once where the game's lines and ours ended up, as soon as an expedition has its line.
    static bool ReportPage(CM_PageRundown_New page)
    {
        var report = new StringBuilder("menu:");
        var expeditions = page.m_expIconsAll;
        CM_ExpeditionIcon_New one = null;
        if (expeditions != null)
            for (var i = 0; i < expeditions.Count && one == null; i++)
                if (expeditions[i] != null && Lines.ContainsKey(expeditions[i].Pointer)) one = expeditions[i];
        if (one == null) return false;
        report.Append($" expedition {one.ShortName}: status at {Pos(one.m_statusText)}, friends at {Pos(one.m_hostingFriendsCountText)}, " +
                      $"logs at {Pos(Lines[one.Pointer].Text)};");
        var marker = page.m_tierMarkerSectorSummary;
        if (marker != null && marker.m_header != null)
            report.Append($" summary header at {Pos(marker.m_header)} size {marker.m_header.rectTransform.sizeDelta}, logs at " +
                          $"{(Lines.TryGetValue(marker.Pointer, out var made) ? Pos(made.Text) : "-")};");
        var selections = page.m_rundownSelections;
        if (selections != null && selections.Count > 0 && selections[0] != null)
            report.Append($" rundown button {selections[0].RundownKey}: name at {Pos(selections[0].m_rundownText)}, friends at {Pos(selections[0].m_hostingFriendsCountText)}, " +
                          $"logs at {(Lines.TryGetValue(selections[0].Pointer, out var made) ? Pos(made.Text) : "-")}");
        Plugin.L.LogInfo(report.ToString());
        return true;
    }
}
