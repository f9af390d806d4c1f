/*
 * Draws a stack of key panels on the HUD while the player is placing pieces, and redraws them on
 * every placement update. BindConfig must run first, since it fills the static PanelSettings and
 * Fixed fields that every other method reads. Tick shows or hides the root, builds the root and
 * five panel objects once the HUD canvas exists, picks the panels for the current mode and draws
 * them from the bottom up, carrying a running bottom edge. Draw turns rows into pooled texts and
 * images, lays them out in two passes, then sizes and places the panel.
 */
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LanreDor
{
    /// <summary>
    /// On-screen key panels shown while the hammer is out: the keys of each action with their
    /// current values, icons and on/off switches, stacked at the screen's bottom right. Every
    /// layout value comes from PanelValues through PanelConfig.Real, so none enters the visible
    /// config file.
    /// </summary>
    internal static class BuildPanel
    {
        /// <summary>
        /// "Hud" at index 0 stands for the HUD's own font and is filled separately in EnsureFonts.
        /// The other names are looked up among the loaded font assets by exact name.
        /// </summary>
        private static readonly string[] FontNames = { "Hud", "AveriaSerifLibre", "Norsebold", "Arial" };
        // Sizes in panel pixels at a scale of 1; the panel's own Scale shrinks them all together.
        private const float BaseText = 20f, BaseKeyText = 12f, BaseKey = 30f, BaseIcon = 20f, BaseToggle = 20f;
        /// <summary>
        /// SeparatorGap is the space between consecutive key parts, and ValueGap the space between
        /// a label and its value.
        /// </summary>
        private const float SeparatorGap = 6f, ValueGap = 8f;
        /// <summary>
        /// Marks the wheel's place in Row.Keys. Draw draws the wheel sprite there instead of a key
        /// box.
        /// </summary>
        private const string WheelToken = "{wheel}";
        private static readonly Color LabelColor = Color.white;
        private static readonly Color ValueColor = new Color(1f, 0.85f, 0.45f, 1f);
        private static readonly Color KeyColor = new Color(0.92f, 0.92f, 0.92f, 1f);
        private static readonly Color KeyTextColor = new Color(0.1f, 0.1f, 0.1f, 1f);
        private static readonly Color ToggleOnColor = new Color(0.35f, 0.75f, 0.35f, 1f);
        private static readonly Color ToggleOffColor = new Color(0.4f, 0.4f, 0.4f, 1f);

        /// <summary>
        /// Filled by BindConfig and null until it runs, so StyleText and Draw depend on it having
        /// run.
        /// </summary>
        private static Fixed<bool> _fontBold, _alignLabels;
        private static Fixed<float> _cornerRadius, _panelGap, _panelWidth, _scale, _marginRight, _marginBottom;
        private static Fixed<string> _keyFont;
        private static Fixed<float> _keyTextScale, _keyBoxScale, _keyBoxOpacity, _keyRoundness, _keyOutlineOpacity, _keyOutlineThickness;
        private static Fixed<float> _toggleScale, _toggleRoundness, _toggleOutlineOpacity, _toggleOutlineThickness, _toggleOffsetX, _toggleOffsetY;
        private static Fixed<float> _degreesTextScale, _textOffsetX, _textOffsetY, _degreesOffsetX, _degreesOffsetY;
        private static Fixed<float> _iconScale, _iconOffsetX, _iconOffsetY;
        /// <summary>
        /// Settings of the five panels, in the order Build gives them to _panels: main 0, freeze 1,
        /// rotation 2, position 3 and exit 4.
        /// </summary>
        private static PanelSettings _main, _freeze, _rotation, _position, _exit;

        /// <summary>
        /// The root object under the HUD's root canvas. It stays null until Build succeeds.
        /// </summary>
        private static GameObject _root;
        private static Panel[] _panels;
        private static readonly Dictionary<string, TMP_FontAsset> Fonts = new Dictionary<string, TMP_FontAsset>();
        /// <summary>
        /// Set once EnsureFonts has read the HUD font. No later scan is made, so font assets loaded
        /// afterwards are never picked up.
        /// </summary>
        private static bool _fontsReady;
        /// <summary>
        /// Rounded sprites, keyed by their radius in whole pixels.
        /// </summary>
        private static readonly Dictionary<int, Sprite> Rounded = new Dictionary<int, Sprite>();
        private static Sprite _wheel;
        /// <summary>
        /// One icon per axis, each made on first use by Icon.
        /// </summary>
        private static readonly Sprite[] Icons = new Sprite[AxisIcons.Count];

        /// <summary>One panel on screen, with the texts and images it reuses from tick to tick.</summary>
        private sealed class Panel
        {
            public PanelSettings Settings;
            public RectTransform Rect;
            public Image Background;
            /// <summary>
            /// Pools reused from tick to tick. TextsUsed and ImagesUsed count how many the current
            /// draw has taken, and the rest are hidden at the end of Draw.
            /// </summary>
            public readonly List<TextMeshProUGUI> Texts = new List<TextMeshProUGUI>();
            public readonly List<Image> Images = new List<Image>();
            /// <summary>
            /// Every rect placed in the current draw, in placement order. The second pass of Draw
            /// shifts ranges of it by index.
            /// </summary>
            public readonly List<RectTransform> Order = new List<RectTransform>();
            public int TextsUsed, ImagesUsed;
            /// <summary>
            /// The furthest right edge reached by any placed element, used as the content width
            /// when PanelWidth is 0.
            /// </summary>
            public float Right;
        }

        /// <summary>
        /// One row: its keys ("+" and "/" between them, WheelToken for the wheel), the label, an
        /// optional icon and value, and what sits at the row's end (an angle or a switch).
        /// </summary>
        private sealed class Row
        {
            public readonly List<string> Keys = new List<string>();
            public string Label;
            /// <summary>
            /// -1 means no icon. Any other value is the axis index passed to Icon.
            /// </summary>
            public int Icon = -1;
            public string Value;
            public string Angle;
            /// <summary>
            /// -1 means no switch, 0 a switch that is off and 1 one that is on.
            /// </summary>
            public int Toggle = -1;
        }

        /// <summary>
        /// Binds every panel setting through PanelConfig.Real: the five panels with their titles,
        /// fonts, elements and row texts, and the shared sections. The values come from
        /// PanelValues, so none of them enters the config file.
        /// </summary>
        public static void BindConfig(ConfigFile config)
        {
            PanelConfig real = PanelConfig.Real;
            // The main and freeze panels get separators and a switch. Rotation and position add
            // values, the wheel, and axes or icons. Exit gets only separators.
            PanelElements toggle = PanelElements.Separators | PanelElements.Toggle;
            _main = new PanelSettings(real, "Panel Principal", "CONSTRUCCIÓN AVANZADA", FontNames, toggle);
            _main.BindText(real, "Atajo", "Construcción Avanzada", "Texto del atajo que activa la construccion avanzada.");
            _freeze = new PanelSettings(real, "Panel Freeze", "CONSTRUCCIÓN AVANZADA", FontNames, toggle);
            _freeze.BindText(real, "Freeze", "Congelar Pieza", "Texto de la tecla de congelar.");
            _freeze.BindText(real, "Voltear", "Voltear pieza", "Texto de la tecla de voltear.");
            _rotation = new PanelSettings(real, "Panel Rotacion", "ROTACIÓN DE PIEZAS", FontNames,
                PanelElements.Separators | PanelElements.Values | PanelElements.Wheel | PanelElements.Axis);
            _rotation.BindText(real, "GirarY", "Girar en Y", "Texto de girar en Y.");
            _rotation.BindText(real, "GirarX", "Girar en X", "Texto de girar en X.");
            _rotation.BindText(real, "GirarZ", "Girar en Z", "Texto de girar en Z.");
            _rotation.BindText(real, "Ejes", "Ejes", "Texto de la tecla de ejes.");
            _rotation.BindText(real, "EjesLocal", "Local", "Valor de los ejes locales.");
            _rotation.BindText(real, "EjesGlobal", "Global", "Valor de los ejes globales.");
            _rotation.BindText(real, "Reiniciar", "Reiniciar rotación", "Texto de reiniciar la rotacion.");
            _rotation.BindText(real, "Copiar", "Copiar rotación", "Texto de copiar la rotacion.");
            _rotation.BindText(real, "Precision", "Precisión de rotación:", "Texto de la precision de rotacion.");
            _position = new PanelSettings(real, "Panel Posicion", "POSICIÓN DE PIEZAS", FontNames,
                PanelElements.Separators | PanelElements.Values | PanelElements.Wheel | PanelElements.Icons);
            _position.BindText(real, "PasoGrande", "Paso grande:", "Texto del paso grande.");
            _position.BindText(real, "PasoFino", "Paso fino:", "Texto del paso fino.");
            _position.BindText(real, "RuedaAdelanteAtras", "Adelante / Atrás", "Texto de mover adelante y atras.");
            _position.BindText(real, "RuedaIzquierdaDerecha", "Izquierda / Derecha", "Texto de mover a los lados.");
            _position.BindText(real, "RuedaSubirBajar", "Subir / Bajar", "Texto de subir y bajar.");
            _position.BindText(real, "ReiniciarPosicion", "Reiniciar posición", "Texto de reiniciar la posicion.");
            // The exit panel passes null for its title.
            _exit = new PanelSettings(real, "Panel Salir", null, FontNames, PanelElements.Separators);
            _exit.BindText(real, "Salir", "Salir de construcción avanzada", "Texto de salir de la construccion avanzada.");

            _fontBold = real.Bind("Panel", "FontBold", true, "Textos de los paneles en negrita.");
            _cornerRadius = real.Bind("Panel", "PanelCornerRadius", 12f, "Radio de las esquinas de los paneles, en pixeles.");
            _alignLabels = real.Bind("Panel", "AlignLabels", true, "Alinea los textos de las filas de un panel en una columna.");
            _panelGap = real.Bind("Panel", "PanelGap", 12f, "Espacio entre los paneles apilados, en pixeles.");
            _panelWidth = real.Bind("Panel", "PanelWidth", 0f, "Ancho de los paneles, en pixeles (0 = se ajusta al contenido).");
            _scale = real.Bind("Panel", "Scale", 0.5f, "Tamano de todos los paneles.");
            _marginRight = real.Bind("Panel", "MarginRight", 12f, "Distancia al borde derecho de la pantalla, en pixeles.");
            _marginBottom = real.Bind("Panel", "MarginBottom", 100f, "Distancia al borde inferior de la pantalla, en pixeles.");
            _keyFont = real.Bind("Botones", "KeyFont", "Arial", "Fuente del texto de los botones.");
            _keyTextScale = real.Bind("Botones", "KeyTextScale", 1.7f, "Tamano del texto de los botones.");
            _keyBoxScale = real.Bind("Botones", "KeyBoxScale", 0.85f, "Tamano de los botones.");
            _keyBoxOpacity = real.Bind("Botones", "KeyBoxOpacity", 1f, "Opacidad de los botones.");
            _keyRoundness = real.Bind("Botones", "KeyRoundness", 0.6f, "Redondez de las esquinas de los botones (0 = rectos, 1 = redondos).");
            _keyOutlineOpacity = real.Bind("Botones", "KeyOutlineOpacity", 0.6f, "Opacidad del borde de los botones.");
            _keyOutlineThickness = real.Bind("Botones", "KeyOutlineThickness", 0.3f, "Grosor del borde de los botones (1 = 10 pixeles).");
            _toggleScale = real.Bind("Interruptor", "ToggleScale", 1.25f, "Tamano de los interruptores.");
            _toggleRoundness = real.Bind("Interruptor", "ToggleRoundness", 1f, "Redondez de los interruptores (0 = rectos, 1 = redondos).");
            _toggleOutlineOpacity = real.Bind("Interruptor", "ToggleOutlineOpacity", 0f, "Opacidad del borde de los interruptores.");
            _toggleOutlineThickness = real.Bind("Interruptor", "ToggleOutlineThickness", 0.2f, "Grosor del borde de los interruptores (1 = 10 pixeles).");
            _toggleOffsetX = real.Bind("Interruptor", "ToggleOffsetX", 0f, "Mueve los interruptores en horizontal, en pixeles (positivo = a la derecha).");
            _toggleOffsetY = real.Bind("Interruptor", "ToggleOffsetY", 0f, "Mueve los interruptores en vertical, en pixeles (positivo = hacia arriba).");
            _degreesTextScale = real.Bind("Textos Rotacion y Posicion", "DegreesTextScale", 1f, "Tamano del texto de los grados.");
            _textOffsetX = real.Bind("Textos Rotacion y Posicion", "TextOffsetX", 0f, "Mueve los textos de las filas en horizontal, en pixeles (positivo = a la derecha).");
            _textOffsetY = real.Bind("Textos Rotacion y Posicion", "TextOffsetY", 0f, "Mueve los textos de las filas en vertical, en pixeles (positivo = hacia arriba).");
            _degreesOffsetX = real.Bind("Textos Rotacion y Posicion", "DegreesOffsetX", 0f, "Mueve los grados en horizontal, en pixeles (positivo = a la derecha).");
            _degreesOffsetY = real.Bind("Textos Rotacion y Posicion", "DegreesOffsetY", 0f, "Mueve los grados en vertical, en pixeles (positivo = hacia arriba).");
            _iconScale = real.Bind("Iconos Rotacion y Posicion", "IconScale", 1f, "Tamano de los iconos de girar y mover.");
            _iconOffsetX = real.Bind("Iconos Rotacion y Posicion", "IconOffsetX", 0f, "Mueve los iconos en horizontal, en pixeles (positivo = a la derecha).");
            _iconOffsetY = real.Bind("Iconos Rotacion y Posicion", "IconOffsetY", 0f, "Mueve los iconos en vertical, en pixeles (positivo = hacia arriba).");
        }

        /// <summary>
        /// Collects the fonts the names refer to, once the HUD exists: "Hud" is the HUD's own text
        /// font, the others the loaded TextMeshPro font assets of those names.
        /// </summary>
        public static void EnsureFonts()
        {
            // Returns without marking ready until the HUD's hover text exists, so a later call
            // tries again.
            if (_fontsReady || Hud.instance == null || Hud.instance.m_hoverName == null) return;
            Fonts["Hud"] = Hud.instance.m_hoverName.font;
            foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (System.Array.IndexOf(FontNames, font.name) > 0 && !Fonts.ContainsKey(font.name)) Fonts[font.name] = font;
            _fontsReady = true;
        }

        /// <summary>Gives a text the named font, or the HUD's when the name is not found, bold if set.</summary>
        public static void StyleText(TMP_Text text, string fontName)
        {
            EnsureFonts();
            // Falls back to the HUD font when the name is null, unknown or its asset was
            // destroyed. If even "Hud" is missing, TryGetValue leaves font null.
            if (fontName == null || !Fonts.TryGetValue(fontName, out TMP_FontAsset font) || font == null)
                Fonts.TryGetValue("Hud", out font);
            text.font = font;
            // Bold follows the FontBold setting, read on every call.
            text.fontStyle = _fontBold.Value ? FontStyles.Bold : FontStyles.Normal;
        }

        /// <summary>
        /// Runs every placement update of the local player: the panels show only while the hammer
        /// is out, and their values follow the state on every tick.
        /// </summary>
        public static void Tick(Player player)
        {
            // With no player or no place mode, the root is hidden (only if it is still active) and
            // no layout is done.
            if (player == null || !player.InPlaceMode())
            {
                if (_root != null && _root.activeSelf) _root.SetActive(false);
                return;
            }
            // Nothing is drawn until Build finds the HUD canvas.
            if (!Build()) return;
            if (!_root.activeSelf) _root.SetActive(true);

            // From the bottom up: the last panel of each list sits lowest.
            float bottom = _marginBottom.Value;
            if (!RotState.Active)
            {
                // Normal mode shows only the main panel and hides the four others.
                Hide(1, 2, 3, 4);
                Draw(_panels[0], MainRows(), ref bottom);
                return;
            }
            Hide(0);
            // In advanced mode the exit panel is drawn first, so it sits lowest, with position,
            // rotation and freeze above it in that order.
            Draw(_panels[4], new List<Row> { Keys(_exit.Text("Salir"), Plugin.RotationModeKey.Value) }, ref bottom);
            // With moving off, the position panel is hidden and adds no height, so the rotation
            // panel sits directly on the exit panel.
            if (Plugin.MoveEnabled.Value) Draw(_panels[3], PositionRows(), ref bottom);
            else Hide(3);
            Draw(_panels[2], RotationRows(), ref bottom);
            Draw(_panels[1], FreezeRows(), ref bottom);
        }

        private static List<Row> MainRows()
        {
            Row mode = Keys(_main.Text("Atajo"), Plugin.RotationModeKey.Value);
            mode.Toggle = RotState.Active ? 1 : 0;
            Row cam = Keys(_main.Text("Cámara libre"), Plugin.FreeCamKey.Value);
            cam.Toggle = FreeCam.Active ? 1 : 0;
            return new List<Row> { mode, cam };
        }

        private static List<Row> FreezeRows()
        {
            Row freeze = Keys(_freeze.Text("Freeze"), Plugin.FreezeKey.Value);
            freeze.Toggle = FreezeState.Frozen ? 1 : 0;
            Row cam = Keys(_freeze.Text("Cámara libre"), Plugin.FreeCamKey.Value);
            cam.Toggle = FreeCam.Active ? 1 : 0;
            return new List<Row> { freeze, Keys(_freeze.Text("Voltear"), Plugin.FlipPieceKey.Value), cam };
        }

        private static List<Row> RotationRows()
        {
            Vector3 euler = RotState.Rot.eulerAngles;
            // Turning in Y has no shortcut of its own, so this row shows the wheel alone.
            Row y = Wheel(Keys(_rotation.Text("GirarY")), RotState.AxisY, euler.y);
            Row x = Wheel(Keys(_rotation.Text("GirarX"), Plugin.XRotationKey.Value), RotState.AxisX, euler.x);
            Row z = Wheel(Keys(_rotation.Text("GirarZ"), Plugin.ZRotationKey.Value), RotState.AxisZ, euler.z);
            Row axes = Keys(_rotation.Text("Ejes"), Plugin.ToggleAxesKey.Value);
            // The value shows the local or the global text, whichever RotState.Local selects.
            axes.Value = _rotation.Text(RotState.Local ? "EjesLocal" : "EjesGlobal");
            // Two shortcuts are shown as alternatives, "A / B".
            Row precision = Keys(_rotation.Text("Precision"), Plugin.SnapDivisionIncrement.Value, Plugin.SnapDivisionDecrement.Value);
            // A step of 22.5 shows as "22.5°".
            precision.Value = Number(RotState.Step) + "°";
            return new List<Row>
            {
                y, x, z, axes, Keys(_rotation.Text("Reiniciar"), Plugin.ResetAllRotationKey.Value),
                Keys(_rotation.Text("Copiar"), Plugin.CopyPieceRotation.Value), precision,
            };
        }

        private static List<Row> PositionRows()
        {
            Row large = Keys(_position.Text("PasoGrande"), Plugin.MoveWheelLargeStepKey.Value);
            // An amount of 0.5 shows as "0.5 m".
            large.Value = Number(Plugin.MoveAmountLarge.Value) + " m";
            Row fine = Keys(_position.Text("PasoFino"), Plugin.MoveWheelFineStepKey.Value);
            fine.Value = Number(Plugin.MoveAmountFine.Value) + " m";
            return new List<Row>
            {
                Wheel(Keys(_position.Text("RuedaAdelanteAtras"), Plugin.MoveForwardKey.Value), AxisIcons.MoveDepth, null),
                Wheel(Keys(_position.Text("RuedaIzquierdaDerecha"), Plugin.MoveSidewaysKey.Value), AxisIcons.MoveSideways, null),
                Wheel(Keys(_position.Text("RuedaSubirBajar"), Plugin.MoveVerticalKey.Value), AxisIcons.MoveVertical, null),
                large, fine, Keys(_position.Text("ReiniciarPosicion"), Plugin.ResetOffsetKey.Value),
            };
        }

        /// <summary>
        /// Up to three decimals in the invariant culture: 1 gives "1", 0.125 gives "0.125" and
        /// 0.12345 gives "0.123".
        /// </summary>
        private static string Number(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>A row whose keys are the shortcuts given, as alternatives joined by "/".</summary>
        private static Row Keys(string label, params KeyboardShortcut[] shortcuts)
        {
            var row = new Row { Label = label };
            for (int i = 0; i < shortcuts.Length; i++)
            {
                // "/" separates alternative shortcuts, and "+" follows each modifier, so Ctrl+G
                // and H give "Ctrl", "+", "G", "/", "H".
                if (i > 0) row.Keys.Add("/");
                foreach (KeyCode modifier in shortcuts[i].Modifiers)
                {
                    row.Keys.Add(KeyName(modifier));
                    row.Keys.Add("+");
                }
                row.Keys.Add(KeyName(shortcuts[i].MainKey));
            }
            return row;
        }

        /// <summary>Adds the mouse wheel after the keys, with an icon, and the angle when one is given.</summary>
        private static Row Wheel(Row row, int icon, float? angle)
        {
            // A "+" joins the wheel to any keys before it. With no keys, the row starts with the
            // wheel.
            if (row.Keys.Count > 0) row.Keys.Add("+");
            row.Keys.Add(WheelToken);
            row.Icon = icon;
            // DeltaAngle(0, a) maps 0..360 into -180..180, so 270 shows as "-90°".
            if (angle.HasValue) row.Angle = Number(Mathf.DeltaAngle(0f, angle.Value)) + "°";
            return row;
        }

        /// <summary>The name a player reads on the key: either side of a modifier is the same key.</summary>
        private static string KeyName(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftShift: case KeyCode.RightShift: return "Shift";
                case KeyCode.LeftControl: case KeyCode.RightControl: return "Ctrl";
                case KeyCode.LeftAlt: case KeyCode.RightAlt: return "Alt";
                default:
                    string name = key.ToString();
                    // Digit keys lose the "Alpha" prefix, so Alpha5 reads "5".
                    return name.StartsWith("Alpha") ? name.Substring(5) : name;
            }
        }

        private static void Hide(params int[] panels)
        {
            foreach (int i in panels)
                if (_panels[i].Rect.gameObject.activeSelf) _panels[i].Rect.gameObject.SetActive(false);
        }

        private static bool Build()
        {
            // Built lazily on first use and reused, like FloatingText; false until the HUD's root
            // canvas exists.
            if (_root != null) return true;
            // The HUD and its hover text must exist before anything is built.
            if (Hud.instance == null || Hud.instance.m_hoverName == null) return false;
            Canvas canvas = Hud.instance.m_hoverName.canvas;
            // Uses the root canvas, so the panels are placed against the whole screen rather than
            // a nested canvas.
            if (canvas != null) canvas = canvas.rootCanvas;
            if (canvas == null) return false;

            EnsureFonts();
            // Host looks the panels up under this root by its name.
            _root = new GameObject("MivorioBuildPanels", typeof(RectTransform));
            _root.transform.SetParent(canvas.transform, false);
            var rootRect = (RectTransform)_root.transform;
            // Anchors from 0 to 1 with a size delta of 0 stretch the root over the whole canvas.
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.sizeDelta = Vector2.zero;
            PanelSettings[] settings = { _main, _freeze, _rotation, _position, _exit };
            _panels = new Panel[settings.Length];
            for (int i = 0; i < settings.Length; i++)
            {
                // Each panel object is named after its settings Section.
                var go = new GameObject(settings[i].Section, typeof(RectTransform));
                go.transform.SetParent(_root.transform, false);
                var rect = (RectTransform)go.transform;
                // Anchored to the screen's bottom right corner.
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 0f);
                // The background is added first, so it draws behind every child. It is sliced so
                // the rounded sprite keeps its corners.
                Image background = go.AddComponent<Image>();
                background.raycastTarget = false;
                background.type = Image.Type.Sliced;
                // Starts hidden, and Draw shows it.
                go.SetActive(false);
                _panels[i] = new Panel { Settings = settings[i], Rect = rect, Background = background };
            }
            return true;
        }

        /// <summary>
        /// Lays one panel out, top to bottom: the title with its line, then the rows, each from
        /// left to right. Labels then move to one column after the widest keys when AlignLabels
        /// is set, and angles and switches to another after the longest row.
        /// </summary>
        private static void Draw(Panel panel, List<Row> rows, ref float bottom)
        {
            PanelSettings s = panel.Settings;
            // Resets the counters and Order, but the pooled objects stay. Any left unused are
            // hidden at the end.
            panel.TextsUsed = panel.ImagesUsed = 0;
            panel.Order.Clear();
            panel.Right = 0f;
            // y is measured down from the panel's top and grows as content is added.
            float padX = s.PaddingX.Value, y = s.PaddingY.Value;
            float textSize = BaseText * s.TextScale.Value;
            float keyHeight = BaseKey * _keyBoxScale.Value;
            // The icon size takes both the shared IconScale and the panel's own AxisIconScale.
            float iconSize = BaseIcon * _iconScale.Value * s.AxisIconScale.Value;
            float toggleHeight = BaseToggle * _toggleScale.Value;
            float wheelHeight = BaseIcon * s.WheelIconScale.Value;

            TextMeshProUGUI title = null;
            RectTransform line = null;
            if (s.TitleText != null)
            {
                // The title is first placed at the left. Its x is redone once the panel width is
                // known.
                title = AddText(panel, Loc.T(s.TitleText.Value), s.TitleFont.Value, BaseText * s.TitleScale.Value, LabelColor,
                    padX + s.TitleOffsetX.Value, 0f, s.TitleLetterSpacing.Value);
                float titleHeight = title.preferredHeight;
                // Subtracting the offset moves the title up, because y grows downward.
                Move(panel, (RectTransform)title.transform, null, y + titleHeight * 0.5f - s.TitleOffsetY.Value);
                y += titleHeight;
                if (s.LineThickness.Value > 0f)
                {
                    // The line is placed with zero width and sized to the panel width minus
                    // padding once that width is known.
                    line = AddImage(panel, "Line", null, LabelColor, padX, y - s.LineOffsetY.Value + s.LineThickness.Value * 0.5f,
                        0f, s.LineThickness.Value);
                    y += s.LineThickness.Value;
                }
                y += s.HeaderGap.Value;
            }

            // Labels and icons of rotation and position rows sit in one column after the icons.
            bool iconPanel = rows.Exists(r => r.Icon >= 0);
            float keysLeft = padX + s.KeyOffsetX.Value;
            // labelStart and labelStop bracket the Order indices of each row's icon, label and
            // value, so the second pass moves just those. Angles and switches go to endItems with
            // their own x offsets instead.
            var keyWidths = new float[rows.Count];
            var labelStart = new int[rows.Count];
            var labelStop = new int[rows.Count];
            var labelEnds = new float[rows.Count];
            var endItems = new List<(RectTransform Rect, float OffsetX)>();
            float widestKeys = 0f;
            for (int i = 0; i < rows.Count; i++)
            {
                Row row = rows[i];
                // The row is as tall as its tallest element. With the defaults, a key box is 30 ×
                // 0.85 = 25.5 and a switch 20 × 1.25 = 25, and text counts as 1.2 times its size.
                float height = Mathf.Max(row.Keys.Count > 0 ? keyHeight : 0f, textSize * 1.2f);
                if (row.Keys.Contains(WheelToken)) height = Mathf.Max(height, wheelHeight);
                if (row.Icon >= 0) height = Mathf.Max(height, iconSize);
                if (row.Toggle >= 0) height = Mathf.Max(height, toggleHeight);
                float center = y + height * 0.5f;
                float x = keysLeft;
                foreach (string part in row.Keys)
                {
                    // A gap goes before every key part except the first.
                    if (x > keysLeft) x += SeparatorGap;
                    float keyY = center - s.KeyOffsetY.Value;
                    if (part == "+" || part == "/")
                        x += AddText(panel, part, s.SeparatorFont.Value, textSize, LabelColor, x, keyY, 0f).preferredWidth;
                    else if (part == WheelToken)
                        x += AddImage(panel, "Wheel", WheelSprite(), LabelColor, x, keyY, wheelHeight * 0.7f, wheelHeight).sizeDelta.x;
                    else
                        x += AddKey(panel, part, x, keyY, keyHeight);
                }
                // The width the row's keys took, later used to shift its label.
                keyWidths[i] = x - keysLeft;
                widestKeys = Mathf.Max(widestKeys, keyWidths[i]);
                labelStart[i] = panel.Order.Count;

                // Labels are first placed as if the keys had zero width, and the second pass adds
                // the key width.
                float labelX = keysLeft + s.KeyLabelGap.Value + s.LabelOffsetX.Value;
                float labelY = center - s.LabelOffsetY.Value;
                // Only panels with icon rows take the shared text offsets.
                if (iconPanel)
                {
                    labelX += _textOffsetX.Value;
                    labelY -= _textOffsetY.Value;
                }
                if (row.Icon >= 0)
                {
                    // The icon starts where the label does before the shift, so it moves with the
                    // label.
                    float iconX = keysLeft + s.KeyLabelGap.Value + _iconOffsetX.Value + s.AxisIconOffsetX.Value;
                    float iconY = center - _iconOffsetY.Value - s.AxisIconOffsetY.Value;
                    AddImage(panel, "Icon " + row.Icon, Icon(row.Icon), Color.white, iconX, iconY, iconSize, iconSize);
                }
                TextMeshProUGUI label = AddText(panel, row.Label, s.LabelFont.Value, textSize, LabelColor, labelX, labelY, 0f);
                // end is the label's right edge before the shift, extended by the value when there
                // is one.
                float end = labelX + label.preferredWidth;
                if (row.Value != null)
                {
                    TextMeshProUGUI value = AddText(panel, row.Value, s.ValueFont.Value, BaseText * s.ValueTextScale.Value, ValueColor,
                        end + ValueGap + s.ValueOffsetX.Value, center - s.ValueOffsetY.Value, 0f);
                    end += ValueGap + value.preferredWidth;
                }
                labelEnds[i] = end;
                labelStop[i] = panel.Order.Count;
                if (row.Angle != null)
                {
                    // The angle is placed at x 0, and the second pass moves it to the end column.
                    TextMeshProUGUI angle = AddText(panel, row.Angle, s.ValueFont.Value,
                        BaseText * _degreesTextScale.Value * s.AngleTextScale.Value, ValueColor, 0f,
                        center - _degreesOffsetY.Value - s.AngleOffsetY.Value, 0f);
                    endItems.Add(((RectTransform)angle.transform, _degreesOffsetX.Value + s.AngleOffsetX.Value));
                }
                // Switch images also go to endItems and wait for the end column.
                if (row.Toggle >= 0) AddToggle(panel, row.Toggle == 1, center - _toggleOffsetY.Value, toggleHeight, endItems);
                y += height + s.RowSpacing.Value;
            }
            // Removes the spacing after the last row. With no rows, nothing is removed.
            y -= rows.Count > 0 ? s.RowSpacing.Value : 0f;

            // Second pass: each row's icon, label and value move past its keys (or the widest
            // keys), then the row ends go to their own column after the longest row.
            float endColumn = 0f;
            for (int i = 0; i < rows.Count; i++)
            {
                // With AlignLabels, every label moves by the widest keys: key widths of 40 and 70
                // both shift by 70. Without it, they shift by 40 and 70.
                float shift = _alignLabels.Value ? widestKeys : keyWidths[i];
                for (int k = labelStart[i]; k < labelStop[i]; k++)
                    Move(panel, panel.Order[k], panel.Order[k].anchoredPosition.x + shift, null);
                // labelEnds was measured before the shift, so the shift is added here. The column
                // starts KeyLabelGap after the longest row.
                endColumn = Mathf.Max(endColumn, labelEnds[i] + shift + s.KeyLabelGap.Value);
            }
            // Each end item goes to the column plus its own offset, such as the knob's place
            // inside its track.
            foreach (var item in endItems) Move(panel, item.Rect, endColumn + item.OffsetX, null);

            // A fixed PanelWidth wins. Otherwise the width is the content's right edge, which
            // already includes the left padding, plus the right padding.
            float width = _panelWidth.Value > 0f ? _panelWidth.Value : panel.Right + padX;
            // PaddingY is applied at both the top and the bottom.
            float panelHeight = y + s.PaddingY.Value;
            if (title != null)
            {
                string alignment = s.TitleAlignment.Value;
                float titleWidth = title.preferredWidth;
                // "Center" and "Right" align the title, and any other value keeps it at the left
                // padding.
                float titleX = alignment == "Center" ? (width - titleWidth) * 0.5f
                    : alignment == "Right" ? width - padX - titleWidth : padX;
                Move(panel, (RectTransform)title.transform, titleX + s.TitleOffsetX.Value, null);
            }
            if (line != null) line.sizeDelta = new Vector2(width - 2f * padX, line.sizeDelta.y);

            // Pooled texts and images this draw did not use are hidden, so stale rows from an
            // earlier, longer draw vanish.
            for (int i = panel.TextsUsed; i < panel.Texts.Count; i++)
                if (panel.Texts[i].gameObject.activeSelf) panel.Texts[i].gameObject.SetActive(false);
            for (int i = panel.ImagesUsed; i < panel.Images.Count; i++)
                if (panel.Images[i].gameObject.activeSelf) panel.Images[i].gameObject.SetActive(false);

            panel.Background.sprite = RoundedSprite(_cornerRadius.Value);
            panel.Background.color = new Color(0f, 0f, 0f, s.BackgroundOpacity.Value);
            panel.Rect.sizeDelta = new Vector2(width, panelHeight);
            // The panel is scaled about its bottom-right pivot, so that corner stays put while the
            // panel shrinks.
            panel.Rect.localScale = Vector3.one * _scale.Value;
            // A negative x moves the panel left of the screen's right edge, and PanelOffsetX and
            // PanelOffsetY nudge each panel separately.
            panel.Rect.anchoredPosition = new Vector2(-_marginRight.Value + s.PanelOffsetX.Value, bottom + s.PanelOffsetY.Value);
            if (!panel.Rect.gameObject.activeSelf) panel.Rect.gameObject.SetActive(true);
            // sizeDelta is unscaled, so the next panel starts height × Scale plus PanelGap higher:
            // 200 × 0.5 + 12 = 112.
            bottom += panelHeight * _scale.Value + _panelGap.Value;
        }

        /// <summary>A key box: the outline, the box and the key's name centred in it; returns its width.</summary>
        private static float AddKey(Panel panel, string name, float x, float y, float height)
        {
            // A thickness of 1 means 10 pixels, so 0.3 gives 3.
            float thickness = _keyOutlineThickness.Value * 10f;
            // A roundness of 1 makes the radius half the height. At 0.6 and a height of 25.5 the
            // radius is 7.65, drawn with an 8-pixel sprite.
            float radius = _keyRoundness.Value * height * 0.5f;
            // The text is taken before the boxes so its width is known when sizing them.
            TextMeshProUGUI text = MakeText(panel);
            SetText(text, name, _keyFont.Value, BaseKeyText * _keyTextScale.Value, KeyTextColor, 0f);
            // The box is at least square, and otherwise the text width plus 0.3 of the height of
            // padding on each side.
            float width = Mathf.Max(height, text.preferredWidth + height * 0.6f);
            if (thickness > 0f && _keyOutlineOpacity.Value > 0f)
                AddImage(panel, "Key Outline", RoundedSprite(radius + thickness), new Color(1f, 1f, 1f, _keyOutlineOpacity.Value),
                    x - thickness, y, width + 2f * thickness, height + 2f * thickness);
            Color box = KeyColor;
            box.a = _keyBoxOpacity.Value;
            AddImage(panel, "Key", RoundedSprite(radius), box, x, y, width, height);
            // Placed after the box, so the name draws on top of it.
            Place(panel, (RectTransform)text.transform, x + (width - text.preferredWidth) * 0.5f, y, text.preferredWidth, text.preferredHeight);
            return width;
        }

        /// <summary>A switch: a rounded track, green when on, with its knob at the matching end.</summary>
        private static void AddToggle(Panel panel, bool on, float y, float height, List<(RectTransform Rect, float OffsetX)> endItems)
        {
            // The track is twice as long as it is high.
            float width = height * 2f;
            float radius = _toggleRoundness.Value * height * 0.5f;
            float thickness = _toggleOutlineThickness.Value * 10f;
            // The outline is drawn only when both its thickness and its opacity are above 0. The
            // default opacity of 0 leaves it out.
            if (thickness > 0f && _toggleOutlineOpacity.Value > 0f)
                endItems.Add((AddImage(panel, "Toggle Outline", RoundedSprite(radius + thickness),
                    new Color(1f, 1f, 1f, _toggleOutlineOpacity.Value), 0f, y, width + 2f * thickness, height + 2f * thickness),
                    _toggleOffsetX.Value - thickness));
            // Host reads the "Toggle On" and "Toggle Off" names to print the switch state.
            endItems.Add((AddImage(panel, on ? "Toggle On" : "Toggle Off", RoundedSprite(radius), on ? ToggleOnColor : ToggleOffColor,
                0f, y, width, height), _toggleOffsetX.Value));
            // The knob is 0.8 of the height, leaving 0.1 above and below. When on, it sits 0.1
            // height from the right end, and when off 0.1 from the left, so a height of 25 puts it
            // at 27.5 or 2.5 in a 50 track.
            float knob = height * 0.8f;
            endItems.Add((AddImage(panel, "Knob", RoundedSprite(radius * 0.8f), Color.white, 0f, y, knob, knob),
                _toggleOffsetX.Value + (on ? width - height * 0.9f : height * 0.1f)));
        }

        private static TextMeshProUGUI AddText(Panel panel, string text, string font, float size, Color color, float x, float y, float spacing)
        {
            TextMeshProUGUI t = MakeText(panel);
            SetText(t, text, font, size, color, spacing);
            Place(panel, (RectTransform)t.transform, x, y, t.preferredWidth, t.preferredHeight);
            return t;
        }

        private static TextMeshProUGUI MakeText(Panel panel)
        {
            // The pool grows only when every existing text is in use.
            if (panel.TextsUsed == panel.Texts.Count)
            {
                var go = new GameObject("Text", typeof(RectTransform));
                go.transform.SetParent(panel.Rect, false);
                TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
                t.raycastTarget = false;
                // No wrapping, so preferredWidth measures a single line, which all the layout
                // relies on.
                t.enableWordWrapping = false;
                t.alignment = TextAlignmentOptions.Left;
                panel.Texts.Add(t);
            }
            TextMeshProUGUI text = panel.Texts[panel.TextsUsed++];
            if (!text.gameObject.activeSelf) text.gameObject.SetActive(true);
            return text;
        }

        private static void SetText(TextMeshProUGUI t, string text, string font, float size, Color color, float spacing)
        {
            t.text = text;
            StyleText(t, font);
            t.fontSize = size;
            t.color = color;
            t.characterSpacing = spacing;
        }

        private static RectTransform AddImage(Panel panel, string name, Sprite sprite, Color color, float x, float y, float width, float height)
        {
            // The same pool rule as for texts: a new image is made only when all are in use.
            if (panel.ImagesUsed == panel.Images.Count)
            {
                var go = new GameObject("Image", typeof(RectTransform));
                go.transform.SetParent(panel.Rect, false);
                Image created = go.AddComponent<Image>();
                created.raycastTarget = false;
                panel.Images.Add(created);
            }
            Image image = panel.Images[panel.ImagesUsed++];
            if (!image.gameObject.activeSelf) image.gameObject.SetActive(true);
            // Renamed on each use, since a pooled image changes role from tick to tick. Host reads
            // these names.
            image.gameObject.name = name;
            image.sprite = sprite;
            // Rounded sprites have borders and slice. The wheel sprite has zero border and
            // stretches as a plain image.
            image.type = sprite != null && sprite.border.x > 0f ? Image.Type.Sliced : Image.Type.Simple;
            image.color = color;
            var rect = (RectTransform)image.transform;
            Place(panel, rect, x, y, width, height);
            return rect;
        }

        /// <summary>
        /// Places an element by its left edge and vertical centre, measured down from the panel's
        /// top left. Elements draw in the order placed, so a later one covers an earlier one.
        /// </summary>
        private static void Place(Panel panel, RectTransform rect, float x, float y, float width, float height)
        {
            // A top-left anchor with a left-middle pivot makes x the left edge and y the vertical
            // centre.
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 0.5f);
            rect.sizeDelta = new Vector2(width, height);
            // Sibling order stays equal to placement order, so a later element covers an earlier
            // one and Host reads parts in drawing order.
            rect.SetAsLastSibling();
            panel.Order.Add(rect);
            Move(panel, rect, x, y);
        }

        private static void Move(Panel panel, RectTransform rect, float? x, float? y)
        {
            Vector2 p = rect.anchoredPosition;
            // A null coordinate keeps its current value. y is negated because layout y grows
            // downward while anchored y grows upward.
            rect.anchoredPosition = new Vector2(x ?? p.x, y.HasValue ? -y.Value : p.y);
            // Right is updated on every move, including the second-pass shifts.
            panel.Right = Mathf.Max(panel.Right, rect.anchoredPosition.x + rect.sizeDelta.x);
        }

        /// <summary>
        /// Each icon is made on first request and reused after.
        /// </summary>
        private static Sprite Icon(int axis) => Icons[axis] ?? (Icons[axis] = AxisIcons.Make(axis));

        /// <summary>A white rounded square that slices into any size with corners of that radius.</summary>
        private static Sprite RoundedSprite(float radius)
        {
            // The radius is rounded to whole pixels, at least 1, and that is the cache key: 7.65
            // becomes 8.
            int r = Mathf.Max(1, Mathf.RoundToInt(radius));
            // The sprite != null check catches a destroyed sprite, which is then made again.
            if (Rounded.TryGetValue(r, out Sprite sprite) && sprite != null) return sprite;
            // r pixels of corner on each side plus a 2-pixel middle that stretches, so r = 8 gives
            // 18 × 18.
            int size = 2 * r + 2;
            var pixels = new Color32[size * size];
            for (int py = 0; py < size; py++)
                for (int px = 0; px < size; px++)
                {
                    // Distance from the pixel centre to the square inset by the radius.
                    float dx = Mathf.Max(0f, Mathf.Max(r - (px + 0.5f), px + 0.5f - (size - r)));
                    // dx and dy are each 0 inside the inset square, so only corner pixels get a
                    // true distance.
                    float dy = Mathf.Max(0f, Mathf.Max(r - (py + 0.5f), py + 0.5f - (size - r)));
                    // Alpha is 1 well inside and 0 beyond the rounded edge, with a one-pixel ramp
                    // between: exactly at distance r it is 0.5.
                    float alpha = Mathf.Clamp01(r - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                    pixels[py * size + px] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255f));
                }
            // A border of r on every side keeps the corners unstretched when the image is sliced.
            sprite = MakeSprite(pixels, size, size, new Vector4(r, r, r, r));
            sprite.name = "Rounded " + r;
            Rounded[r] = sprite;
            return sprite;
        }

        /// <summary>A mouse seen from above: a rounded outline with the wheel at its top.</summary>
        private static Sprite WheelSprite()
        {
            // Made once and reused.
            if (_wheel != null) return _wheel;
            // A 24 × 36 pixel image with an outline radius of 11.
            const int width = 24, height = 36, radius = 11;
            var pixels = new Color32[width * height];
            for (int py = 0; py < height; py++)
                for (int px = 0; px < width; px++)
                {
                    float cx = px + 0.5f, cy = py + 0.5f;
                    // dx and dy measure the distance to a vertical segment at x 12 running from y
                    // 12 to 24, the spine of the rounded outline.
                    float dx = Mathf.Max(0f, Mathf.Max(radius + 1f - cx, cx - (width - radius - 1f)));
                    float dy = Mathf.Max(0f, Mathf.Max(radius + 1f - cy, cy - (height - radius - 1f)));
                    // edge is the distance from the ring 11 away from that spine, so the outline
                    // runs from x 1 to 23 and y 1 to 35.
                    float edge = Mathf.Abs(Mathf.Sqrt(dx * dx + dy * dy) - radius);
                    // The wheel is a bar 4 pixels wide at the centre, from 20 to 30 pixels up.
                    // Texture rows count from the bottom, so it sits near the top.
                    bool wheel = Mathf.Abs(cx - width * 0.5f) <= 2f && cy >= height - 16f && cy <= height - 6f;
                    // Full alpha within 1 pixel of the ring, fading to 0 at 2 pixels.
                    float alpha = wheel ? 1f : Mathf.Clamp01(2f - edge);
                    pixels[py * width + px] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255f));
                }
            // A zero border makes AddImage draw this sprite as a simple, stretched image.
            _wheel = MakeSprite(pixels, width, height, new Vector4(0f, 0f, 0f, 0f));
            _wheel.name = "Wheel";
            return _wheel;
        }

        private static Sprite MakeSprite(Color32[] pixels, int width, int height, Vector4 border)
        {
            // RGBA32 without mipmaps. Clamp keeps bilinear sampling at the edges from wrapping to
            // the opposite side.
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.SetPixels32(pixels);
            // Uploads the pixels without generating mipmaps.
            tex.Apply(false);
            // The pivot is the centre, at 100 pixels per unit, with a full-rectangle mesh and the
            // given border for slicing.
            return Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
        }
    }
}
