// Stand-in for the Unity engine's UI (Canvas, RectTransform, RectTransformUtility,
// UnityEngine.UI's Graphic, Image and Outline) and for TextMeshPro (TMPro's TMP_Text,
// TextMeshProUGUI, TMP_FontAsset). Nothing is drawn: the components hold what a renderer would
// read, and a text measures itself plainly from its length and size.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;

        /// <summary>The topmost canvas above this one, or this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>The pivot's place relative to the anchors, in the parent's units.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        internal override void CopyLocal(Transform source)
        {
            base.CopyLocal(source);
            var r = (RectTransform)source;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            pivot = r.pivot;
            sizeDelta = r.sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// A screen point in the rectangle's own units, for a rectangle whose position is given in
        /// screen pixels (a screen-space canvas); false when it cannot be reached.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(local.x, local.y);
            return !float.IsNaN(local.x) && !float.IsNaN(local.y);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite;
        public Type type;
    }

    public class Outline : Behaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Left, Center, Right }

    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public float characterSpacing;

        /// <summary>
        /// A plain measure: half the font size a character, plus the extra spacing (in hundredths
        /// of the font size) between characters.
        /// </summary>
        public float preferredWidth
        {
            get
            {
                int n = (text ?? "").Length;
                return n == 0 ? 0f : n * fontSize * 0.5f + (n - 1) * characterSpacing * fontSize * 0.01f;
            }
        }

        public float preferredHeight => fontSize * 1.2f;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
