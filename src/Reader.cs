/*
 * Lets the player reread the achievement logs they have already read, in the game's global popup.
 * Open wraps Show, which gathers the read logs of the rundown on screen (or of all rundowns) into
 * Entries, puts up the popup, lays out its header, upper and lower texts, and shows one entry.
 * Update does nothing unless IsOpen(out) finds that same popup still up; then it polls keys, wheel
 * and controllers and calls Go to change log or Turn to change page. Go sets _index and _pages,
 * which Turn then reads, so Turn is only called after Go has shown an entry.
 */
using Il2CppInterop.Runtime;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GTFOLogTracker;

/// <summary>
/// On the rundown page, above CREDITS: READ LOGS. Opens the game's popup with
/// the achievement logs of its rundown that you HAVE read, to read them again.
/// Up and down go from log to log, left and right turn the pages. They are
/// laid out over the popup's two texts, the upper one taking the space.
/// </summary>
internal static class Reader
{
    // The longest text shown of a log.
    const int MaxChars = 20000;

    // The footer's height.
    const float FootHeight = 64f;

    /// <summary>
    /// Filled only by Collect, in rundown, expedition and log order, holding each log id at most
    /// once; _index points into it.
    /// </summary>
    static readonly List<Entry> Entries = new();

    // The popup the reader put on.
    static CM_GlobalPopup _popup;

    /// <summary>
    /// Set from the popup's header, upper and lower texts: the upper one holds the paged log, the
    /// lower one the footer.
    /// </summary>
    static TextMeshPro _head, _body, _foot;

    /// <summary>
    /// _page is 1-based and kept by Turn within 1.._pages; _pages comes from TextMeshPro's page
    /// count in Go.
    /// </summary>
    static int _page = 1, _pages = 1;
    static int _index;
    /// <summary>
    /// Logs in scope not read yet, each id counted once; shown in the footer and by Empty.
    /// </summary>
    static int _unread;
    static string _scope = "";
    /// <summary>
    /// Static, so the popup's original geometry is logged only the first time Layout runs.
    /// </summary>
    static bool _layoutSaid;

    /// <summary>
    /// The rundown page's READ LOGS button.
    /// </summary>
    public static void Open()
    {
        // A failure is logged here and does not propagate out of Open.
        try
        {
            Show();
        }
        catch (Exception ex)
        {
            Plugin.L.LogError($"reader: {ex}");
        }
    }

    // ---- the popup -----------------------------------------------

    static void Show()
    {
        // The reader's popup is still up, so a second press does nothing; the call also fills
        // layer.
        if (IsOpen(out GlobalPopupMessageGuiLayer layer)) return;
        // Some other popup holds the layer, and the reader does not replace it.
        if (layer != null && layer.Popup != null)
        {
            Plugin.L.LogInfo("reader: another popup is showing; not opened");
            return;
        }

        // Entries and counts are gathered only here, when the popup opens, and are not refreshed
        // while it stays up.
        Collect();
        var popup = GlobalPopupMessageManager.ShowPopup(new PopupMessage
        {
            PopupType = PopupType.GlobalMessagePopup,
            BlinkInContent = false,
            BlinkTimeInterval = 0f,
            Header = "LOGS READ",
            UpperText = " ",
            LowerText = " ",
            OnCloseCallback = DelegateSupport.ConvertDelegate<Il2CppSystem.Action>(() => { })
        });

        // ShowPopup returned no popup, so the one the layer now holds is taken instead.
        if (popup == null && layer != null) popup = layer.Popup;
        if (popup == null) { Plugin.L.LogWarning("reader: the game's popup didn't open (another one showing?)"); return; }

        _popup = popup;
        _head = popup.m_headerText;
        _body = popup.m_upperText;
        _foot = popup.m_lowerText;
        if (_head == null || _body == null || _foot == null)
        {
            // Clearing _popup makes IsOpen(out) and Update treat the reader as closed.
            _popup = null;
            Plugin.L.LogWarning("reader: the popup has no texts");
            return;
        }

        // Runs before Go, so the text is paginated against the final rect and font size in
        // ForceMeshUpdate.
        Layout();
        Plugin.L.LogInfo($"reader: opened on {_scope}: {Entries.Count} logs read, {_unread} not");

        // With no entries, Update only handles closing.
        if (Entries.Count == 0) { Empty(); return; }

        // Opens on the last expedition chosen, where it has a log read.
        var last = Menu.LastExpedition;
        // Matched on the native object pointer; -1, meaning the first entry, when nothing was
        // chosen or the chosen expedition has no read log.
        int i = last != null ? Entries.FindIndex(x => x.Expedition == last.Pointer) : -1;
        Go(i >= 0 ? i : 0, false);
    }

    /// <summary>
    /// The read logs of the rundown the page is on, or of all rundowns,
    /// gathered once when the popup opens, each one's expedition with it;
    /// the ones not read are counted.
    /// </summary>
    static void Collect()
    {
        Entries.Clear();
        _unread = 0;

        // With no rundown data on the page, every rundown's logs are gathered.
        var page = MainMenuGuiLayer.Current?.PageRundownNew;
        var data = page != null ? page.m_currentRundownData : null;

        List<uint> rundowns =
            data != null ? new() { data.persistentID } : Logs.RundownIds();

        _scope = data != null ? Logs.ShortName(data.persistentID) : "all rundowns";

        // A log listed under several expeditions is counted once and filed under the first one
        // met, which supplies its expedition and name.
        var seen = new HashSet<uint>();
        foreach (uint rundown in rundowns)
            foreach (var (exp, name) in Logs.Expeditions(rundown))
                foreach (var p in Logs.In(exp))
                    if (seen.Add(p.Id))
                        if (!Logs.IsRead(p.Id)) _unread++;
                        else Entries.Add(new Entry
                        {
                            Id = p.Id,
                            Expedition = exp.Pointer,
                            Name = name,
                            Where = p.Where,
                            File = p.File,
                        });
    }

    /// <summary>
    /// The popup's window: the upper text the page, the lower the footer,
    /// spread over both texts' space where it is tall enough.
    /// </summary>
    static void Layout()
    {
        var body = _body.rectTransform;
        var foot = _foot.rectTransform;

        if (!_layoutSaid)
        {
            _layoutSaid = true;
            Plugin.L.LogInfo(
                $"reader: the popup's upper text {body.rect.size} at {body.localPosition}, " +
                $"font {_body.fontSize} (auto {_body.enableAutoSizing}); " +
                $"lower {foot.rect.size} at {foot.localPosition}, font {_foot.fontSize}; " +
                $"header font {_head.fontSize}");
        }

        // The space of both texts: the page above, the footer's height below.
        float top = Math.Max(Top(body), Top(foot));
        // In the parent's space: the higher of the two tops and the lower of the two bottoms.
        float bottom = Math.Min(Bottom(body), Bottom(foot));
        // Only when both texts span more than 200 units. Example: top 300, bottom -300 gives the
        // page 300 to -228 and the footer -236 to -300, with an 8-unit gap.
        if (top - bottom > 200)
        {
            Span(body, top, bottom + FootHeight + 8);
            Span(foot, bottom + FootHeight, bottom);
        }

        // A fixed size between 16 and 22 (a 30 becomes 22), with Page overflow so that TextMeshPro
        // splits the text into the pages chosen through pageToDisplay.
        _body.enableAutoSizing = false;
        _body.fontSize = Mathf.Clamp(_body.fontSize, 16, 22);
        _body.enableWordWrapping = true;
        _body.overflowMode = TextOverflowModes.Page;
        _body.alignment = TextAlignmentOptions.TopLeft;

        // The footer shrinks to fit, between 10 and its own size clamped to 12–18, so both of its
        // lines stay visible.
        _foot.fontSizeMax = Mathf.Clamp(_foot.fontSize, 12, 18);
        _foot.fontSizeMin = 10;
        _foot.enableAutoSizing = true;
        _foot.enableWordWrapping = true;
        _foot.overflowMode = TextOverflowModes.Overflow;
        _foot.alignment = TextAlignmentOptions.BottomLeft;

        _head.enableWordWrapping = false;
        _head.overflowMode = TextOverflowModes.Overflow;
    }

    /// <summary>
    /// An edge in the parent's space: the rect's yMax or yMin, measured from the pivot, scaled and
    /// added to the position.
    /// </summary>
    static float Top(RectTransform r) => r.localPosition.y + r.rect.yMax * r.localScale.y;
    static float Bottom(RectTransform r) => r.localPosition.y + r.rect.yMin * r.localScale.y;

    /// <summary>
    /// Sets the rect's top and bottom edges in its parent's space: the scale
    /// is applied, the pivot kept where it is, so the edges land where wanted.
    /// </summary>
    static void Span(RectTransform r, float top, float bottom)
    {
        // The wanted height in the rect's own units. Changing sizeDelta.y by the difference
        // changes rect.height by the same amount.
        float local = (top - bottom) / r.localScale.y;
        r.sizeDelta = new Vector2(r.sizeDelta.x, r.sizeDelta.y + (local - r.rect.height));
        var p = r.localPosition;
        // Example: top 300, bottom -228, scale 1, pivot 0.5 gives local 528 and y = -228 + 264 =
        // 36, and Top is then 36 + 264 = 300.
        r.localPosition = new Vector3(p.x, bottom + r.pivot.y * local * r.localScale.y, p.z);
    }

    static void Empty()
    {
        _head.text = "LOGS READ";
        // A non-zero _unread means logs exist but none is read; zero means the scope has none at
        // all.
        _body.text = _unread > 0
            ? $"None of the {_unread} achievement logs of {_scope} is read yet.\n\n"
              + "In a level, FIND_LOGS at any terminal lists where the level's are."
            : _scope + " has no achievement logs.";
        _body.pageToDisplay = 1;
        _foot.text = $"<color={Grey}>Close: B, Esc or the X</color>";
    }

    /// <summary>
    /// Shows an entry, on its last page when coming BACK to it.
    /// </summary>
    static void Go(int index, bool lastPage)
    {
        // Out-of-range indices are ignored, so moving past the first or last log does nothing;
        // Update relies on this.
        if (index < 0 || index >= Entries.Count) return;
        _index = index;

        var e = Entries[index];
        _head.text = $"{e.Name}  LOG {e.File}";
        _body.text = TextOf(e.Id);
        _body.pageToDisplay = 1;
        _body.ForceMeshUpdate();
        // At least 1, and 1 when textInfo is missing.
        _pages = Math.Max(1, _body.textInfo != null ? _body.textInfo.pageCount : 1);

        // lastPage is true only when Update goes back from page 1, so left on page 1 of log 5
        // lands on the last page of log 4.
        Turn(lastPage ? _pages : 1);
    }

    /// <summary>
    /// Changes the page, and the footer with it.
    /// </summary>
    static void Turn(int page)
    {
        // Example: Turn(9) with 4 pages shows page 4; Turn(0) shows page 1.
        _page = Math.Max(1, Math.Min(page, _pages));
        _body.pageToDisplay = _page;

        var e = Entries[_index];
        _foot.text =
            $"{e.Name}, {e.Where}   -   log {_index + 1} of {Entries.Count} read in {_scope}"
            + (_unread > 0 ? $" ({_unread} not read yet)" : "")
            + $"   -   page {_page} of {_pages}\n"
            + $"<color={Grey}>Pages: left/right (D-pad, arrow keys, mouse wheel)     "
            + "Logs: up/down or the bumpers     Close: B, Esc or the X</color>";
    }

    /// <summary>
    /// The English text of an entry: the localized text, the text block's
    /// otherwise, cut at a line's end where it is too long.
    /// </summary>
    static string TextOf(uint id)
    {
        string t = null;
        // Any exception from the localized lookup is ignored, and the text block is tried instead.
        try { t = Localization.Text.Get(id); }
        catch { }
        if (string.IsNullOrWhiteSpace(t) && GameData.TextDataBlock.HasBlock(id))
            t = GameData.TextDataBlock.GetBlock(id)?.English;
        if (string.IsNullOrWhiteSpace(t))
            return $"<color={Grey}>(this log's text wasn't found)</color>";
        // Example: a 30000-character text whose last newline at or before index 20000 is at 15000
        // is cut there, and the note gives 15,000 characters left out.
        if (t.Length <= MaxChars) return t;

        int cut = t.LastIndexOf('\n', MaxChars);
        // When no newline lies in the second half of the limit (including none at all), the text
        // is cut hard at 20000.
        if (cut < MaxChars / 2) cut = MaxChars;
        return t.Substring(0, cut) + $"\n\n<color={Grey}>[the other {t.Length - cut:N0} characters of "
            + "this log are left out]</color>";
    }

    /// <summary>
    /// Used in rich-text color tags for hints and notes.
    /// </summary>
    const string Grey = "#8A9099";

    /// <summary>
    /// Whether the popup the reader put on is still up: the layer's popup,
    /// with its GameObject active.
    /// </summary>
    static bool IsOpen(out GlobalPopupMessageGuiLayer layer)
    {
        // layer is always assigned, even on the early return, because Show checks it.
        layer = GuiManager.GlobalPopupMessageLayer;
        if (_popup is null) return false;

        var held = layer != null ? layer.Popup : null;
        // Still up only when active and the layer holds the same native object; otherwise _popup
        // is cleared, so "closed" is logged once and later calls return early.
        if (_popup != null && _popup.gameObject.activeInHierarchy
            && held != null && held.Pointer == _popup.Pointer) return true;

        _popup = null;
        Plugin.L.LogInfo("reader: closed");
        return false;
    }

    /// <summary>
    /// Reads the keys, the mouse wheel and the controllers while the popup is
    /// up: close, turn the pages, or go from log to log.
    /// </summary>
    public static void Update()
    {
        if (_popup is null || !IsOpen(out _)) return;

        // Each is -1, 0 or +1. A later check overrides an earlier one: left beats right when both
        // are pressed, and the wheel or a controller overrides the keys.
        int pages = 0, logs = 0;
        bool close = Input.GetKeyDown(KeyCode.Escape);

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.PageDown)) pages = 1;
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.PageUp)) pages = -1;
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)) logs = 1;
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) logs = -1;

        // The mouse wheel turns the pages.
        float wheel = Input.mouseScrollDelta.y;
        // Deltas within 0.01 are ignored; wheel down turns forward.
        if (wheel < -0.01f) pages = 1;
        else if (wheel > 0.01f) pages = -1;

        // The controllers: D-pad and bumpers; B closes.
        var devices = InControl.InputManager.Devices;
        if (devices != null)
            for (int i = 0; i < devices.Count; i++)
            {
                var d = devices[i];
                if (d == null) continue;

                if (d.DPadRight.WasPressed) pages = 1;
                if (d.DPadLeft.WasPressed) pages = -1;
                if (d.DPadDown.WasPressed || d.RightBumper.WasPressed) logs = 1;
                if (d.DPadUp.WasPressed || d.LeftBumper.WasPressed) logs = -1;
                if (d.Action2.WasPressed) close = true;
            }

        // Closing is checked before anything else. On the next call, IsOpen(out) sees the popup gone
        // and clears _popup.
        if (close) { GlobalPopupMessageManager.HidePopup(); return; }
        if (Entries.Count == 0) return;

        // When a log change and a page change come in the same call, only the log change is
        // applied.
        if (logs != 0) { Go(_index + logs, false); return; }

        // Right on the last page goes to the next log's first page, and left on page 1 goes to the
        // previous log's last page; at the ends of the list Go ignores the move.
        if (pages > 0)
        {
            if (_page < _pages) Turn(_page + 1);
            else Go(_index + 1, false);
        }
        else if (pages < 0)
        {
            if (_page > 1) Turn(_page - 1);
            else Go(_index - 1, true);
        }
    }

    sealed class Entry
    {
        public uint Id;
        /// <summary>
        /// The expedition object's native pointer, compared with Menu.LastExpedition.Pointer in
        /// Show.
        /// </summary>
        public nint Expedition;
        public string Name;
        public string Where;
        public string File;
    }
}
