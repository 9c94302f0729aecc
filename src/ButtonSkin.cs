/*
 * Restyles one existing button in place. Take saves and overrides the button's transition, image
 * colour, text colouring and label scale, then builds a Jatify face behind its children. Update
 * must be called repeatedly by the owner to refresh the label and the hover and disabled colours,
 * because the button's own highlight is off. Release puts back everything Take changed and
 * destroys the face, and Take always releases first, so one skin holds at most one button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DvergrAutomationJatifyPatch {
    // One button restyled as a Jatify face: a panel behind it with the live label, recoloured
    // on hover and dimmed when unavailable. The button's clicks still do what they did.
    internal sealed class ButtonSkin {
        private const float SmallestFontSize = 9f;
        private const float TextInset = 6f;
        internal Transform Target;
        internal string Text;
        private Image faceLine;
        private Image faceFill;
        private TextMeshProUGUI faceText;
        private Image buttonImage;
        private Color buttonColour;
        private TMP_Text originalText;
        private Vector3 originalTextScale;
        private Behaviour textColour;
        private Selectable.Transition originalTransition;
        private float fontSize;

        /// <summary>
        /// A destroyed face compares equal to null under Unity's overloaded ==, so this returns
        /// false after the face is gone and the owner can take the button again.
        /// </summary>
        internal bool Holds(Transform target) { return Target != null && Target == target && faceLine != null; }

        internal void Take(Transform target, float size) {
            // Restores whatever button this skin held before, so the saved originals always belong
            // to the current target.
            Release();
            Target = target;
            fontSize = size;
            Button button = target.GetComponent<Button>();
            if (button != null) {
                originalTransition = button.transition;
                button.transition = Selectable.Transition.None;
            }
            buttonImage = target.GetComponent<Image>();
            if (buttonImage != null) {
                buttonColour = buttonImage.color;
                buttonImage.color = Color.clear;
                // The image is made invisible but still receives raycasts, so clicks land on the
                // button while the non-raycast face shows on top.
                buttonImage.raycastTarget = true;
            }
            // Left alone, the button's own text colouring would put its colour back over ours.
            textColour = target.GetComponent("ButtonTextColor") as Behaviour;
            if (textColour != null) textColour.enabled = false;
            originalText = target.GetComponentInChildren<TMP_Text>(true);
            if (originalText != null) {
                originalTextScale = originalText.transform.localScale;
                // Scaling to zero hides the original label but keeps it active, so its text keeps
                // updating and Label can still read it.
                originalText.transform.localScale = Vector3.zero;
            }
            faceLine = Face(target, JatifyKit.Colour("line2", Fallback.Line), out faceFill);
            RectTransform faceRect = faceLine.rectTransform;
            faceRect.localScale = Vector3.one;
            faceText = JatifyKit.Text(faceRect, "T", Label(), JatifyKit.Medium, fontSize, JatifyKit.Colour("dim", Fallback.Dim));
            faceText.alignment = TextAlignmentOptions.Center;
            faceText.richText = true;
            // Shrinks a long label to fit a narrow button rather than letting it run off both ends.
            faceText.enableAutoSizing = true;
            faceText.fontSizeMin = SmallestFontSize;
            // Auto-sizing runs between 9 and the requested size. For example, a size of 14 lets a
            // long label shrink as far as 9.
            faceText.fontSizeMax = fontSize;
            RectTransform textRect = faceText.rectTransform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // Leaves 6 units of padding on each side of the label.
            textRect.offsetMin = new Vector2(TextInset, 0);
            textRect.offsetMax = new Vector2(-TextInset, 0);
        }

        private string Label() {
            // A non-empty Text override wins. Otherwise the hidden original label is mirrored, or
            // an empty string if there is none.
            return !string.IsNullOrEmpty(Text) ? Text : (originalText != null ? originalText.text : "");
        }

        internal void Update() {
            if (faceLine == null || Target == null) return;
            string label = Label();
            // Assigns only on change, since every TextMeshPro text assignment triggers a rebuild.
            if (faceText.text != label) faceText.text = label;
            Button button = Target.GetComponent<Button>();
            bool interactable = button == null || button.interactable;
            bool hover = interactable && Hovered(Target);
            faceLine.color = hover ? JatifyKit.Colour("accent", Fallback.Accent) : JatifyKit.Colour("line2", Fallback.Line);
            if (faceFill != null) faceFill.color = hover ? JatifyKit.Colour("accentSoft", Fallback.AccentSoft) : JatifyKit.Colour("raised", Fallback.Raised);
            // A disabled button is muted whatever the hover state. An enabled one shows white text
            // on hover and the theme text colour otherwise.
            faceText.color = !interactable ? JatifyKit.Colour("mute", Fallback.Mute) : (hover ? Color.white : JatifyKit.Colour("text", Fallback.Text));
        }

        // Jatify's box in the theme's raised fill, stretched over the whole target and moved to its
        // first child so it draws behind the target's other children.
        internal static Image Face(Transform target, Color line, out Image fill) {
            Image outline = JatifyKit.Box(target, "DAJP_Face", JatifyKit.Colour("raised", Fallback.Raised), line, JatifyKit.FaceRadius, out fill);
            RectTransform faceRect = outline.rectTransform;
            faceRect.anchorMin = Vector2.zero;
            faceRect.anchorMax = Vector2.one;
            faceRect.offsetMin = Vector2.zero;
            faceRect.offsetMax = Vector2.zero;
            faceRect.SetAsFirstSibling();
            return outline;
        }

        // Hit-tested against the mouse directly, since the button's own highlight is switched off.
        internal static bool Hovered(Transform target) {
            RectTransform rect = target as RectTransform;
            if (rect == null) return false;
            Canvas canvas = rect.GetComponentInParent<Canvas>();
            // A Screen Space Overlay canvas needs a null camera for RectTransformUtility. Other
            // render modes use the root canvas's world camera.
            Camera camera = canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.worldCamera : null;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, camera);
        }

        /// <summary>
        /// With no target, it only clears fields, so calling it twice changes nothing further.
        /// </summary>
        internal void Release() {
            if (Target != null) {
                if (faceLine != null) Object.Destroy(faceLine.gameObject);
                if (originalText != null) originalText.transform.localScale = originalTextScale;
                if (textColour != null) textColour.enabled = true;
                if (buttonImage != null) buttonImage.color = buttonColour;
                Button button = Target.GetComponent<Button>();
                // Restores the transition saved in Take. That value was only saved when the button
                // existed, which matches this check.
                if (button != null) button.transition = originalTransition;
            }
            Target = null;
            faceLine = null;
            faceFill = null;
            faceText = null;
            originalText = null;
            textColour = null;
            buttonImage = null;
        }
    }
}
