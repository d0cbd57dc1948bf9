using UnityEngine;

namespace Zafkiel.Utils
{
    /// <summary>
    /// Placement of a UI element inside its parent, copied onto its RectTransform.
    /// </summary>
    public class UIComponentConfig
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 pivot;
    }
}
