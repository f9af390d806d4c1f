/*
 * Lets a free-rotation build mode take over how the placement ghost is turned. A Harmony prefix on
 * Player.UpdatePlacement records the game's place-rotation step count. The postfix turns the
 * change in that count into mouse-wheel steps, which either move the offset or rotate RotState
 * about the axis picked by ActiveAxis, and then runs the mode's hotkeys. Postfixes on ZInput
 * button queries hide game buttons and the Hide button while the mode's key combos are in use. The
 * CopyPiece and SetupPlacementGhost postfixes set RotState.SkipNextDiff so that the rotation
 * changes they cause are not counted as wheel steps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace LanreDor
{
    internal static class Patches
    {
        /// <summary>
        /// Reads and writes the player's private place-rotation counter, which this code treats as
        /// a count of 22.5-degree yaw steps.
        /// </summary>
        public static readonly AccessTools.FieldRef<Player, int> PlaceRotationRef =
            AccessTools.FieldRefAccess<Player, int>("m_placeRotation");

        /// <summary>
        /// The player's current placement ghost object, read by RotState.GhostRotation.
        /// </summary>
        public static readonly AccessTools.FieldRef<Player, GameObject> GhostRef =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");

        #region [Declarations]

        /// <summary>
        /// The hotkey array is rebuilt at most once per frame, and this is the frame it was last
        /// built in.
        /// </summary>
        private static int _hotkeysFrame = -1;
        /// <summary>
        /// Button names parsed from the blocked-buttons setting; they are re-parsed only when the
        /// setting string changes from _blockedRaw.
        /// </summary>
        private static HashSet<string> _blockedNames = new HashSet<string>();
        private static KeyboardShortcut[] _hotkeys;
        private static string _blockedRaw;

        /// <summary>
        /// Set by UpdateToggleState and consumed by HandleHotkeys. It clears itself 0.3 s after
        /// being set if nothing consumes it.
        /// </summary>
        public static bool ToggleRequested;
        /// <summary>
        /// Times are in unscaled seconds. The -100 starting values make the first elapsed-time
        /// checks pass; for example, 0 - (-100) &gt; 0.4 lets the first toggle fire.
        /// </summary>
        private static float _mainDownTime = -100f, _toggleRequestedTime, _lastToggleFire = -100f;
        /// <summary>
        /// The last time the rotation-mode combo was seen held. ShouldBlockHide keeps swallowing
        /// Hide for 0.25 s after this.
        /// </summary>
        public static float LastToggleHeldTime = -100f;
        /// <summary>
        /// _hideDeferred means a Hide press was swallowed while the main key was down without its
        /// modifiers, and the decision waits for the key's release. _hideComboUsed records that the
        /// full combo was completed in the meantime, which cancels the Hide.
        /// </summary>
        private static bool _hideDeferred, _hideComboUsed;
        /// <summary>
        /// Modifier state from the previous UpdateToggleState call, used to notice modifiers that
        /// arrive after the main key.
        /// </summary>
        private static bool _modifiersPrev;

        /// <summary>
        /// The axis that ActiveAxis chose, cached for the frame stored in _lastFrame.
        /// </summary>
        private static int _lockedAxis = RotState.AxisY, _lastFrame = -1;
        private static readonly string[] AxisNames = { "X", "Y", "Z" };

        /// <summary>
        /// When an X or Z lock last saw its key held. If no key-up is seen, the lock is dropped
        /// once this is more than MissedReleaseTimeout seconds old.
        /// </summary>
        private static float _lastHeldTime;
        private static bool _prevHeldRaw;
        private const float MissedReleaseTimeout = 0.5f;

        #endregion [Declarations]

        /// <summary>
        /// Returns true for ghosts this mode leaves alone. That is either a terrain-editing piece,
        /// when that option is on, or a piece whose name with the "(Clone)" suffix removed equals a
        /// trimmed entry of the comma list, ignoring case. For example, "wood_beam(Clone)" matches
        /// the list "stone, Wood_Beam".
        /// </summary>
        public static bool IsIgnored(GameObject ghost)
        {
            if (Plugin.IgnoreTerrainOpPrefab.Value)
            {
                if (ghost.GetComponentInChildren<TerrainOp>() != null || ghost.GetComponentInChildren<TerrainModifier>() != null)
                {
                    return true;
                }
            }
            string list = Plugin.IgnorePrefabNameList.Value;
            if (string.IsNullOrWhiteSpace(list))
            {
                return false;
            }
            string prefabName = ghost.name;
            if (prefabName.EndsWith("(Clone)"))
            {
                // Seven is the length of "(Clone)".
                prefabName = prefabName.Substring(0, prefabName.Length - 7);
            }
            foreach (string item in list.Split(','))
            {
                if (string.Equals(item.Trim(), prefabName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True while chat has focus or any of the listed menus or overlays is open.
        /// UpdatePlacementPatch then skips wheel moving and hotkeys.
        /// </summary>
        public static bool UiBlocksInput()
        {
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return true;
            }
            if (Console.IsVisible())
            {
                return true;
            }
            if (Menu.IsVisible())
            {
                return true;
            }
            if (TextInput.IsVisible())
            {
                return true;
            }
            if (InventoryGui.IsVisible())
            {
                return true;
            }
            if (Hud.IsPieceSelectionVisible())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps each left/right modifier key to the same key on the other side, so a binding to
        /// either side is met by both. Every other key maps to None.
        /// </summary>
        private static KeyCode Twin(KeyCode key)
        {
            return key switch
            {
                KeyCode.LeftAlt => KeyCode.RightAlt,
                KeyCode.RightAlt => KeyCode.LeftAlt,
                KeyCode.LeftControl => KeyCode.RightControl,
                KeyCode.RightControl => KeyCode.LeftControl,
                KeyCode.LeftShift => KeyCode.RightShift,
                KeyCode.RightShift => KeyCode.LeftShift,
                _ => KeyCode.None,
            };
        }

        /// <summary>
        /// True if the key, or its other-side twin, is down this frame. None is never held.
        /// </summary>
        public static bool KeyHeld(KeyCode key)
        {
            if (key == KeyCode.None)
            {
                return false;
            }
            if (Input.GetKey(key))
            {
                return true;
            }
            KeyCode twin = Twin(key);
            return twin != KeyCode.None && Input.GetKey(twin);
        }

        /// <summary>
        /// Gives the placement ray's origin: the free camera's position while it is active,
        /// otherwise the player's eye point.
        /// </summary>
        public static Vector3 PlaceOrigin(Player player)
        {
            if (!FreeCam.Active)
            {
                return player.GetEyePoint();
            }
            return FreeCam.Position;
        }

        public static bool KeyReleasedNow(KeyCode key)
        {
            if (key == KeyCode.None)
            {
                return false;
            }
            if (Input.GetKeyUp(key))
            {
                return true;
            }
            KeyCode twin = Twin(key);
            return twin != KeyCode.None && Input.GetKeyUp(twin);
        }

        /// <summary>
        /// Fires once per press unless a binding with the same main key and more modifiers is held.
        /// When moving is enabled and the main key is also a move key, the press counts only when
        /// OffsetState.TapReleased reports it and the modifiers are held, not on key down. All
        /// other cases fall back to BepInEx's KeyboardShortcut.IsDown.
        /// </summary>
        public static bool Pressed(KeyboardShortcut shortcut)
        {
            KeyCode mainKey = shortcut.MainKey;
            if (mainKey == KeyCode.None)
            {
                return false;
            }
            if (OverriddenBySpecific(shortcut))
            {
                return false;
            }
            if (Plugin.MoveEnabled.Value && OffsetState.IsMoveKey(mainKey))
            {
                return OffsetState.TapReleased(mainKey) && ModifiersHeld(shortcut);
            }
            return shortcut.IsDown();
        }

        /// <summary>
        /// Builds the list of every configured shortcut once per frame and reuses it for the many
        /// OverriddenBySpecific calls in that frame. A setting changed mid-frame takes effect on
        /// the next frame.
        /// </summary>
        private static KeyboardShortcut[] HotkeyList()
        {
            if (_hotkeys != null && _hotkeysFrame == Time.frameCount)
            {
                return _hotkeys;
            }
            _hotkeysFrame = Time.frameCount;
            _hotkeys = new[]
            {
                Plugin.RotationModeKey.Value, Plugin.ResetRotationKey.Value, Plugin.ResetAllRotationKey.Value,
                Plugin.ToggleAxesKey.Value, Plugin.CopyPieceRotation.Value, Plugin.FlipPieceKey.Value,
                Plugin.SelectTargetPieceKey.Value, Plugin.SnapDivisionIncrement.Value, Plugin.SnapDivisionDecrement.Value,
                Plugin.FreezeKey.Value, Plugin.FreeCamKey.Value,
                Plugin.MoveForwardKey.Value, Plugin.MoveSidewaysKey.Value, Plugin.MoveVerticalKey.Value,
                Plugin.ResetOffsetKey.Value
            };
            return _hotkeys;
        }

        /// <summary>
        /// Counts by enumerating, because Modifiers is only an enumerable.
        /// </summary>
        private static int ModifierCount(KeyboardShortcut shortcut)
        {
            int count = 0;
            foreach (KeyCode _ in shortcut.Modifiers)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// True when another configured shortcut has the same main key, more modifiers, and all of
        /// those modifiers held. For example, with Reset on R and Reset All on Shift+R, holding
        /// Shift overrides Reset, so only Reset All fires. A shortcut never overrides itself,
        /// because its own count is not greater.
        /// </summary>
        public static bool OverriddenBySpecific(KeyboardShortcut shortcut)
        {
            KeyCode mainKey = shortcut.MainKey;
            if (mainKey == KeyCode.None)
            {
                return false;
            }
            int modifierCount = ModifierCount(shortcut);
            foreach (KeyboardShortcut other in HotkeyList())
            {
                if (other.MainKey == mainKey && ModifierCount(other) > modifierCount && ModifiersHeld(other))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HeldPlain(KeyboardShortcut shortcut)
        {
            return Held(shortcut) && !OverriddenBySpecific(shortcut);
        }

        /// <summary>
        /// True while the Flip, Copy Rotation or Reset Offset main key is held or released this
        /// frame, so the game buttons that share those keys stay blocked for the whole press.
        /// </summary>
        private static bool SharedHotkeyActive()
        {
            if (!HotkeyKeyActive(Plugin.FlipPieceKey.Value.MainKey)
                && !HotkeyKeyActive(Plugin.CopyPieceRotation.Value.MainKey))
            {
                return HotkeyKeyActive(Plugin.ResetOffsetKey.Value.MainKey);
            }
            return true;
        }

        /// <summary>
        /// Covers both the held frames and the release frame, so a game button reading key-up is
        /// blocked too.
        /// </summary>
        private static bool HotkeyKeyActive(KeyCode main)
        {
            return main != KeyCode.None && (KeyHeld(main) || KeyReleasedNow(main));
        }

        /// <summary>
        /// Blocks a game button only if rotation mode is on, the name is in the setting's list, and
        /// the local player is placing, and then only while a move key or a shared hotkey is
        /// active.
        /// </summary>
        public static bool ShouldBlockGameButton(string name)
        {
            if (!RotState.Active)
            {
                return false;
            }
            string raw = Plugin.BlockedGameButtons.Value;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return false;
            }
            // Checks the reference first to skip the string comparison in the usual case of an
            // unchanged setting.
            if (!ReferenceEquals(raw, _blockedRaw) && raw != _blockedRaw)
            {
                _blockedRaw = raw;
                _blockedNames = new HashSet<string>();
                foreach (string item in raw.Split(','))
                {
                    if (item.Trim().Length > 0)
                    {
                        _blockedNames.Add(item.Trim());
                    }
                }
            }
            if (!_blockedNames.Contains(name))
            {
                return false;
            }
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null || !localPlayer.InPlaceMode())
            {
                return false;
            }
            if ((Plugin.MoveEnabled.Value && OffsetState.MoveKeyActive()) || SharedHotkeyActive())
            {
                return true;
            }
            return false;
        }

        public static bool KeyPressedNow(KeyCode key)
        {
            if (key == KeyCode.None)
            {
                return false;
            }
            if (Input.GetKeyDown(key))
            {
                return true;
            }
            KeyCode twin = Twin(key);
            return twin != KeyCode.None && Input.GetKeyDown(twin);
        }

        /// <summary>
        /// A shortcut with no modifiers always passes.
        /// </summary>
        public static bool ModifiersHeld(KeyboardShortcut shortcut)
        {
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!KeyHeld(modifier))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A plain key-down test with either-side matching, without Pressed's override and move-key
        /// rules. HandleHotkeys uses it for Flip.
        /// </summary>
        public static bool KeyDown(KeyboardShortcut shortcut)
        {
            KeyCode mainKey = shortcut.MainKey;
            if (mainKey == KeyCode.None || !KeyPressedNow(mainKey))
            {
                return false;
            }
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!KeyHeld(modifier))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the toggle combo's key logic. The toggle fires when the main key goes down with
        /// modifiers already held, or when the modifiers become held within 0.3 s after the main
        /// key went down while it is still held. For example, G at t=1.0 and Ctrl at t=1.2 fires,
        /// but Ctrl at t=1.4 does not. It also settles a Hide press that ShouldBlockHide deferred.
        /// </summary>
        public static void UpdateToggleState()
        {
            KeyboardShortcut shortcut = Plugin.RotationModeKey.Value;
            KeyCode mainKey = shortcut.MainKey;
            float unscaledTime = Time.unscaledTime;
            bool modifiersHeld = ModifiersHeld(shortcut);
            bool mainHeld = KeyHeld(mainKey);
            bool comboHeld = mainKey != KeyCode.None && mainHeld && modifiersHeld;
            // Records the time of every main-key press, even without modifiers, for the
            // late-modifier case.
            if (mainKey != KeyCode.None && KeyPressedNow(mainKey))
            {
                _mainDownTime = unscaledTime;
            }
            bool fire = false;
            // The second case needs the modifiers' rising edge, so a combo that is simply kept
            // held does not fire again each frame.
            if (mainKey != KeyCode.None && KeyPressedNow(mainKey) && modifiersHeld)
            {
                fire = true;
            }
            else if (modifiersHeld && !_modifiersPrev && mainHeld && unscaledTime - _mainDownTime < 0.3f)
            {
                fire = true;
            }
            // Updated only after both checks, so the rising edge compares against the previous
            // frame.
            _modifiersPrev = modifiersHeld;
            // The 0.4 s gap stops the two fire cases, met on nearby frames, from toggling twice.
            if (fire && unscaledTime - _lastToggleFire > 0.4f)
            {
                ToggleRequested = true;
                _toggleRequestedTime = unscaledTime;
                _lastToggleFire = unscaledTime;
            }
            if (ToggleRequested && unscaledTime - _toggleRequestedTime > 0.3f)
            {
                ToggleRequested = false;
            }
            if (comboHeld)
            {
                LastToggleHeldTime = unscaledTime;
            }
            // When the main key is released, a Hide that waited and never became part of the combo
            // is replayed. Otherwise it is dropped.
            if (_hideDeferred)
            {
                if (comboHeld)
                {
                    _hideComboUsed = true;
                }
                if (mainKey == KeyCode.None || !KeyHeld(mainKey))
                {
                    if (!_hideComboUsed)
                    {
                        PerformVanillaHide();
                    }
                    _hideDeferred = false;
                    _hideComboUsed = false;
                }
            }
        }

        /// <summary>
        /// Decides whether a Hide button press is swallowed. It is swallowed while the toggle combo
        /// is held, and for 0.25 s after that so keys released in any order still do not hide. When
        /// the shortcut has modifiers and its main key alone is down, the press is swallowed and
        /// marked deferred for UpdateToggleState to settle. With no main key bound, Hide is never
        /// swallowed.
        /// </summary>
        public static bool ShouldBlockHide()
        {
            KeyboardShortcut shortcut = Plugin.RotationModeKey.Value;
            KeyCode mainKey = shortcut.MainKey;
            if (mainKey == KeyCode.None)
            {
                return false;
            }
            float unscaledTime = Time.unscaledTime;
            if (Held(shortcut))
            {
                LastToggleHeldTime = unscaledTime;
                _hideComboUsed = true;
                return true;
            }
            if (unscaledTime - LastToggleHeldTime < 0.25f)
            {
                return true;
            }
            bool hasModifiers = false;
            foreach (KeyCode _ in shortcut.Modifiers)
            {
                hasModifiers = true;
                break;
            }
            if (hasModifiers && Input.GetKey(mainKey))
            {
                _hideDeferred = true;
                _hideComboUsed = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replays the game's Hide action by reflection. It hides equipped hand items when the
        /// player is neither attacking nor dodging. With nothing equipped, it shows hand items
        /// unless the player is swimming off the ground or dodging.
        /// </summary>
        private static void PerformVanillaHide()
        {
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null)
            {
                return;
            }
            object rightItem = AccessTools.Method(typeof(Humanoid), "GetRightItem").Invoke(localPlayer, null);
            object leftItem = AccessTools.Method(typeof(Humanoid), "GetLeftItem").Invoke(localPlayer, null);
            if (rightItem != null || leftItem != null)
            {
                if (!localPlayer.InAttack() && !localPlayer.InDodge())
                {
                    localPlayer.HideHandItems(false, true);
                }
            }
            else if ((!localPlayer.IsSwimming() || localPlayer.IsOnGround()) && !localPlayer.InDodge())
            {
                AccessTools.Method(typeof(Humanoid), "ShowHandItems").Invoke(localPlayer, new object[] { false, true });
            }
        }

        /// <summary>
        /// True while the main key and every modifier are held now, on either side.
        /// </summary>
        public static bool Held(KeyboardShortcut shortcut)
        {
            KeyCode mainKey = shortcut.MainKey;
            if (mainKey == KeyCode.None || !KeyHeld(mainKey))
            {
                return false;
            }
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!KeyHeld(modifier))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses the rotation axis once per frame and caches it. An X or Z lock lasts until its
        /// main key reports key-up or has gone more than 0.5 s unseen as held. Then X wins over Z,
        /// and Y is used when neither is held. For example, X last seen held at t=2.0 with its
        /// key-up missed is released at t=2.6, since 0.6 &gt; 0.5.
        /// </summary>
        public static int ActiveAxis()
        {
            if (_lastFrame == Time.frameCount)
            {
                return _lockedAxis;
            }
            _lastFrame = Time.frameCount;
            float unscaledTime = Time.unscaledTime;
            bool xHeld = Held(Plugin.XRotationKey.Value);
            bool zHeld = Held(Plugin.ZRotationKey.Value);
            if (_lockedAxis != RotState.AxisY)
            {
                KeyboardShortcut lockedKey = _lockedAxis == RotState.AxisX ? Plugin.XRotationKey.Value : Plugin.ZRotationKey.Value;
                bool lockedHeld = _lockedAxis == RotState.AxisX ? xHeld : zHeld;
                if (lockedHeld)
                {
                    _lastHeldTime = unscaledTime;
                }
                if (Plugin.DebugLog.Value && lockedHeld != _prevHeldRaw)
                {
                    Plugin.Log.LogInfo("[axes] f=" + Time.frameCount + " key locked " + lockedKey.MainKey + " held=" + lockedHeld + " keyUp=" + Input.GetKeyUp(lockedKey.MainKey));
                }
                _prevHeldRaw = lockedHeld;
                // The lock stays unless key-up arrived, or the key has not been held for longer
                // than the timeout.
                if (!Input.GetKeyUp(lockedKey.MainKey) && (lockedHeld || !(unscaledTime - _lastHeldTime > MissedReleaseTimeout)))
                {
                    return _lockedAxis;
                }
                if (Plugin.DebugLog.Value)
                {
                    Plugin.Log.LogInfo("[axes] f=" + Time.frameCount + " axis " + _lockedAxis + " released");
                }
            }
            int previousAxis = _lockedAxis;
            _lockedAxis = xHeld ? RotState.AxisX : zHeld ? RotState.AxisZ : RotState.AxisY;
            if (_lockedAxis != RotState.AxisY)
            {
                _lastHeldTime = unscaledTime;
                // Starts the new lock's timeout from now.
                _prevHeldRaw = true;
            }
            if (Plugin.DebugLog.Value && _lockedAxis != previousAxis)
            {
                Plugin.Log.LogInfo("[axes] f=" + Time.frameCount + " axis selected " + _lockedAxis);
            }
            return _lockedAxis;
        }

        /// <summary>
        /// Uses the floating text when it accepts the message, otherwise the top-left HUD message.
        /// </summary>
        public static void Say(Player player, string msg)
        {
            if (FloatingText.Show(msg))
            {
                return;
            }
            player.Message(MessageHud.MessageType.TopLeft, msg);
        }

        /// <summary>
        /// Keeps the divisions between 2 and 256 and writes the setting only on a real change. For
        /// example, doubling 256 clamps to 256 and writes nothing, and halving 2 gives 1, which
        /// clamps back to 2.
        /// </summary>
        public static void SetDivisions(Player player, int value)
        {
            value = Mathf.Clamp(value, 2, 256);
            if (value == Plugin.SnapDivisions.Value)
            {
                return;
            }
            Plugin.SnapDivisions.Value = value;
        }

        /// <summary>
        /// When turning on, this may require a nearby station. Rot is then seeded from the game's
        /// yaw steps times 22.5 degrees. When turning off, Rot's yaw is written back rounded to the
        /// nearest step, so 100 degrees gives 100 / 22.5 ≈ 4.44, which rounds to 4 (90 degrees),
        /// and pitch and roll are dropped.
        /// </summary>
        public static void ToggleRotationMode(Player player)
        {
            if (!RotState.Active && Plugin.AdvancedRequiresWorkbench.Value && !FreeCam.HasStation(player))
            {
                Say(player, Plugin.TextWorkbench.Value);
                return;
            }
            RotState.Active = !RotState.Active;
            if (RotState.Active)
            {
                GizmoVisual.PlayIntro();
            }
            else
            {
                GizmoVisual.CancelIntro();
            }
            if (RotState.Active)
            {
                RotState.SetFromPiece(Quaternion.Euler(0f, PlaceRotationRef(player) * 22.5f, 0f));
            }
            else
            {
                float y = RotState.Rot.eulerAngles.y;
                PlaceRotationRef(player) = Mathf.RoundToInt(y / 22.5f);
            }
            if (!RotState.Active)
            {
                FreezeState.Release();
            }
        }

        /// <summary>
        /// The toggle is handled first so the same frame's hotkeys act in the new mode. Reset All
        /// is checked before Reset and increment before decrement, so only one of each pair runs
        /// per frame. Select Target works in either mode by calling Player.CopyPiece through
        /// reflection, which also triggers CopyPiecePatch.
        /// </summary>
        public static void HandleHotkeys(Player player)
        {
            if (ToggleRequested)
            {
                ToggleRequested = false;
                ToggleRotationMode(player);
            }
            if (RotState.Active)
            {
                if (Pressed(Plugin.ResetAllRotationKey.Value))
                {
                    RotState.ResetAll();
                }
                else if (Pressed(Plugin.ResetRotationKey.Value))
                {
                    RotState.ResetAxis(ActiveAxis());
                }
                if (Pressed(Plugin.ToggleAxesKey.Value))
                {
                    RotState.ToggleLocal();
                }
                KeyboardShortcut flip = Plugin.FlipPieceKey.Value;
                if (flip.MainKey != KeyCode.None && KeyDown(flip))
                {
                    RotState.Flip();
                }
                if (Pressed(Plugin.CopyPieceRotation.Value))
                {
                    Piece hoveringPiece = player.GetHoveringPiece();
                    if (hoveringPiece != null)
                    {
                        RotState.CopyFromPiece(hoveringPiece.transform.rotation);
                    }
                }
                if (Pressed(Plugin.SnapDivisionIncrement.Value))
                {
                    SetDivisions(player, Plugin.SnapDivisions.Value * 2);
                }
                else if (Pressed(Plugin.SnapDivisionDecrement.Value))
                {
                    SetDivisions(player, Plugin.SnapDivisions.Value / 2);
                }
                OffsetState.Handle(player);
                if (Pressed(Plugin.FreezeKey.Value))
                {
                    FreezeState.Toggle(player);
                }
            }
            if (Pressed(Plugin.SelectTargetPieceKey.Value))
            {
                MethodInfo copyPiece = AccessTools.Method(typeof(Player), "CopyPiece");
                if (copyPiece != null)
                {
                    copyPiece.Invoke(player, null);
                }
            }
        }
    }

    /// <summary>
    /// Swallows a true Hide result when ShouldBlockHide says so, and leaves all other buttons and
    /// false results as they are.
    /// </summary>
    [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetButtonDown), new[] { typeof(string) })]
    internal static class BlockHideWeaponPatch
    {
        private static void Postfix(string name, ref bool __result)
        {
            if (!__result || name != "Hide")
            {
                return;
            }
            if (Patches.ShouldBlockHide())
            {
                __result = false;
            }
        }
    }

    /// <summary>
    /// This and the next two patches cover the down, held and up queries, so a blocked button
    /// reports none of them while blocked.
    /// </summary>
    [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetButtonDown), new[] { typeof(string) })]
    internal static class BlockGameButtonDownPatch
    {
        private static void Postfix(string name, ref bool __result)
        {
            if (__result && Patches.ShouldBlockGameButton(name))
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetButton), new[] { typeof(string) })]
    internal static class BlockGameButtonHeldPatch
    {
        private static void Postfix(string name, ref bool __result)
        {
            if (__result && Patches.ShouldBlockGameButton(name))
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetButtonUp), new[] { typeof(string) })]
    internal static class BlockGameButtonUpPatch
    {
        private static void Postfix(string name, ref bool __result)
        {
            if (__result && Patches.ShouldBlockGameButton(name))
            {
                __result = false;
            }
        }
    }

    /// <summary>
    /// The prefix clears SkipNextDiff and saves the place-rotation count in __state. The postfix
    /// reads the count's change as wheel steps, only for the local player, and only when it is at
    /// most 2 steps and not marked to skip. Leaving place mode hides the gizmo, stops the free
    /// camera, and releases freeze. Depending on settings, it also resets the offset and returns
    /// Active to its configured start state. Larger jumps and skipped changes are ignored.
    /// </summary>
    [HarmonyPatch(typeof(Player), "UpdatePlacement")]
    internal static class UpdatePlacementPatch
    {
        private static void Prefix(Player __instance, ref int __state)
        {
            RotState.SkipNextDiff = false;
            __state = Patches.PlaceRotationRef(__instance);
        }

        private static void Postfix(Player __instance, bool takeInput, int __state)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }
            BuildPanel.Tick(__instance);
            FloatingText.Tick(__instance);
            FreeCam.HandleKey(__instance, takeInput);
            if (!__instance.InPlaceMode())
            {
                GizmoVisual.Hide();
                if (FreeCam.Active)
                {
                    FreeCam.Stop();
                }
                FreezeState.Release();
                if (Plugin.ResetOffsetOnPieceChange.Value)
                {
                    OffsetState.Reset();
                }
                if (Plugin.DeactivateOnHammerUnequip.Value)
                {
                    RotState.Active = Plugin.RotationModeStartsActive.Value;
                    if (!RotState.Active)
                    {
                        FreezeState.Release();
                    }
                }
                return;
            }
            OffsetState.UpdateKeys();
            int steps = Patches.PlaceRotationRef(__instance) - __state;
            if (RotState.Active && steps != 0 && !RotState.SkipNextDiff && Math.Abs(steps) <= 2)
            {
                // A wheel step moves the offset along the held move axis when one is active.
                // Otherwise it rotates the piece.
                int moveAxis = (takeInput && !Patches.UiBlocksInput() && Plugin.MoveEnabled.Value)
                    ? OffsetState.ActiveMoveAxis() : -1;
                if (moveAxis >= 0)
                {
                    OffsetState.WheelStep(moveAxis, steps);
                }
                else
                {
                    RotState.Rotate(Patches.ActiveAxis(), steps);
                }
            }
            if (takeInput && !Patches.UiBlocksInput())
            {
                Patches.HandleHotkeys(__instance);
            }
        }
    }

    /// <summary>
    /// Always marks the diff to be skipped. On a successful copy, it takes the hovered piece's
    /// world rotation as Rot and clears the ring spins.
    /// </summary>
    [HarmonyPatch(typeof(Player), "CopyPiece")]
    internal static class CopyPiecePatch
    {
        private static void Postfix(Player __instance, bool __result)
        {
            RotState.SkipNextDiff = true;
            if (!__result)
            {
                return;
            }
            Piece hoveringPiece = __instance.GetHoveringPiece();
            if (hoveringPiece != null)
            {
                RotState.SetFromPiece(hoveringPiece.transform.rotation);
            }
        }
    }

    /// <summary>
    /// Compares the selected piece's object instance ID, or 0 for none, with the last one seen. On
    /// a change it may release freeze and reset the offset. It always marks the next rotation diff
    /// to be skipped.
    /// </summary>
    [HarmonyPatch(typeof(Player), "SetupPlacementGhost")]
    internal static class SetupGhostPatch
    {
        private static int _lastPieceId;

        private static void Postfix(Player __instance)
        {
            Piece selectedPiece = __instance != null ? __instance.GetSelectedPiece() : null;
            int pieceId = (selectedPiece != null) ? selectedPiece.gameObject.GetInstanceID() : 0;
            bool changed = pieceId != _lastPieceId;
            _lastPieceId = pieceId;
            if (changed)
            {
                if (Plugin.ReleaseOnPieceChange.Value)
                {
                    FreezeState.Release();
                }
                if (Plugin.ResetOffsetOnPieceChange.Value)
                {
                    OffsetState.Reset();
                }
            }
            RotState.SkipNextDiff = true;
        }
    }
}
