/*
 * Harmony prefixes on the settings page and on CellSettingGlobals let the log tracker's switches
 * sit among the game's own Gameplay rows. Each added row gets an id from a fixed block, and Of and
 * Title turn any id the game passes back into a Switch, a fixed title or null. Every prefix
 * returns true for an id outside the block, so the game's own code runs, and false for one of ours
 * after filling in the answer itself. The toggles read and write their state through each Switch,
 * so the page never stores it.
 */
using System;
using BepInEx.Configuration;
using CellMenu;
using HarmonyLib;

namespace GTFOLogTracker;

/// <summary>
/// One row of the settings page: what it's called, its explanation, and what its config entry is worth right now.
/// </summary>
internal sealed class Switch
{
    public readonly string Section;
    public readonly string Key;
    public readonly string Title;
    public readonly string Help;
    public readonly bool Default;
    public ConfigEntry<bool> Entry;                // null until the config is bound

    public Switch(string section, string key, string title, string help)
    {
        Section = section;
        Key = key;
        Title = title;
        Help = help;
        // Every switch starts out on, and that default is what On reports until Entry is set.
        Default = true;
    }

    /// <summary>The entry's value, or the default while it isn't bound.</summary>
    public bool On => Entry?.Value ?? Default;
}

/// <summary>
/// The Gameplay page of the game's settings, with the rows this tool adds to it: a blank row, a heading, and a toggle for each switch.
/// </summary>
internal static class SettingsMenu
{
    const int Gap     = 98300;          // the blank row above the heading
    const int Heading = 98301;          // the heading itself
    const int First   = 98302;          // the rows; Settings.All's index, from here
    const string HeadingTitle = "Log tracker";

    /// <summary>Counts the errors logged, so that at most five are.</summary>
    static int _errors;

    /// <summary>The switch behind one of the ids the page hands us, or null when it isn't ours at all.</summary>
    static Switch Of(eCellSettingID id)
    {
        // For example, id 98303 gives c = 1, so Settings.All[1]; the heading at 98301 gives c = -1
        // and so null.
        int c = (int) id - First;
        // Ids past the last switch also give null, so the block's length follows Settings.All.
        return c < 0 || c >= Settings.All.Length ? null : Settings.All[c];
    }

    /// <summary>The name a row of ours has, or null when the row isn't ours.</summary>
    static string Title(eCellSettingID id) => id switch
    {
        (eCellSettingID) Heading => HeadingTitle,
        (eCellSettingID) Gap     => "",
        _                        => Of(id)?.Title,
    };

    /// <summary>
    /// Appends the blank row, the heading and one toggle per switch to the Gameplay page's rows, once.
    /// </summary>
    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.CreateSubmenu))]
    static class Rows
    {
        static void Prefix(eSettingsSubMenuId subMenuId,
                           Il2CppSystem.Collections.Generic.List<iSettingsFieldData> settingsData)
        {
            // Only the Gameplay submenu gets the rows; any other submenu, or a missing list, is
            // left as the game built it.
            if (subMenuId != eSettingsSubMenuId.Gameplay || settingsData == null)
                return;
            try
            {
                // The heading already being there means the rows are added already.
                for (int i = 0; i < settingsData.Count; ++i)
                    if (settingsData[i] != null && settingsData[i].Id == (eCellSettingID) Heading) return;

                // Appending in this order puts the blank row and the heading above the toggles,
                // which follow Settings.All's order.
                Add(settingsData, Gap, eSettingInputType.Empty);
                Add(settingsData, Heading, eSettingInputType.Header);
                for (int i = 0; i < Settings.All.Length; ++i)
                    Add(settingsData, First + i, eSettingInputType.Toggle);
                Plugin.L.LogInfo($"settings: {Settings.All.Length} rows added to the game's settings, Gameplay, under {HeadingTitle}");
            }
            catch (Exception e)
            {
                // _errors is only ever incremented, so the errors counted 0 to 4 are logged and
                // later ones are swallowed.
                if (_errors++ < 5) Plugin.L.LogError($"settings: the rows weren't added: {e}");
            }
        }

        static void Add(Il2CppSystem.Collections.Generic.List<iSettingsFieldData> list, int id, eSettingInputType type)
        {
            var row = new SettingsFieldData();
            row.Id = (eCellSettingID) id;
            row.Type = type;
            row.Title = Title(row.Id);
            // The game's list holds the interface type, so the row is cast through the interop
            // layer before it is added.
            list.Add(row.Cast<iSettingsFieldData>());
        }
    }

    /// <summary>
    /// The name of a row of ours; every other id passes through untouched.
    /// </summary>
    [HarmonyPatch(typeof(CellSettingGlobals), nameof(CellSettingGlobals.GetLocalizedSettingTitle))]
    static class Named
    {
        static bool Prefix(eCellSettingID id, ref string __result)
        {
            string title = Title(id);
            // A null title means the id isn't ours, so the game's own localized title is returned.
            if (title == null) return true;
            __result = title;
            return false;
        }
    }

    /// <summary>
    /// The explanation of a row of ours, from its switch; a row that isn't ours keeps the game's own tooltip.
    /// </summary>
    [HarmonyPatch(typeof(CellSettingGlobals), nameof(CellSettingGlobals.TryGetLocalizedSettingsTooltip))]
    static class Explained
    {
        static bool Prefix(eCellSettingID id, ref string tooltip, ref bool __result)
        {
            // The blank row and the heading count as ours here too, but they have no switch, so
            // they get no tooltip and __result is false.
            if (Title(id) == null) return true;
            tooltip = Of(id)?.Help;
            __result = tooltip != null;
            return false;
        }
    }

    /// <summary>
    /// What a toggle of ours shows, from its config entry.
    /// </summary>
    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.GetToggleValue))]
    static class Get
    {
        static bool Prefix(eCellSettingID setting, ref bool __result)
        {
            Switch s = Of(setting);
            // For the heading and the blank row the original is skipped and __result is left as it
            // stands, so the game never looks them up as settings of its own.
            if (s == null) return Title(setting) == null;    // nothing of ours asked
            __result = s.On;
            return false;
        }
    }

    /// <summary>
    /// Flips a toggle of ours, in its config entry.
    /// </summary>
    [HarmonyPatch(typeof(CM_PageSettings), nameof(CM_PageSettings.ToggleValue))]
    static class Flip
    {
        static bool Prefix(eCellSettingID setting, ref bool __result)
        {
            Switch s = Of(setting);
            if (s == null) return Title(setting) == null;
            Settings.Set(s, !s.On);
            // What the page shows is read back through On after Set, not taken from the value
            // passed in.
            __result = s.On;
            return false;
        }
    }
}
