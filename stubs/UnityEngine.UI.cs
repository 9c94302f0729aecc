/*
 * Stand-in for Unity's UI (UnityEngine.UI) and TextMeshPro (TMPro): the graphics and buttons that
 * the game's panels are made of, with the members that the plug-in and the other stand-ins call.
 * Nothing is drawn; a graphic keeps its colour and a text its string.
 */
using UnityEngine;

namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { }

    public class Selectable : MonoBehaviour {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition { get; set; } = Transition.ColorTint;
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable { }
}

namespace TMPro {
    public enum TextAlignmentOptions { Left, Center }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.Graphic {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
