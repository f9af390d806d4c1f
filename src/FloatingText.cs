/*
 * Shows a timed text message on the HUD's root canvas, placed at a point projected from near the
 * player. Show stores the message, sets its expiry and flags that the screen position must be
 * taken again. Tick builds the text object on first use, hides it when nothing should show, and
 * otherwise positions, styles and fades it. A preview setting keeps sample text visible and
 * re-projected with full opacity even when no message is live.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LanreDor
{
    internal static class FloatingText
    {
        private static TMPro.TextMeshProUGUI _text;
        private static RectTransform _rect;
        private static Canvas _canvas;
        private static string _message = "";
        /// <summary>
        /// Unscaled time at which the current message expires; it starts at 0, so nothing counts as
        /// live until Show runs.
        /// </summary>
        private static float _until;
        private static Outline _outline;

        /// <summary>
        /// Set by Show so the next Tick projects the anchor once and then keeps _anchorScreen fixed
        /// for the rest of the message.
        /// </summary>
        private static bool _needAnchor;
        private static Vector3 _anchorScreen;

        /// <summary>
        /// Returns false and stores nothing when floating messages are turned off, so the caller
        /// can tell the message was not taken.
        /// </summary>
        public static bool Show(string message)
        {
            if (!Plugin.FloatingMessages.Value) return false;
            _message = message;
            // Unscaled time makes the duration ignore time scale: shown at 100 s with 3 s
            // configured, the message stays live until 103 s.
            _until = Time.unscaledTime + Plugin.MessageSeconds.Value;
            _needAnchor = true;
            return true;
        }

        /// <summary>
        /// Returns true at once when the text already exists; otherwise it returns false, and Tick
        /// retries, until the HUD hover-name text and its canvas exist.
        /// </summary>
        private static bool Build()
        {
            if (_text != null) return true;
            if (Hud.instance == null || Hud.instance.m_hoverName == null)
                return false;
            _canvas = Hud.instance.m_hoverName.canvas;
            // The root canvas is used so the text is positioned in the top-level canvas space
            // rather than inside a nested canvas.
            if (_canvas != null) _canvas = _canvas.rootCanvas;
            if (_canvas == null)
                return false;

            BuildPanel.EnsureFonts();
            GameObject go = new GameObject("MivorioFloatingText", typeof(RectTransform));
            go.transform.SetParent(_canvas.transform, false);
            _rect = go.GetComponent<RectTransform>();
            // With the anchor at the canvas centre and the pivot on the left edge, the local point
            // from Tick becomes the left edge of the 900x80 box, matching the left alignment and
            // no wrapping.
            _rect.anchorMin = _rect.anchorMax = new Vector2(0.5f, 0.5f);
            _rect.pivot = new Vector2(0f, 0.5f);
            _rect.sizeDelta = new Vector2(900, 80);

            _text = go.AddComponent<TMPro.TextMeshProUGUI>();
            _text.raycastTarget = false;
            _text.enableWordWrapping = false;
            _text.alignment = TMPro.TextAlignmentOptions.Left;
            _outline = go.AddComponent<Outline>();
            _outline.effectColor = new Color(0f, 0f, 0f, 0.85f);
            _outline.effectDistance = new Vector2(1.5f, -1.5f);
            // Starts hidden; only Tick activates it.
            go.SetActive(false);
            return true;
        }

        public static void Tick(Player player)
        {
            bool preview = Plugin.MessagePreview.Value;
            bool live = Time.unscaledTime < _until;

            // Hides the text when there is neither a preview nor a live message, no player, or the
            // feature is off.
            if ((!preview && !live) || player == null || !Plugin.FloatingMessages.Value)
            {
                if (_text != null && _text.gameObject.activeSelf)
                    _text.gameObject.SetActive(false);
                return;
            }
            if (!Build()) return;
            Camera cam = Camera.main;
            if (cam == null) return;

            // The world point to place the text above is computed only once per message, and frozen:
            // text must be stable. Without this, the text shakes because the camera
            // and the player move independently each frame.
            Vector3 anchor = player.transform.position
                + Vector3.up * Plugin.MessageHeight.Value
                + player.transform.right * Plugin.MessageSide.Value
                + player.transform.forward * Plugin.MessageForward.Value;
            // A new message projects once and freezes; in preview, with no live message, the
            // anchor is re-projected every frame so it follows the player.
            if (_needAnchor || !live)
            {
                Vector3 projected = cam.WorldToScreenPoint(anchor);
                // A z of zero or less means the point is behind the camera; _needAnchor stays true
                // so the next frame tries again.
                if (projected.z <= 0f) { _text.gameObject.SetActive(false); return; }
                _anchorScreen = projected;
                _needAnchor = false;
            }
            Vector3 screen = _anchorScreen + new Vector3(Plugin.MessageScreenX.Value, Plugin.MessageScreenY.Value, 0f);

            RectTransform canvasRect = _canvas.GetComponent<RectTransform>();
            // Overlay canvases need a null camera for the screen-to-local conversion; other render
            // modes use the canvas's world camera.
            Camera uiCam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screen, uiCam, out Vector2 local))
                return;
            _rect.anchoredPosition = local;

            // The preview always shows the sample text, even when there is nothing to show.
            string shown = Loc.T(live ? _message : Plugin.TextWorkbench.Value);
            _text.text = shown;
            BuildPanel.StyleText(_text, Plugin.MessageFont.Value);
            _text.fontSize = Plugin.MessageSize.Value;

            // Fade example: with 1 s of fade and 0.25 s left, alpha is 0.25; the 0.01 floor keeps
            // the division away from zero, and a preview keeps full opacity.
            float alpha = 1f;
            if (live && !preview)
            {
                float remaining = _until - Time.unscaledTime;
                float fade = Mathf.Max(0.01f, Plugin.MessageFadeSeconds.Value);
                if (remaining < fade) alpha = Mathf.Clamp01(remaining / fade);
            }
            Color c = Plugin.MessageColor.Value;
            // Scales the configured colour's own alpha rather than replacing it.
            c.a *= alpha;
            _text.color = c;
            _outline.enabled = Plugin.MessageOutline.Value;

            if (!_text.gameObject.activeSelf) _text.gameObject.SetActive(true);
        }
    }
}
