// Stand-in for the text component (TextMesh Pro): a text and its settings, no rendering; a paged text's page
// count comes from its length, its font size and its rect.
using System;
using UnityEngine;

namespace TMPro
{
    public enum TextOverflowModes { Overflow, Page }
    public enum TextAlignmentOptions { TopLeft, BottomLeft }

    public class TMP_TextInfo
    {
        public int pageCount;
    }

    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 24, fontSizeMin, fontSizeMax;
        public bool enableAutoSizing, enableWordWrapping;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment;
        public int pageToDisplay = 1;
        public TMP_TextInfo textInfo;
        public RectTransform rectTransform => (RectTransform) transform;

        // A character is taken as half the font size wide and a line as 1.25 times it high.
        public void ForceMeshUpdate()
        {
            var size = rectTransform.sizeDelta;
            var perLine = Math.Max(1, (int) (size.x / (fontSize * 0.5f)));
            var perPage = Math.Max(1, (int) (size.y / (fontSize * 1.25f)));
            var lines = 0;
            foreach (var line in text.Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
            textInfo = new TMP_TextInfo { pageCount = overflowMode == TextOverflowModes.Page ? (lines + perPage - 1) / perPage : 1 };
        }
    }
}
