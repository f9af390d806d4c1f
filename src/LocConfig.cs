/*
 * Replaces the description text of bound configuration entries with English text when Loc.Spanish
 * is false. Apply walks the definitions the given ConfigFile holds when it is called and builds a
 * "Section|Key" string for each. When the English table has that string, Apply writes the text
 * into the entry's existing ConfigDescription, using reflection on the field behind its
 * Description property. Entries bound after Apply runs, or absent from the table, keep their text.
 * Errors during the lookup and the writes are caught and logged as warnings instead of reaching
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;

namespace LanreDor
{
    /// <summary>
    /// Holds no state beyond the read-only English table; Apply is its only entry point.
    /// </summary>
    internal static class LocConfig
    {
        /// <summary>
        /// Expects the entries to be bound already, because only definitions present in config.Keys
        /// at this moment are translated. Calling it again writes the same text again and changes
        /// nothing else.
        /// </summary>
        public static void Apply(ConfigFile config)
        {
            // When Loc.Spanish is true nothing is touched, so every description keeps the text it
            // was bound with.
            if (Loc.Spanish)
            {
                return;
            }
            try
            {
                // AccessTools.Field looks up, by its exact name, the instance field that stores
                // the value returned by ConfigDescription's Description property. It yields null
                // rather than throwing when no such field exists, which the next check handles.
                FieldInfo descriptionField = AccessTools.Field(typeof(ConfigDescription), "<Description>k__BackingField");
                // Without that field there is no way here to change the text, so a single warning
                // is logged and every description is left as it is.
                if (descriptionField == null)
                {
                    Plugin.Log.LogWarning("Config descriptions: Description field not found; they stay in Spanish.");
                    return;
                }
                // Each definition is handled on its own, so the order of the keys does not affect
                // the result.
                foreach (ConfigDefinition definition in config.Keys)
                {
                    string text;
                    // The lookup string joins section and key with a pipe: section "Keys" and key
                    // "XRotationKey" give "Keys|XRotationKey". The dictionary uses the default
                    // ordinal string comparison, so case and spaces must match exactly, as in
                    // "Camara libre". Definitions with no entry in the table keep their bound
                    // description.
                    if (English.TryGetValue(definition.Section + "|" + definition.Key, out text))
                    {
                        // The indexer returns the bound entry, and its Description object is
                        // changed in place, so code holding that same object afterwards reads the
                        // new text.
                        ConfigDescription description = config[definition].Description;
                        // An entry can be bound with a null description; such entries are skipped
                        // rather than passed to the reflection write.
                        if (description != null)
                        {
                            // SetValue replaces only the stored string. No new ConfigDescription
                            // is created, so the entry keeps its other description data, such as
                            // acceptable values and tags.
                            descriptionField.SetValue(description, text);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any exception from the lookup or the writes. Descriptions already
                // rewritten before the failure stay in English, and the rest keep their bound
                // text. Only the message is logged, not the stack trace.
                Plugin.Log.LogWarning("Config descriptions: could not translate them: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each "Section|Key" string, built the same way as the lookup in Apply, to its
        /// English text. A pair here with no bound entry is never read, and a bound entry missing
        /// here keeps its original description. A new setting needs a pair whose section and key
        /// are spelled exactly as bound, including section names such as "Camara libre" and
        /// "Reparacion".
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "Keys|XRotationKey", "Hold this key and use the mouse wheel to rotate on the X axis (red circle)." },
            { "Keys|ZRotationKey", "Hold this key and use the mouse wheel to rotate on the Z axis (blue circle). With no key held, the wheel rotates on Y (green circle)." },
            { "Keys|ResetRotationKey", "Press this key to reset the selected axis to zero (the one of the key you are holding; Y if you hold none)." },
            { "Keys|ResetAllRotationKey", "Press this key to reset the rotation of all axes to zero." },
            { "Keys|ToggleAxesKey", "Switches the axes between global (aligned with the world) and local (aligned with the piece), like in Blender. The piece keeps its rotation." },
            { "Keys|CopyPieceRotation", "Press this key to copy the rotation of the piece you are aiming at (without changing the piece you are about to build)." },
            { "Keys|FlipPieceKey", "Flips the piece: its back face ends up in front. It turns 180 degrees around the piece's own vertical axis, so it keeps its tilt (for example the X axis one). Only while advanced building is active. If it shares its key with CopyPieceRotation (T), holding Shift only flips." },
            { "Keys|SelectTargetPieceKey", "Press this key to select the piece you are aiming at as the piece to build, with its rotation." },
            { "Keys|SnapDivisionsIncreaseKey", "Doubles the current snap divisions." },
            { "Keys|SnapDivisionsDecreaseKey", "Halves the current snap divisions." },
            { "Keys|RotationModeKey", "Turns the mod's free rotation on or off (gizmo, axes and rotation shortcuts). When off, rotation is Valheim's own. It does not holster or draw your weapon." },
            { "Keys|FreezeKey", "Freezes the piece position where it is (toggle). You can keep rotating it; it unfreezes when you place it." },
            { "UI|ShowGizmo", "Shows the three rotation circles around the piece while building." },
            { "UI|GlobalPivotAtCursor", "With global axes (F3) the gizmo and the center of rotation go to the point you are aiming at (the crosshair cursor; it does not move when the piece turns) and the piece orbits around it as it rotates; with local axes the gizmo returns to the piece and it rotates around itself. When off, the gizmo is always on the piece and it always rotates around itself." },
            { "UI|LocalPivotAtCenter", "With local axes the gizmo and the rotation go to the center of the piece (the middle of its meshes) and it rotates around its center, even if its origin is at the base or at one end (walls, poles, beams). When off, the center is the piece's origin, like in the normal game." },
            { "UI|GizmoIntro", "When advanced building is turned on (Shift + R), the rotation circles appear spinning and smaller, and settle into place with the same motion they use to return after rotating an axis." },
            { "UI|GizmoIntroScale", "Size at which the circles appear compared to their normal size (1 = no size change)." },
            { "UI|GizmoIntroSeconds", "How fast the circles settle when they appear, in seconds (higher = slower). The normal return after rotating an axis uses 0.1." },
            { "UI|XGizmoColor", "Color of the X axis circle." },
            { "UI|YGizmoColor", "Color of the Y axis circle." },
            { "UI|ZGizmoColor", "Color of the Z axis circle." },
            { "UI|HideUnselectedAxes", "While you hold an axis key (X or Z), only that axis is shown and the others are hidden. With no keys, all three are shown." },
            { "UI|AxisFocusHold", "Seconds that only the axis you just turned with the wheel stays visible (also Y, which has no key) before the others reappear. Low values = they reappear almost immediately. 0 = the axis is isolated only while you hold the X or Z key." },
            { "UI|RingsReturnToNormal", "The circles spin with the piece while you rotate it and, when you stop, return to their normal shape (the piece stays rotated). When off, the circles keep the accumulated spin." },
            { "UI|GizmoOpacity", "Gizmo opacity (0 = invisible, 1 = opaque). Replaces the alpha channel of the colors. The active axis is shown more opaque." },
            { "UI|GizmoSizeMultiplier", "Multiplier for the gizmo size relative to the piece size." },
            { "UI|EmissionFactorX", "Emission (brightness) factor of the X circle." },
            { "UI|EmissionFactorY", "Emission (brightness) factor of the Y circle." },
            { "UI|EmissionFactorZ", "Emission (brightness) factor of the Z circle." },
            { "Move|MoveForwardKey", "Hold this key and turn the mouse wheel to move the piece forward / back. While the key is held, the wheel does not rotate the piece." },
            { "Move|MoveSidewaysKey", "Hold this key and turn the mouse wheel to move the piece left / right." },
            { "Move|MoveVerticalKey", "Hold this key and turn the mouse wheel to move the piece up / down. If it is the same key as the reset-rotation one (V), a quick tap without using the wheel resets the rotation." },
            { "Move|MoveWheelLargeStepKey", "Hold this key together with a move key while turning the wheel to use the large step (MoveAmountLarge) instead of MoveAmount." },
            { "Move|MoveWheelFineStepKey", "Hold this key together with a move key while turning the wheel to use the fine step (MoveAmountFine) instead of MoveAmount. If you also hold the large-step key, the fine step wins." },
            { "Move|ResetPositionKey", "Press this key to reset the piece position: removes the offset you made with the move keys. If it shares its key with a move key (V), with Ctrl it only resets." },
            { "Move|MoveAmount", "Meters the piece moves per step." },
            { "Move|MoveAmountLarge", "Meters the piece moves per step with the large-step key." },
            { "Move|MoveAmountFine", "Meters the piece moves per step with the fine-step key." },
            { "Move|ResetOffsetOnPieceChange", "Removes the offset when you pick a different piece or holster the hammer. Placing a piece does NOT remove it (use ResetOffsetOnPlace for that), so you can keep placing identical pieces in the same spot." },
            { "Move|ResetOffsetOnPlace", "Removes the offset after placing each piece." },
            { "Camara libre|FreeCamKey", "Turns the free camera on and off: the camera detaches from the character (who stays still) and moves freely so you can place pieces in spots you could not reach. Look with the mouse, W A S D move, Space goes up, Control goes down and Shift speeds up. It turns off when you press this key again, when you holster the hammer (or tool) or when you leave workbench range." },
            { "Camara libre|RequireWorkbench", "To turn on the free camera (and keep it on) there must be a workbench within StationRange of the character. If you leave that range, it turns off." },
            { "Camara libre|StationName", "Name of the station that must be nearby ($piece_workbench = workbench). Its own range (StationRange) is used; the station's area of effect is not modified." },
            { "Camara libre|StationRange", "Maximum distance, in meters, between the character and the workbench." },
            { "Camara libre|MaxDistance", "Maximum distance, in meters, the camera can move away from the character." },
            { "Camara libre|CircletLight", "The light of the equipped Dvergr circlet (also in slots added by other mods) follows the camera." },
            { "Camara libre|CircletLightRange", "Range of the circlet light while it follows the camera. 0 = keeps the equipped circlet's own range." },
            { "Camara libre|CircletLightIntensity", "Intensity of the circlet light while it follows the camera. 0 = keeps the equipped circlet's own intensity." },
            { "Reparacion|AreaRepair", "Area repair: when you repair a piece with the hammer, damaged pieces around it are repaired too (within AreaRadius). Always on; set it to false to turn it off." },
            { "Reparacion|AreaRadius", "Meters around the repaired piece in which other damaged pieces are also repaired." },
            { "MoveLine|Show", "While you hold a move key (X, C or V) the rotation circles are hidden and you only see a line with heads, stem and dashes <-- - - - --> along the axis you are moving the piece on." },
            { "MoveLine|Color", "Color and opacity of the move line (yellow by default)." },
            { "MoveLine|Length", "Length of the line relative to the piece size (1 = side to side of the gizmo). Measured from one head to the other." },
            { "MoveLine|OffsetX", "Moves the whole line to the right (positive) or left (negative) of the piece, in meters." },
            { "MoveLine|OffsetY", "Moves the whole line up (positive) or down (negative) from the piece, in meters." },
            { "MoveLine|OffsetZ", "Moves the whole line forward (positive) or back (negative) from the piece, in meters." }
        };
    }
}
