/*
 * Sets up the plugin's settings and startup work. On load it binds user settings to the main
 * BepInEx config file and fixed settings to a separate file in the system temp folder, and it
 * creates message settings that take their values straight from code. It then sets the rotation
 * state's starting values, drops stale entries from the main file, and hands the config to the
 * panel and localization helpers. After that it applies the Harmony patches in the assembly. The
 * settings sit in static fields that other code reads directly. Each frame it runs two patch
 * updates and saves the main config file once a second has passed with no further change, with a
 * last save on quit.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace LanreDor
{
    /// <summary>
    /// BepInEx loads this class as the plugin. Guid names it and, by BepInEx's default, also names
    /// the main config file behind Config, so a different Guid would start from a fresh settings
    /// file.
    /// </summary>
    [BepInPlugin(Guid, "TalveLor", PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake, so the patches applied there are grouped
        /// under this id.
        /// </summary>
        public const string Guid = "mivorio.buildgizmo";
        /// <summary>
        /// Shown both in the plugin attribute and in the load message written at the end of Awake.
        /// </summary>
        public const string PluginVersion = "0.1.0";

        /// <summary>
        /// Set to the plugin's own logger as the first step of Awake, before anything that may log,
        /// such as the warning in ClearOrphans. It is null until then.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        // Ajustes avanzados **fijos**: se enlazan a un .cfg aparte en la carpeta temporal,
        // asi que no acaban en el archivo visible y el codigo lleva el valor.
        // Para cambiarlos solo hay que editar aqui el valor por defecto.
        internal static ConfigFile Hidden;

        // Gizmo
        public static ConfigEntry<int> SnapDivisions;
        /// <summary>
        /// Each key entry is bound in Awake with a default shortcut. Some defaults reuse a key: V
        /// for ResetRotationKey, ResetAllRotationKey and MoveVerticalKey, V with LeftControl for
        /// ResetOffsetKey, and T for CopyPieceRotation, with T plus LeftShift for FlipPieceKey. The
        /// bound descriptions say how a modifier or a quick tap tells them apart, so changing one
        /// default should keep that pairing in mind.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> XRotationKey;
        public static ConfigEntry<KeyboardShortcut> ZRotationKey;
        public static ConfigEntry<KeyboardShortcut> ResetRotationKey;
        public static ConfigEntry<KeyboardShortcut> ResetAllRotationKey;
        public static ConfigEntry<KeyboardShortcut> ToggleAxesKey;
        public static ConfigEntry<KeyboardShortcut> CopyPieceRotation;
        public static ConfigEntry<KeyboardShortcut> FlipPieceKey;
        public static ConfigEntry<KeyboardShortcut> SelectTargetPieceKey;
        /// <summary>
        /// Bound under the key SnapDivisionsIncreaseKey, and the next under
        /// SnapDivisionsDecreaseKey, so the names in the file differ from the field names.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> SnapDivisionIncrement;
        public static ConfigEntry<KeyboardShortcut> SnapDivisionDecrement;
        /// <summary>
        /// Toggles a frozen piece position. Defaults to F1.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> FreezeKey;
        /// <summary>
        /// Defaults to Shift plus R. Its starting on or off state comes from
        /// RotationModeStartsActive, through RotState.Active in Awake.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> RotationModeKey;
        // Primer estado de la rotacion y de los ejes (luego se alternan con las teclas del juego).
        public static ConfigEntry<bool> RotationModeStartsActive;
        /// <summary>
        /// This group is bound to the Hidden file, not to Config. None of these entries appear in
        /// the main settings file, and the defaults written in Awake are the values in use.
        /// </summary>
        public static ConfigEntry<bool> DeactivateOnHammerUnequip;
        public static ConfigEntry<bool> ReleaseOnPlace;
        public static ConfigEntry<bool> ReleaseOnPieceChange;
        /// <summary>
        /// Copied once into RotState.Local in Awake as the starting frame for the axes: true means
        /// local to the piece, false means aligned with the world.
        /// </summary>
        public static ConfigEntry<bool> LocalFrameMode;
        public static ConfigEntry<bool> IgnoreTerrainOpPrefab;
        /// <summary>
        /// A comma-separated list of prefab names. The default is an empty string.
        /// </summary>
        public static ConfigEntry<string> IgnorePrefabNameList;

        // UI
        public static ConfigEntry<bool> ShowGizmo;
        /// <summary>
        /// This option and LocalPivotAtCenter are user settings in Config, while the related
        /// LocalGizmoPlacement is bound to Hidden.
        /// </summary>
        public static ConfigEntry<bool> GlobalPivotAtCursor;
        public static ConfigEntry<bool> LocalPivotAtCenter;
        public static ConfigEntry<bool> GizmoIntro;
        public static ConfigEntry<bool> LocalGizmoPlacement;
        /// <summary>
        /// Spin is a Hidden entry limited to 0 to 360 degrees. Scale (0.1 to 1) and seconds (0.03
        /// to 1) are in Config.
        /// </summary>
        public static ConfigEntry<float> GizmoIntroSpin;
        public static ConfigEntry<float> GizmoIntroScale;
        public static ConfigEntry<float> GizmoIntroSeconds;
        /// <summary>
        /// The three colors default to pure red, green and blue, each with alpha 0.5, and their
        /// descriptions tie them to the X, Y and Z rings. Per GizmoOpacity's description, that
        /// setting replaces the alpha.
        /// </summary>
        public static ConfigEntry<Color> XGizmoColor;
        public static ConfigEntry<Color> YGizmoColor;
        public static ConfigEntry<Color> ZGizmoColor;
        /// <summary>
        /// Hidden entry, off by default.
        /// </summary>
        public static ConfigEntry<bool> DebugLog;

        // Reparacion en area
        public static ConfigEntry<bool> AreaRepair;
        /// <summary>
        /// Metres around the repaired piece, from 0.5 to 30, default 4.
        /// </summary>
        public static ConfigEntry<float> AreaRepairRadius;

        // Movimiento de la pieza con el teclado
        public static ConfigEntry<bool> MoveEnabled;
        /// <summary>
        /// Bound under the key ResetPositionKey, with V as the main key and LeftControl as a
        /// modifier.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> ResetOffsetKey;
        /// <summary>
        /// Defaults to LeftShift. Per the bound description, the fine step wins when both step keys
        /// are held.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> MoveWheelLargeStepKey;
        public static ConfigEntry<KeyboardShortcut> MoveWheelFineStepKey;
        public static ConfigEntry<KeyboardShortcut> MoveForwardKey;
        public static ConfigEntry<KeyboardShortcut> MoveSidewaysKey;
        public static ConfigEntry<KeyboardShortcut> MoveVerticalKey;
        /// <summary>
        /// A comma-separated list of game button names, bound to Hidden. Per its description, an
        /// empty string blocks none.
        /// </summary>
        public static ConfigEntry<string> BlockedGameButtons;
        public static ConfigEntry<bool> MoveWheelInvert;
        /// <summary>
        /// Step sizes in metres: normal 0.1 (range 0.01 to 2), large 1 (0.05 to 10) and fine 0.01
        /// (0.001 to 0.5). BepInEx clamps a value outside its range, so a file value of 5 for
        /// MoveAmount reads back as 2.
        /// </summary>
        public static ConfigEntry<float> MoveAmount;
        public static ConfigEntry<float> MoveAmountLarge;
        public static ConfigEntry<float> MoveAmountFine;
        /// <summary>
        /// Defaults to true, while ResetOffsetOnPlace defaults to false, so by default placing a
        /// piece keeps the offset.
        /// </summary>
        public static ConfigEntry<bool> ResetOffsetOnPieceChange;
        public static ConfigEntry<bool> ResetOffsetOnPlace;
        /// <summary>
        /// Hidden entry, true by default.
        /// </summary>
        public static ConfigEntry<bool> RespectPlaceDistance;

        // Cuando mantienes la tecla de un eje (X o Z) se ve solo ese eje y se ocultan los demas.
        public static ConfigEntry<bool> HideUnselectedAxes;
        /// <summary>
        /// Bound under the key AxisFocusHold, range 0 to 5 seconds, default 0.15. WheelFocusHold is
        /// its Hidden counterpart for the wheel alone and defaults higher, to 0.65.
        /// </summary>
        public static ConfigEntry<float> AxisFocusSeconds;
        public static ConfigEntry<float> WheelFocusHold;
        public static ConfigEntry<bool> RingsReturnToNormal;
        /// <summary>
        /// Range 0 to 1, default 0.5.
        /// </summary>
        public static ConfigEntry<float> GizmoOpacity;
        public static ConfigEntry<float> GizmoLineThickness;
        /// <summary>
        /// These arrow and dash sizes are Hidden entries, and their defaults are the values in use.
        /// Per their descriptions, the two lengths are measured in degrees of the ring.
        /// </summary>
        public static ConfigEntry<float> ArrowLengthDegrees;
        public static ConfigEntry<float> ArrowHeadSize;
        public static ConfigEntry<float> ArrowHeadLength;
        public static ConfigEntry<float> ArrowShaftThickness;
        public static ConfigEntry<float> DashLengthDegrees;
        public static ConfigEntry<float> DashThickness;
        /// <summary>
        /// Range 0.25 to 3, relative to the size of the piece.
        /// </summary>
        public static ConfigEntry<float> GizmoSizeMultiplier;
        /// <summary>
        /// All three share one 0 to 3 range object and default to the top of it, 3.
        /// </summary>
        public static ConfigEntry<float> EmissionFactorX;
        public static ConfigEntry<float> EmissionFactorY;
        public static ConfigEntry<float> EmissionFactorZ;

        // Linea de movimiento: al pulsar una tecla de mover (con el martillo en modo
        // construccion) se ven tres lineas, una por eje, para saber en que direccion
        // se movera la pieza con la rueda.
        public static ConfigEntry<bool> ShowMoveLine;
        /// <summary>
        /// Hidden and off by default. Together with PreviewAxis, it picks which move lines show in
        /// the preview.
        /// </summary>
        public static ConfigEntry<bool> MoveLinePreview;

        // Mensajes flotantes sobre la pieza. Sus valores son fijos y los lleva el codigo:
        // no aparecen en el archivo de configuracion.
        internal static Fixed<bool> FloatingMessages;
        internal static Fixed<bool> MessagePreview;
        internal static Fixed<bool> MessageOutline;
        internal static Fixed<Color> MessageColor;
        internal static Fixed<string> TextWorkbench;
        internal static Fixed<string> MessageFont;
        internal static Fixed<float> MessageSize;
        internal static Fixed<float> MessageSeconds;
        internal static Fixed<float> MessageFadeSeconds;
        internal static Fixed<float> MessageHeight;
        internal static Fixed<float> MessageSide;
        internal static Fixed<float> MessageForward;
        /// <summary>
        /// The screen offsets, like the other message sizes and distances, are given only as
        /// constructor arguments in Awake.
        /// </summary>
        internal static Fixed<float> MessageScreenX;
        internal static Fixed<float> MessageScreenY;

        // Camara libre: se despega del personaje (que se queda quieto) y se mueve con el raton
        // y el teclado. Puede requerir un banco de trabajo cerca (StationName / StationRange).
        public static ConfigEntry<KeyboardShortcut> FreeCamKey;
        /// <summary>
        /// The camera movement keys default to Space, LeftControl and LeftShift and are bound to
        /// Hidden.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> FreeCamUpKey;
        public static ConfigEntry<KeyboardShortcut> FreeCamDownKey;
        public static ConfigEntry<KeyboardShortcut> FreeCamFastKey;
        /// <summary>
        /// True by default. The workbench check uses StationName and StationRange.
        /// </summary>
        public static ConfigEntry<bool> FreeCamRequireWorkbench;
        public static ConfigEntry<bool> FreeCamCollide;
        public static ConfigEntry<bool> FreeCamCircletLight;
        /// <summary>
        /// Hidden and false by default. Per its description, it reuses StationName and StationRange
        /// for Shift plus R.
        /// </summary>
        public static ConfigEntry<bool> AdvancedRequiresWorkbench;
        /// <summary>
        /// Defaults to $piece_workbench, which the description ties to the workbench. The check
        /// radius is StationRange, 1 to 200 metres, default 20.
        /// </summary>
        public static ConfigEntry<string> FreeCamStationName;
        public static ConfigEntry<float> FreeCamStationRange;
        /// <summary>
        /// MaxDistance (5 to 500, default 60) is in Config, while RangeMultiplier (0.1 to 5,
        /// default 1) is Hidden. The descriptions define the reach as their product, so the
        /// defaults give 60 metres and a multiplier of 2 would give 120.
        /// </summary>
        public static ConfigEntry<float> FreeCamMaxDistance;
        public static ConfigEntry<float> FreeCamRangeMultiplier;
        /// <summary>
        /// Metres per second, 1 to 100, default 12. Per the descriptions, holding FastKey
        /// multiplies it by FastMultiplier, default 3, for 36.
        /// </summary>
        public static ConfigEntry<float> FreeCamSpeed;
        public static ConfigEntry<float> FreeCamFastMultiplier;
        public static ConfigEntry<float> FreeCamCollisionRadius;
        /// <summary>
        /// Per their descriptions, a value of 0 for the light's range or intensity keeps the
        /// equipped item's own value.
        /// </summary>
        public static ConfigEntry<float> FreeCamCircletRange;
        public static ConfigEntry<float> FreeCamCircletIntensity;
        /// <summary>
        /// Hidden int from 0 to 30. Per its description, 0 means there is no comfort requirement.
        /// </summary>
        public static ConfigEntry<int> FreeCamMinComfort;

        /// <summary>
        /// The choices for MoveLinePreviewAxis. Entry 0 is its default, and the entry accepts only
        /// these exact strings, so renaming one changes what a stored value must match.
        /// </summary>
        public static readonly string[] PreviewAxisNames = new string[]
        {
            "Los tres", "Adelante / Atras", "Izquierda / Derecha", "Arriba / Abajo" };
        /// <summary>
        /// Limited by an AcceptableValueList to the four PreviewAxisNames strings.
        /// </summary>
        public static ConfigEntry<string> MoveLinePreviewAxis;
        public static ConfigEntry<Color> MoveLineColor;
        /// <summary>
        /// Length is relative to piece size, from 0.3 to 4, measured from one tip to the other.
        /// </summary>
        public static ConfigEntry<float> MoveLineLength;
        public static ConfigEntry<float> MoveLineBrightness;
        /// <summary>
        /// These shape values are Hidden entries. Per their descriptions, Thickness multiplies
        /// StemWidth and DashWidth, and HeadSize multiplies HeadLength and HeadWidth.
        /// </summary>
        public static ConfigEntry<float> MoveLineThickness;
        public static ConfigEntry<float> MoveLineHeadSize;
        public static ConfigEntry<float> MoveLineHeadLength;
        public static ConfigEntry<float> MoveLineHeadWidth;
        public static ConfigEntry<float> MoveLineHeadOffset;
        public static ConfigEntry<float> MoveLineStemSize;
        /// <summary>
        /// Per its description, 0 removes the stem, so the dashes start right behind each tip.
        /// </summary>
        public static ConfigEntry<float> MoveLineStemLength;
        public static ConfigEntry<float> MoveLineStemWidth;
        public static ConfigEntry<float> MoveLineDashFill;
        public static ConfigEntry<float> MoveLineDashWidth;
        /// <summary>
        /// The three offsets share one range object, -5 to 5 metres, and live in Config.
        /// </summary>
        public static ConfigEntry<float> MoveLineOffsetX;
        public static ConfigEntry<float> MoveLineOffsetY;
        public static ConfigEntry<float> MoveLineOffsetZ;
        /// <summary>
        /// Int count of dashes between the two stems, 1 to 24, default 12.
        /// </summary>
        public static ConfigEntry<int> MoveLineDashes;

        /// <summary>
        /// Set by the SettingChanged handler in Awake and cleared by Update just before it saves,
        /// so a burst of changes ends in one write.
        /// </summary>
        private bool _configDirty;
        /// <summary>
        /// Unscaled time of the latest change. Each new change moves it forward, which restarts the
        /// one-second wait.
        /// </summary>
        private float _configDirtyTime;

        /// <summary>
        /// Empties the config file's orphaned entries, which are values read from disk that no Bind
        /// call has claimed. BepInEx writes those back on Save, so without this, a key that is no
        /// longer bound, or is now bound to Hidden instead, would stay in the main file. It must
        /// run after all Bind calls, because Bind takes its stored value from that same table, and
        /// clearing it earlier would drop saved user values.
        /// </summary>
        private static void ClearOrphans(ConfigFile config)
        {
            try
            {
                // Looks the property up by name through reflection, matching both public and
                // non-public members, so the lookup does not depend on its access level.
                var prop = typeof(ConfigFile).GetProperty("OrphanedEntries",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // If the property is missing, prop is null. If it has another type, the as-cast
                // gives null. Either way dict ends up null.
                var dict = prop != null
                    ? prop.GetValue(config, null) as Dictionary<ConfigDefinition, string>
                    : null;
                // With a null dict this does nothing, so stale entries stay in the file.
                dict?.Clear();
            }
            catch (System.Exception e)
            {
                // Any reflection failure is logged as a warning and startup continues. Log is
                // already set, because Awake assigns it first.
                Log.LogWarning("Could not clean old entries from the config: " + e.Message);
            }
        }

        /// <summary>
        /// Writes changes made within the last second, which Update's delayed save has not yet
        /// written.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (_configDirty) Config.Save();
        }

        /// <summary>
        /// Runs every frame: first the two Patches calls, then the delayed save of the main config.
        /// </summary>
        private void Update()
        {
            // Both calls run every frame, in this order, whether or not a setting changed.
            Patches.ActiveAxis();
            Patches.UpdateToggleState();
            // Saves once more than one second of unscaled time has passed since the last change.
            // Unscaled time keeps counting when the game's time scale is 0. Example: changes at
            // 10.0 and 10.4 seconds leave the stored time at 10.4, so the save happens on the
            // first frame after 11.4.
            if (_configDirty && Time.unscaledTime - _configDirtyTime > 1f)
            {
                // Cleared before saving, so each burst of changes saves only once.
                _configDirty = false;
                Config.Save();
            }
        }

        /// <summary>
        /// The order matters: Log first, then automatic saving off, then all binds, then the
        /// starting rotation state, ClearOrphans after every bind, localization, the Harmony
        /// patches, one explicit save, and only then the change handler.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            // With automatic saving off, setting a value no longer writes the file on every
            // change. SettingChanged still fires, and the handler at the end of Awake turns it
            // into the delayed save in Update.
            Config.SaveOnConfigSet = false;

            // Ajustes fijos: valor por defecto = el que se usa hoy.
            // Se enlazan a un .cfg en la carpeta temporal (afuera de la de configs de BepInEx)
            // que no se guarda: el valor fijo lo lleva el codigo de aqui. Para cambiar uno hay
            // que editar el valor por defecto.
            Hidden = new ConfigFile(
                System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                    "talvelor_hidden.cfg"), false);
            // Turned off before any Bind, so binding to Hidden does not write the temp file. This
            // code never calls Save on Hidden.
            Hidden.SaveOnConfigSet = false;
            // Per its description, this counts snap angles per half turn. The default of 16 gives
            // 180 / 16 = 11.25 degrees per step, and the range of 2 to 256 spans 90-degree steps
            // down to about 0.7 degrees.
            SnapDivisions = Hidden.Bind("Gizmo", "SnapDivisions", 16,
                new ConfigDescription("Cantidad de angulos de snap por cada 180 grados. Vanilla usa 8.",
                    new AcceptableValueRange<int>(2, 256)));

            // XRotationKey defaults to LeftControl and ZRotationKey to LeftAlt. Per the
            // descriptions, with neither held, the wheel turns the piece about Y.
            XRotationKey = Config.Bind("Keys", "XRotationKey", new KeyboardShortcut(KeyCode.LeftControl),
                "Manten esta tecla y usa la rueda para rotar en el eje X (circulo rojo).");
            ZRotationKey = Config.Bind("Keys", "ZRotationKey", new KeyboardShortcut(KeyCode.LeftAlt),
                "Manten esta tecla y usa la rueda para rotar en el eje Z (circulo azul). Sin ninguna tecla, la rueda rota en Y (circulo verde).");
            ResetRotationKey = Config.Bind("Keys", "ResetRotationKey", new KeyboardShortcut(KeyCode.V),
                "Pulsa esta tecla para devolver a cero el eje seleccionado (el de la tecla que mantengas; Y si no mantienes ninguna).");
            ResetAllRotationKey = Config.Bind("Keys", "ResetAllRotationKey", new KeyboardShortcut(KeyCode.V),
                "Pulsa esta tecla para devolver a cero la rotacion de todos los ejes.");
            // F3 by default. LocalFrameMode only sets which frame is active at start.
            ToggleAxesKey = Config.Bind("Keys", "ToggleAxesKey", new KeyboardShortcut(KeyCode.F3),
                "Alterna los ejes entre globales (alineados con el mundo) y locales (alineados con la pieza), como en Blender. La pieza no cambia de rotacion.");
            CopyPieceRotation = Config.Bind("Keys", "CopyPieceRotation", new KeyboardShortcut(KeyCode.T),
                "Pulsa esta tecla para copiar la rotacion de la pieza a la que apuntas (sin cambiar la pieza que vas a construir).");
            FlipPieceKey = Config.Bind("Keys", "FlipPieceKey",
                new KeyboardShortcut(KeyCode.T, KeyCode.LeftShift),
                "Da la vuelta a la pieza: la cara de atras queda al frente. Gira 180 grados sobre el eje vertical de la propia pieza, asi conserva su inclinacion (por ejemplo la del eje X). Solo con la construccion avanzada activada. Si usa la misma tecla que CopyPieceRotation (T), con Shift solo se voltea.");
            SelectTargetPieceKey = Config.Bind("Keys", "SelectTargetPieceKey", new KeyboardShortcut(KeyCode.P),
                "Pulsa esta tecla para seleccionar la pieza a la que apuntas como la pieza a construir, con su rotacion.");
            SnapDivisionIncrement = Config.Bind("Keys", "SnapDivisionsIncreaseKey", new KeyboardShortcut(KeyCode.F8),
                "Duplica las divisiones de snap actuales.");
            SnapDivisionDecrement = Config.Bind("Keys", "SnapDivisionsDecreaseKey", new KeyboardShortcut(KeyCode.F7),
                "Reduce a la mitad las divisiones de snap actuales.");
            // KeyboardShortcut takes the main key first and the modifiers after it, so this means
            // R with LeftShift held.
            RotationModeKey = Config.Bind("Keys", "RotationModeKey",
                new KeyboardShortcut(KeyCode.R, KeyCode.LeftShift),
                "Activa o desactiva la rotacion libre del mod (gizmo, ejes y atajos de rotacion). " +
                "Desactivada: la rotacion es la de Valheim. No guarda ni saca el arma.");
            FreezeKey = Config.Bind("Keys", "FreezeKey", new KeyboardShortcut(KeyCode.F1),
                "Congela la posicion de la pieza donde esta (alterna). Puedes seguir rotandola; al colocarla se descongela.");
            // From here, the Modes, Freeze and Ignored entries go to Hidden, so they are not
            // offered in the main file.
            DeactivateOnHammerUnequip = Hidden.Bind("Modes", "DeactivateOnHammerUnequip", true,
                "Al guardar el martillo se desactiva la construccion avanzada (la rotacion libre " +
                "vuelve a su estado inicial) y se quitan los paneles.");
            // Read only once, below, into RotState.Active.
            RotationModeStartsActive = Hidden.Bind("Modes", "RotationModeStartsActive", false,
                "La rotacion libre del mod empieza activada al iniciar el juego.");
            LocalFrameMode = Hidden.Bind("Modes", "LocalFrameMode", true,
                "Orientacion inicial de los ejes: false = globales (mundo), true = locales (pieza). " +
                "Se alterna en juego con ToggleAxesKey.");
            // Both release options default to false, so a frozen position survives placing and
            // switching pieces unless a default here is changed.
            ReleaseOnPlace = Hidden.Bind("Freeze", "ReleaseOnPlace", false,
                "Descongela la posicion automaticamente despues de colocar cada pieza. Desactivado: la posicion sigue " +
                "congelada hasta que pulses F1 otra vez, guardes el martillo o salgas de la construccion avanzada.");
            ReleaseOnPieceChange = Hidden.Bind("Freeze", "ReleaseOnPieceChange", false,
                "Descongela la posicion al elegir una pieza distinta. Desactivado: sigue congelada al " +
                "cambiar de pieza (guardar el martillo si la descongela siempre).");
            IgnoreTerrainOpPrefab = Hidden.Bind("Ignored", "IgnoreTerrainOpPrefab", false,
                "Si esta activo, la rotacion libre se ignora en las piezas que modifican el terreno (se usa la rotacion vanilla).");
            IgnorePrefabNameList = Hidden.Bind("Ignored", "IgnorePrefabNameList", "",
                "Lista de prefabs (separados por comas) en los que se ignora la rotacion libre.");

            ShowGizmo = Config.Bind("UI", "ShowGizmo", true,
                "Muestra los tres circulos de rotacion alrededor de la pieza al construir.");
            GlobalPivotAtCursor = Config.Bind("UI", "GlobalPivotAtCursor", true,
                "Con los ejes globales (F3) el gizmo y el centro del giro van al punto al que apuntas (el cursor de la " +
                "mirilla; no se mueve al girar la pieza) y la pieza orbita alrededor de el al girarla; con los ejes " +
                "locales el gizmo vuelve a la pieza y esta gira sobre si misma. Desactivado: el gizmo siempre esta en la " +
                "pieza y esta siempre gira sobre si misma.");
            LocalPivotAtCenter = Config.Bind("UI", "LocalPivotAtCenter", true,
                "Con los ejes locales el gizmo y el giro van al centro de la pieza (el medio de sus mallas) y esta gira " +
                "sobre su centro, aunque su origen este en la base o en un extremo (paredes, postes, vigas). " +
                "Desactivado: el centro es el origen de la pieza, como en el juego normal.");
            // Bound to Hidden, unlike the two pivot options above it.
            LocalGizmoPlacement = Hidden.Bind("UI", "LocalGizmoPlacement", true,
                "Con los ejes locales la pieza se coloca con la logica del propio juego, como en ComfyGizmo: al girarla " +
                "siempre se apoya en lo que apuntas y no atraviesa el suelo. Con los ejes globales no cambia nada. " +
                "Desactivado: con los locales la pieza gira sobre su centro (puede atravesar el suelo).");
            GizmoIntro = Config.Bind("UI", "GizmoIntro", true,
                "Al activar la construccion avanzada (Shift + R), los circulos de rotacion aparecen girando y mas " +
                "pequenos, y se acomodan en su sitio con el mismo movimiento con el que vuelven despues de girar un eje.");
            // The ConfigDescription carries a range, so the value is clamped to 0 to 360.
            GizmoIntroSpin = Hidden.Bind("UI", "GizmoIntroSpin", 160f,
                new ConfigDescription("Cuanto giran los circulos (en grados, cada uno sobre su propio eje) al aparecer antes de acomodarse. 0 = no giran.", new AcceptableValueRange<float>(0f, 360f)));
            GizmoIntroScale = Config.Bind("UI", "GizmoIntroScale", 0.55f,
                new ConfigDescription("Tamano con el que aparecen los circulos respecto a su tamano normal (1 = no cambian de tamano).", new AcceptableValueRange<float>(0.1f, 1f)));
            GizmoIntroSeconds = Config.Bind("UI", "GizmoIntroSeconds", 0.12f,
                new ConfigDescription("Rapidez con la que se acomodan los circulos al aparecer, en segundos (mas alto = mas lento). La vuelta normal tras girar un eje usa 0.1.", new AcceptableValueRange<float>(0.03f, 1f)));
            XGizmoColor = Config.Bind("UI", "XGizmoColor", new Color(1f, 0f, 0f, 0.5f), "Color del circulo del eje X.");
            YGizmoColor = Config.Bind("UI", "YGizmoColor", new Color(0f, 1f, 0f, 0.5f), "Color del circulo del eje Y.");
            ZGizmoColor = Config.Bind("UI", "ZGizmoColor", new Color(0f, 0f, 1f, 0.5f), "Color del circulo del eje Z.");

            // MoveEnabled and several other Move options are Hidden, while the move keys and step
            // sizes are in Config.
            MoveEnabled = Hidden.Bind("Move", "MoveEnabled", true,
                "Permite desplazar la pieza con precision con el teclado (mismo sistema que Infinity Hammer). " +
                "Si usas Infinity Hammer a la vez, desactiva sus teclas de mover para que no se sumen.");
            MoveForwardKey = Config.Bind("Move", "MoveForwardKey", new KeyboardShortcut(KeyCode.X),
                "Manten esta tecla y gira la rueda del raton para mover la pieza hacia adelante / atras. Con la tecla pulsada la rueda no gira la pieza.");
            MoveSidewaysKey = Config.Bind("Move", "MoveSidewaysKey", new KeyboardShortcut(KeyCode.C),
                "Manten esta tecla y gira la rueda del raton para mover la pieza a la izquierda / derecha.");
            MoveVerticalKey = Config.Bind("Move", "MoveVerticalKey", new KeyboardShortcut(KeyCode.V),
                "Manten esta tecla y gira la rueda del raton para subir / bajar la pieza. " +
                "Si es la misma que la de reiniciar la rotacion (V), un toque rapido sin usar la rueda reinicia la rotacion.");
            MoveWheelLargeStepKey = Config.Bind("Move", "MoveWheelLargeStepKey", new KeyboardShortcut(KeyCode.LeftShift),
                "Manten esta tecla junto con la de mover mientras giras la rueda para usar el paso grande (MoveAmountLarge) en lugar de MoveAmount.");
            MoveWheelFineStepKey = Config.Bind("Move", "MoveWheelFineStepKey", new KeyboardShortcut(KeyCode.LeftAlt),
                "Manten esta tecla junto con la de mover mientras giras la rueda para usar el paso fino (MoveAmountFine) en lugar de MoveAmount. " +
                "Si tambien tienes pulsada la de paso grande, gana el paso fino.");
            // The default names five game buttons. Because the binding is Hidden, the list written
            // here is the one in use.
            BlockedGameButtons = Hidden.Bind("Move", "BlockedGameButtons", "Sit,ToggleWalk,AutoPickup,OpenRadial,OpenEmote",
                "Botones del juego (separados por comas) que se anulan mientras usas las teclas de mover, para que X, C o V " +
                "no hagan sentar al personaje, cambiar andar/correr o recoger automaticamente, ni abrir los menus radiales (G, T). Vacio = no se anula ninguno.");
            MoveWheelInvert = Hidden.Bind("Move", "MoveWheelInvert", false, "Invierte el sentido de la rueda al mover la pieza.");
            // V is the main key, with LeftControl as a modifier.
            ResetOffsetKey = Config.Bind("Move", "ResetPositionKey", new KeyboardShortcut(KeyCode.V, KeyCode.LeftControl),
                "Pulsa esta tecla para reiniciar la posicion de la pieza: quita el desplazamiento que hayas hecho con las teclas de mover. " +
                "Si usa la misma tecla que una de mover (V), con Ctrl solo reinicia.");
            MoveAmount = Config.Bind("Move", "MoveAmount", 0.1f,
                new ConfigDescription("Metros que se mueve la pieza por pulsacion.", new AcceptableValueRange<float>(0.01f, 2f)));
            MoveAmountLarge = Config.Bind("Move", "MoveAmountLarge", 1f,
                new ConfigDescription("Metros que se mueve la pieza por pulsacion con la tecla de paso grande.", new AcceptableValueRange<float>(0.05f, 10f)));
            MoveAmountFine = Config.Bind("Move", "MoveAmountFine", 0.01f,
                new ConfigDescription("Metros que se mueve la pieza por pulsacion con la tecla de paso fino.", new AcceptableValueRange<float>(0.001f, 0.5f)));
            ResetOffsetOnPieceChange = Config.Bind("Move", "ResetOffsetOnPieceChange", true,
                "Quita el desplazamiento al elegir una pieza distinta o guardar el martillo. Colocar una pieza NO lo quita " +
                "(usa ResetOffsetOnPlace para eso), asi puedes seguir colocando piezas iguales en el mismo sitio.");
            RespectPlaceDistance = Hidden.Bind("Move", "RespectPlaceDistance", true,
                "Juego normal: el desplazamiento y la posicion congelada no permiten colocar piezas mas lejos de la " +
                "distancia normal de construccion.");
            ResetOffsetOnPlace = Config.Bind("Move", "ResetOffsetOnPlace", false,
                "Quita el desplazamiento despues de colocar cada pieza.");

            // B by default. The bound description lists the ways the free camera turns off.
            FreeCamKey = Config.Bind("Camara libre", "FreeCamKey", new KeyboardShortcut(KeyCode.B),
                "Activa y desactiva la camara libre: la camara se despega del personaje (que se queda quieto) y se mueve " +
                "libremente para colocar piezas en sitios a los que no llegarias. Se mira con el raton, W A S D mueven, " +
                "Espacio sube, Control baja y Mayus acelera. Se apaga al volver a pulsar esta tecla, al guardar el martillo " +
                "(o la herramienta) o al salir del rango del banco de trabajo.");
            FreeCamRequireWorkbench = Config.Bind("Camara libre", "RequireWorkbench", true,
                "Para activar la camara libre (y mantenerla) debe haber un banco de trabajo dentro de StationRange del " +
                "personaje. Si sales de ese rango, se apaga.");
            FreeCamStationName = Config.Bind("Camara libre", "StationName", "$piece_workbench",
                "Nombre de la estacion que hace falta cerca ($piece_workbench = banco de trabajo). Se usa su propio rango " +
                "(StationRange); no se modifica el area de efecto de la estacion.");
            FreeCamStationRange = Config.Bind("Camara libre", "StationRange", 20f,
                new ConfigDescription("Distancia maxima, en metros, entre el personaje y el banco de trabajo.", new AcceptableValueRange<float>(1f, 200f)));
            FreeCamMinComfort = Hidden.Bind("Camara libre", "MinComfort", 0,
                new ConfigDescription("Nivel minimo de comodidad (ambiente acogedor) del personaje para activar la camara libre. 0 = sin requisito.", new AcceptableValueRange<int>(0, 30)));
            FreeCamMaxDistance = Config.Bind("Camara libre", "MaxDistance", 60f,
                new ConfigDescription("Distancia maxima, en metros, a la que la camara puede alejarse del personaje.", new AcceptableValueRange<float>(5f, 500f)));
            FreeCamRangeMultiplier = Hidden.Bind("Camara libre", "RangeMultiplier", 1f,
                new ConfigDescription("Multiplicador del rango de la camara (MaxDistance x este valor).", new AcceptableValueRange<float>(0.1f, 5f)));
            FreeCamSpeed = Hidden.Bind("Camara libre", "Speed", 12f,
                new ConfigDescription("Velocidad de la camara en metros por segundo.", new AcceptableValueRange<float>(1f, 100f)));
            FreeCamFastMultiplier = Hidden.Bind("Camara libre", "FastMultiplier", 3f,
                new ConfigDescription("Cuanto se acelera la camara al mantener la tecla rapida (Mayus).", new AcceptableValueRange<float>(1f, 10f)));
            FreeCamUpKey = Hidden.Bind("Camara libre", "UpKey", new KeyboardShortcut(KeyCode.Space),
                "Tecla para subir la camara.");
            FreeCamDownKey = Hidden.Bind("Camara libre", "DownKey", new KeyboardShortcut(KeyCode.LeftControl),
                "Tecla para bajar la camara.");
            FreeCamFastKey = Hidden.Bind("Camara libre", "FastKey", new KeyboardShortcut(KeyCode.LeftShift),
                "Mantenla pulsada para mover la camara mas rapido.");
            FreeCamCollide = Hidden.Bind("Camara libre", "Collide", true,
                "La camara no atraviesa el terreno, las piezas ni las rocas.");
            FreeCamCollisionRadius = Hidden.Bind("Camara libre", "CollisionRadius", 0.4f,
                new ConfigDescription("Tamano de la camara para las colisiones, en metros.", new AcceptableValueRange<float>(0.05f, 2f)));
            // CircletLight, its range and its intensity are in Config, unlike the camera's
            // movement tuning.
            FreeCamCircletLight = Config.Bind("Camara libre", "CircletLight", true,
                "La luz de la diadema Dvergr equipada (tambien en ranuras de otros mods) sigue a la camara.");
            FreeCamCircletRange = Config.Bind("Camara libre", "CircletLightRange", 0f,
                new ConfigDescription("Alcance de la luz de la diadema mientras sigue a la camara. 0 = conserva el de la diadema equipada.", new AcceptableValueRange<float>(0f, 100f)));
            FreeCamCircletIntensity = Config.Bind("Camara libre", "CircletLightIntensity", 0f,
                new ConfigDescription("Intensidad de la luz de la diadema mientras sigue a la camara. 0 = conserva la de la diadema equipada.", new AcceptableValueRange<float>(0f, 10f)));
            AdvancedRequiresWorkbench = Hidden.Bind("Camara libre", "AdvancedModeRequiresWorkbench", false,
                "Si esta activo, la construccion avanzada (Shift + R) tambien pide un banco de trabajo cerca para " +
                "activarse (con los mismos StationName y StationRange).");

            // Valores fijos: no aparecen en el archivo de configuracion.
            FloatingMessages = new Fixed<bool>(true);
            // The message settings get their values here as constructor arguments, so changing a
            // value means editing it here.
            MessagePreview = new Fixed<bool>(false);
            MessageColor = new Fixed<Color>(new Color(1f, 0.851f, 0.149f, 1f));
            MessageFont = new Fixed<string>("Hud");
            MessageSize = new Fixed<float>(32.62911f);
            MessageOutline = new Fixed<bool>(false);
            MessageSeconds = new Fixed<float>(3f);
            MessageFadeSeconds = new Fixed<float>(0.6f);
            MessageHeight = new Fixed<float>(1.637793f);
            MessageSide = new Fixed<float>(0.35f);
            MessageForward = new Fixed<float>(0.3661972f);
            MessageScreenX = new Fixed<float>(136.1502f);
            MessageScreenY = new Fixed<float>(4.694836f);
            // The text shown when a workbench is missing, written in Spanish like the bound
            // descriptions.
            TextWorkbench = new Fixed<string>("Falta un banco de Trabajo");

            // Config entry, true by default. AreaRadius sets how far the repair reaches.
            AreaRepair = Config.Bind("Reparacion", "AreaRepair", true,
                "Reparacion en area: al reparar una pieza con el martillo tambien se reparan las piezas danadas " +
                "que haya a su alrededor (dentro de AreaRadius). Siempre activa; ponlo en false para desactivarla.");
            AreaRepairRadius = Config.Bind("Reparacion", "AreaRadius", 4f,
                new ConfigDescription("Metros alrededor de la pieza reparada en los que tambien se reparan las demas piezas danadas.", new AcceptableValueRange<float>(0.5f, 30f)));

            // Hidden and off by default, so no debug lines are written unless this default is
            // edited.
            DebugLog = Hidden.Bind("Debug", "DebugLog", false,
                "Escribe en el log (LogOutput.log) los cambios de seleccion de eje y de visibilidad del gizmo, para diagnosticar problemas.");

            // Bound after the repair section but still under UI. The saved file groups entries by
            // section name, so call order here does not decide where they appear.
            HideUnselectedAxes = Config.Bind("UI", "HideUnselectedAxes", true,
                "Mientras mantienes la tecla de un eje (X o Z), solo se ve ese eje y se ocultan los demas. " +
                "Sin teclas se ven los tres.");
            AxisFocusSeconds = Config.Bind("UI", "AxisFocusHold", 0.15f,
                new ConfigDescription("Segundos que sigue visible solo el eje que acabas de girar con la rueda (tambien el Y, que no tiene tecla) antes de que " +
                    "los demas reaparezcan. Valores bajos = reaparecen casi de inmediato. 0 = solo se aisla mientras mantienes la tecla de X o Z.",
                    new AcceptableValueRange<float>(0f, 5f)));
            WheelFocusHold = Hidden.Bind("UI", "WheelFocusHold", 0.65f,
                new ConfigDescription("Segundos que sigue visible solo el eje Y despues de girar con la rueda sola (sin teclas) antes de que " +
                    "los demas reaparezcan. Es mayor que AxisFocusHold para evitar parpadeos entre pasos de la rueda.", new AcceptableValueRange<float>(0f, 5f)));
            // True by default.
            RingsReturnToNormal = Config.Bind("UI", "RingsReturnToNormal", true,
                "Los circulos giran con la pieza mientras la rotas y, al dejar de girar, vuelven a su forma normal " +
                "(la pieza se queda girada). Desactivado: los circulos conservan el giro acumulado.");
            GizmoOpacity = Config.Bind("UI", "GizmoOpacity", 0.5f,
                new ConfigDescription("Opacidad del gizmo (0 = invisible, 1 = opaco). Sustituye al canal alfa de los colores. El eje activo se muestra mas opaco.",
                    new AcceptableValueRange<float>(0f, 1f)));
            GizmoLineThickness = Hidden.Bind("UI", "GizmoLineThickness", 1f,
                new ConfigDescription("Grosor de las lineas, flechas y nodos del gizmo.", new AcceptableValueRange<float>(0.2f, 5f)));
            ArrowLengthDegrees = Hidden.Bind("UI", "ArrowLengthDegrees", 25.78403f,
                new ConfigDescription("Largo total de cada flecha doble <--->, en grados del anillo.", new AcceptableValueRange<float>(10f, 80f)));
            ArrowHeadSize = Hidden.Bind("UI", "ArrowHeadSize", 0.6577465f,
                new ConfigDescription("Tamano de las puntas de las flechas < y >.", new AcceptableValueRange<float>(0.3f, 3f)));
            ArrowHeadLength = Hidden.Bind("UI", "ArrowHeadLength", 2.566667f,
                new ConfigDescription("Multiplicador extra del largo de las puntas < y > (se suma al efecto de ArrowHeadSize, que escala ancho y largo a la vez).",
                    new AcceptableValueRange<float>(0.3f, 5f)));
            ArrowShaftThickness = Hidden.Bind("UI", "ArrowShaftThickness", 0.943662f,
                new ConfigDescription("Grosor de la linea que va dentro de las puntas ---.", new AcceptableValueRange<float>(0.2f, 5f)));
            DashLengthDegrees = Hidden.Bind("UI", "DashLengthDegrees", 5.631455f,
                new ConfigDescription("Largo de cada guion - , en grados del anillo.", new AcceptableValueRange<float>(0.5f, 15f)));
            DashThickness = Hidden.Bind("UI", "DashThickness", 0.6394366f,
                new ConfigDescription("Grosor de cada guion -.", new AcceptableValueRange<float>(0.2f, 5f)));
            GizmoSizeMultiplier = Config.Bind("UI", "GizmoSizeMultiplier", 1.244836f,
                new ConfigDescription("Multiplicador del tamano del gizmo respecto al tamano de la pieza.", new AcceptableValueRange<float>(0.25f, 3f)));

            // Bound in section MoveLine under the key Show, so both differ from the field name.
            ShowMoveLine = Config.Bind("MoveLine", "Show", true,
                "Mientras mantienes una tecla de mover (X, C o V) se ocultan los circulos de rotacion " +
                "y se ve solo una linea con puntas, tallo y guiones <-- - - - --> a lo largo del eje en que mueves la pieza.");
            MoveLinePreview = Hidden.Bind("MoveLine", "Preview", false,
                "VISTA PREVIA: mantiene visible la linea de movimiento (en lugar de los circulos de rotacion) mientras estas en modo " +
                "construccion con una pieza elegida, para poder ajustar su aspecto desde el gestor de configuracion sin pulsar las " +
                "teclas de mover. Desactivala al terminar.");
            // If a stored value is not one of the names, BepInEx's AcceptableValueList falls back
            // to the first listed name, the same as the default.
            MoveLinePreviewAxis = Hidden.Bind("MoveLine", "PreviewAxis", PreviewAxisNames[0],
                new ConfigDescription("Que linea se ve en la vista previa: las tres a la vez o solo la de una direccion.",
                    new AcceptableValueList<string>(PreviewAxisNames)));
            // Default is a yellow with alpha 0.75.
            MoveLineColor = Config.Bind("MoveLine", "Color", new Color(1f, 0.82f, 0.2f, 0.75f),
                "Color y opacidad de la linea de movimiento (amarillo por defecto).");
            // Range 0 to 3, and the default of 3 is the top of it.
            MoveLineBrightness = Hidden.Bind("MoveLine", "Brightness", 3f,
                new ConfigDescription("Brillo (emision) de la linea de movimiento.", new AcceptableValueRange<float>(0f, 3f)));
            MoveLineLength = Config.Bind("MoveLine", "Length", 0.982629f,
                new ConfigDescription("Largo de la linea respecto al tamano de la pieza (1 = de lado a lado del gizmo). " +
                    "Mide de una punta a la otra.", new AcceptableValueRange<float>(0.3f, 4f)));
            MoveLineThickness = Hidden.Bind("MoveLine", "Thickness", 1.073239f,
                new ConfigDescription("Grosor de las lineas (tallo y guiones) a la vez. Se multiplica por StemWidth y DashWidth.", new AcceptableValueRange<float>(0.2f, 8f)));
            MoveLineHeadSize = Hidden.Bind("MoveLine", "HeadSize", 1f,
                new ConfigDescription("Tamano de las puntas < y > (largo y ancho a la vez). Se multiplica por HeadLength y HeadWidth.", new AcceptableValueRange<float>(0.2f, 5f)));
            MoveLineHeadLength = Hidden.Bind("MoveLine", "HeadLength", 2.292958f,
                new ConfigDescription("Largo de las puntas (de la base a la punta).", new AcceptableValueRange<float>(0.2f, 5f)));
            MoveLineHeadWidth = Hidden.Bind("MoveLine", "HeadWidth", 0.9f,
                new ConfigDescription("Ancho de las puntas.", new AcceptableValueRange<float>(0.2f, 5f)));
            MoveLineHeadOffset = Hidden.Bind("MoveLine", "HeadOffset", 0f,
                new ConfigDescription("Posicion de las puntas: mueve las dos hacia afuera (positivo) o hacia adentro (negativo) " +
                    "respecto al extremo de la linea, en unidades del tamano de la pieza.", new AcceptableValueRange<float>(-1f, 1f)));
            MoveLineStemSize = Hidden.Bind("MoveLine", "StemSize", 0.3464788f,
                new ConfigDescription("Tamano de la linea pegada a cada punta (<-): largo y grosor a la vez. Se multiplica por StemLength y StemWidth.", new AcceptableValueRange<float>(0.2f, 6f)));
            MoveLineStemLength = Hidden.Bind("MoveLine", "StemLength", 1.225352f,
                new ConfigDescription("Largo de la linea pegada a cada punta (<-). 0 = sin esa linea; los guiones empiezan justo detras de la punta.", new AcceptableValueRange<float>(0f, 6f)));
            MoveLineStemWidth = Hidden.Bind("MoveLine", "StemWidth", 5.732395f,
                new ConfigDescription("Grosor de la linea pegada a cada punta.", new AcceptableValueRange<float>(0.2f, 8f)));
            // Int entry, range 1 to 24.
            MoveLineDashes = Hidden.Bind("MoveLine", "Dashes", 12,
                new ConfigDescription("Cantidad de guiones entre las dos lineas pegadas a las puntas.", new AcceptableValueRange<int>(1, 24)));
            // Per its description, this is the share of each dash slot that is drawn, from 0.1 to
            // 0.95.
            MoveLineDashFill = Hidden.Bind("MoveLine", "DashFill", 0.6746479f,
                new ConfigDescription("Largo de cada guion respecto a su hueco: 0.1 = guiones muy cortos y huecos largos, " +
                    "0.95 = casi una linea continua.", new AcceptableValueRange<float>(0.1f, 0.95f)));
            MoveLineDashWidth = Hidden.Bind("MoveLine", "DashWidth", 0.8f,
                new ConfigDescription("Grosor de cada guion.", new AcceptableValueRange<float>(0.2f, 8f)));
            // One range object, shared by the three offset entries below.
            var moveLineOffsetRange = new AcceptableValueRange<float>(-5f, 5f);
            MoveLineOffsetX = Config.Bind("MoveLine", "OffsetX", 0f,
                new ConfigDescription("Mueve toda la linea a la derecha (positivo) o a la izquierda (negativo) de la pieza, en metros.", moveLineOffsetRange));
            MoveLineOffsetY = Config.Bind("MoveLine", "OffsetY", 0f,
                new ConfigDescription("Mueve toda la linea hacia arriba (positivo) o abajo (negativo) de la pieza, en metros.", moveLineOffsetRange));
            MoveLineOffsetZ = Config.Bind("MoveLine", "OffsetZ", 0f,
                new ConfigDescription("Mueve toda la linea hacia adelante (positivo) o atras (negativo) de la pieza, en metros.", moveLineOffsetRange));

            // Shared by the three emission entries below.
            var emissionRange = new AcceptableValueRange<float>(0f, 3f);
            EmissionFactorX = Config.Bind("UI", "EmissionFactorX", 3f,
                new ConfigDescription("Factor de emision (brillo) del circulo X.", emissionRange));
            EmissionFactorY = Config.Bind("UI", "EmissionFactorY", 3f,
                new ConfigDescription("Factor de emision (brillo) del circulo Y.", emissionRange));
            EmissionFactorZ = Config.Bind("UI", "EmissionFactorZ", 3f,
                new ConfigDescription("Factor de emision (brillo) del circulo Z.", emissionRange));

            // Runs after this method's binds and before ClearOrphans, so any entries BuildPanel
            // binds to Config are bound before orphans are cleared and keep their stored values.
            BuildPanel.BindConfig(Config);

            // The starting state for the rotation mode and the axis frame, copied once from the
            // Hidden entries.
            RotState.Local = LocalFrameMode.Value;
            RotState.Active = RotationModeStartsActive.Value;

            // Called after every bind, so only values that no Bind claimed are dropped.
            ClearOrphans(Config);
            // Given the same Config after orphans are cleared and before the one explicit save
            // below.
            LocConfig.Apply(Config);
            // PatchAll applies every Harmony patch class in this assembly under the Guid id. It
            // runs after the entries are bound, so patched code that reads these static fields
            // finds bound entries rather than null.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            // Writes the main file once at startup, with the entries in their current bound form
            // and without orphaned keys.
            Config.Save();

            // Subscribed last, so changes made earlier in Awake do not mark the config dirty. From
            // here on, any setting change, for example from a settings manager in game, sets the
            // flag and restarts the one-second wait in Update.
            Config.SettingChanged += (sender, args) =>
            {
                _configDirty = true;
                _configDirtyTime = Time.unscaledTime;
            };
            // Logged at Info once Awake reaches its end without throwing.
            Log.LogInfo("TalveLor " + PluginVersion + " loaded.");
        }
    }
}
