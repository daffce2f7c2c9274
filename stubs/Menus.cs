// Stand-in for the game's menus: the rundown page laid out from the game's data, the settings page, the global
// popup and the GUI layers; texts and buttons are plain objects with positions, nothing is drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CellMenu;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class MainMenuGuiLayer
{
    public static MainMenuGuiLayer Current = new();
    public CM_PageRundown_New PageRundownNew = Build.Make<CM_PageRundown_New>("CM_PageRundown_New", null, default);
}

public static class GuiManager
{
    public static GlobalPopupMessageGuiLayer GlobalPopupMessageLayer = new();
    public static NavMarkerLayer NavMarkerLayer = new();
}

public class GlobalPopupMessageGuiLayer
{
    public CM_GlobalPopup Popup;
}

public enum PopupType { GlobalMessagePopup }

public class PopupMessage
{
    public PopupType PopupType;
    public bool BlinkInContent;
    public float BlinkTimeInterval;
    public string Header, UpperText, LowerText;
    public Il2CppSystem.Action OnCloseCallback;
}

public class CM_GlobalPopup : MonoBehaviour
{
    public TextMeshPro m_headerText, m_upperText, m_lowerText;
}

public static class GlobalPopupMessageManager
{
    // A popup with a header, a large upper text and a lower one, held by the layer until hidden.
    public static CM_GlobalPopup ShowPopup(PopupMessage message)
    {
        var popup = Build.Make<CM_GlobalPopup>("popup", null, default);
        popup.m_headerText = Build.Text(popup, "header", 300, message.Header);
        popup.m_upperText = Build.Text(popup, "upper", 50, message.UpperText);
        popup.m_upperText.rectTransform.sizeDelta = new Vector2(800, 400);
        popup.m_lowerText = Build.Text(popup, "lower", -250, message.LowerText);
        popup.m_lowerText.rectTransform.sizeDelta = new Vector2(800, 100);
        return GuiManager.GlobalPopupMessageLayer.Popup = popup;
    }

    public static void HidePopup()
    {
        var layer = GuiManager.GlobalPopupMessageLayer;
        layer.Popup?.gameObject.SetActive(false);
        layer.Popup = null;
    }
}

static class Build
{
    public static T Make<T>(string name, Transform parent, Vector3 at) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = at;
        return go.AddComponent<T>();
    }

    public static TextMeshPro Text(Component owner, string name, float y, string text)
    {
        var line = Make<TextMeshPro>(name, owner.transform, new Vector3(0, y, 0));
        line.text = text;
        return line;
    }
}

namespace CellMenu
{
    public class CM_Item : MonoBehaviour
    {
        public UnityEvent m_onBtnPress;
        public Il2CppSystem.Action<int> OnBtnPressCallback;
        public void SetText(string text) => gameObject.GetComponentInChildren<TextMeshPro>().text = text;
    }

    public class CM_ExpeditionIcon_New : MonoBehaviour
    {
        public ExpeditionInTierData DataBlock;
        public string ShortName;
        public bool IsHidden;
        public TextMeshPro m_statusText, m_hostingFriendsCountText;
    }

    public class CM_RundownTierMarker : MonoBehaviour
    {
        public TextMeshPro m_header;
    }

    public class CM_ExpeditionWindow : MonoBehaviour
    {
        public ExpeditionInTierData m_data;
        public TextMeshPro m_depthTitle, m_artifactHeatTitle;
    }

    public class CM_RundownSelection : MonoBehaviour
    {
        public string RundownKey;
        public TextMeshPro m_rundownText, m_hostingFriendsCountText;
    }

    public class CM_PageRundown_New : MonoBehaviour
    {
        public List<CM_ExpeditionIcon_New> m_expIconsAll = new();
        public List<CM_RundownSelection> m_rundownSelections = new();
        public RundownDataBlock m_currentRundownData;
        public CM_RundownTierMarker m_tierMarkerSectorSummary;
        public CM_ExpeditionWindow m_expeditionWindow;
        public CM_Item m_creditsButton, m_aboutTheRundownButton, m_discordButton;

        // Lays the page out on a rundown: a button per rundown, the rundown's expeditions with their status and
        // friends lines, the tier marker, the expedition window (shut until one is chosen) and a column of buttons.
        public void Open(RundownDataBlock rundown)
        {
            m_currentRundownData = rundown;
            foreach (var data in RundownDataBlock.GetAllBlocks())
            {
                var selection = Build.Make<CM_RundownSelection>(data.name, transform, new Vector3(-600, 300 - 60 * m_rundownSelections.Count, 0));
                selection.RundownKey = "Local_" + data.persistentID;
                selection.m_rundownText = Build.Text(selection, "name", 0, data.name);
                selection.m_hostingFriendsCountText = Build.Text(selection, "friends", -22, "");
                m_rundownSelections.Add(selection);
            }
            foreach (var expedition in rundown.Expeditions)
            {
                var name = $"{rundown.name}{expedition.Tier}{expedition.Index + 1}";
                var icon = Build.Make<CM_ExpeditionIcon_New>(name, transform, new Vector3(150 * m_expIconsAll.Count, 0, 0));
                icon.DataBlock = expedition;
                icon.ShortName = name;
                icon.m_statusText = Build.Text(icon, "status", -40, "");
                icon.m_hostingFriendsCountText = Build.Text(icon, "friends", -70, "");
                m_expIconsAll.Add(icon);
            }
            m_tierMarkerSectorSummary = Build.Make<CM_RundownTierMarker>("tier marker", transform, new Vector3(0, 350, 0));
            m_tierMarkerSectorSummary.m_header = Build.Text(m_tierMarkerSectorSummary, "header", 0, "SECTORS CLEARED");
            m_expeditionWindow = Build.Make<CM_ExpeditionWindow>("expedition window", transform, new Vector3(500, 0, 0));
            m_expeditionWindow.m_depthTitle = Build.Text(m_expeditionWindow, "depth", 28, "DEPTH");
            m_expeditionWindow.m_artifactHeatTitle = Build.Text(m_expeditionWindow, "heat", 0, "ARTIFACT HEAT");
            m_expeditionWindow.gameObject.SetActive(false);
            var column = new GameObject("buttons").transform;
            column.parent = transform;
            column.localPosition = new Vector3(800, -200, 0);
            (m_creditsButton, m_aboutTheRundownButton, m_discordButton) = (Button(column, "CREDITS", 0), Button(column, "ABOUT", -68), Button(column, "DISCORD", -136));
        }

        static CM_Item Button(Transform column, string label, float y)
        {
            var button = Build.Make<CM_Item>(label, column, new Vector3(0, y, 0));
            button.gameObject.AddComponent<TextMeshPro>().text = label;
            return button;
        }
    }

    public enum eCellSettingID { }
    public enum eSettingsSubMenuId { Display, Gameplay }
    public enum eSettingInputType { Empty, Header, Toggle }

    public interface iSettingsFieldData
    {
        eCellSettingID Id { get; }
    }

    public class SettingsFieldData : Il2CppObjectBase, iSettingsFieldData
    {
        public eCellSettingID Id { get; set; }
        public eSettingInputType Type;
        public string Title;
    }

    // The settings page: a submenu shows the rows it is given, a toggle its value, which a click flips.
    public class CM_PageSettings
    {
        public readonly Dictionary<eCellSettingID, bool> Toggles = new();
        public Il2CppSystem.Collections.Generic.List<iSettingsFieldData> Shown;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateSubmenu(eSettingsSubMenuId subMenuId, Il2CppSystem.Collections.Generic.List<iSettingsFieldData> settingsData) => Shown = settingsData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetToggleValue(eCellSettingID setting) => Toggles.GetValueOrDefault(setting);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ToggleValue(eCellSettingID setting) => Toggles[setting] = !Toggles.GetValueOrDefault(setting);
    }

    public static class CellSettingGlobals
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLocalizedSettingTitle(eCellSettingID id) => id.ToString();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetLocalizedSettingsTooltip(eCellSettingID id, out string tooltip)
        {
            tooltip = null;
            return false;
        }
    }
}
