using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace LanreDor
{
    internal static class OffsetState
    {
        public static bool Engaged; // free offset in effect

        private static bool _movedByUser; // offset changed via scroll or keys

        /// <summary>
        /// Keeps the piece position relative to the cursor, so the offset moves with the aim while
        /// engaged.
        /// </summary>
        public static Vector3 CenterFromAim; // piece centre relative to the aimed point

        public static Vector3 Aim; // last aimed point
        public static Vector3 CenterLocal; // ghost-local offset from origin to piece centre, saved each Apply
        public static Vector3 LocalOffset; // nudge used in local placement mode
        /// <summary>
        /// Starts at -1 so AimFor falls back to the ghost position until the first hit.
        /// </summary>
        public static int AimFrame = -1;   // frame Aim was last set by the PieceRayTest postfix

        private static Vector3 _lastVanillaOrigin; // ghost position before Apply moved it
        private static Vector3 _lastActualOrigin;  // position Apply last left the ghost at

        // A move key released within this time without wheel use counts as a tap.
        private const float TapSeconds = 0.35f;

        public static void SetAim(Vector3 point)
        {
            Aim = point;
            AimFrame = Time.frameCount;
        }

        // The aimed point if it was set this frame or the last, otherwise the ghost's position.
        public static Vector3 AimFor(GameObject ghost)
        {
            // Allows one frame of lag, because the ray test and the ghost update may land in
            // different frames.
            return AimFrame >= (Time.frameCount - 1) ? Aim : ghost.transform.position;
        }

        // World position of the piece centre.
        public static Vector3 CenterWorld(GameObject ghost)
        {
            // A zero CenterLocal means the pivot is the origin, which avoids a rotation multiply.
            return CenterLocal == Vector3.zero ? ghost.transform.position
                : ghost.transform.position + ghost.transform.rotation * CenterLocal;
        }

        private static int _keysFrame = -1;
        /// <summary>
        /// Indexed by axis: 0 forward, 1 sideways, 2 vertical, matching MoveKey.
        /// </summary>
        private static readonly float[] DownTime = new float[3];
        private static readonly bool[] UsedWheel = new bool[3];
        private static readonly int[] TapFrame = new[] { -1, -1, -1 };
        private static readonly int[] ReleaseFrame = new[] { -1, -1, -1 };

        // Local placement mode: the ghost keeps its stock position plus LocalOffset.
        public static bool VanillaLocal => RotState.Local && Plugin.LocalGizmoPlacement.Value;

        public static void Engage()
        {
            // The free offset only applies outside local placement mode.
            if (RotState.Active && !VanillaLocal)
                Engaged = true;
        }

        // Carries the offset over when switching between local and free placement.
        public static void BeforeAxesToggle()
        {
            if (!RotState.Active || !Plugin.LocalGizmoPlacement.Value)
                return;
            if (!RotState.Local)
            {
                // Entering local mode: the free offset becomes the local nudge.
                LocalOffset = Engaged ? _lastActualOrigin - _lastVanillaOrigin : Vector3.zero;
                Engaged = false;
                // A nonzero carried nudge counts as user movement, so OnPlaced keeps it.
                _movedByUser = LocalOffset != Vector3.zero;
            }
            else
            {
                // Leaving local mode: a local nudge engages the free offset.
                Engaged = LocalOffset != Vector3.zero;
                LocalOffset = Vector3.zero;
            }
        }

        // Rotates the saved offset around the aimed point.
        public static void Orbit(Quaternion worldDelta)
        {
            CenterFromAim = worldDelta * CenterFromAim;
        }

        // Called after each successful placement. Keeps the free offset only if the user moved it.
        public static void OnPlaced()
        {
            if (!_movedByUser)
                Engaged = false;
        }

        public static void Apply(GameObject ghost)
        {
            if (ghost == null)
                return;

            // Recomputed on every call, so a change of piece or setting takes effect at once.
            CenterLocal = Plugin.LocalPivotAtCenter.Value ? PieceBounds.LocalCenter(ghost) : Vector3.zero;

            Vector3 aim = AimFor(ghost);
            Vector3 vanilla = ghost.transform.position;
            // Rotated centre offset; added to the ghost origin it gives the centre in world space.
            Vector3 centerWorld = CenterLocal == Vector3.zero
                ? Vector3.zero : ghost.transform.rotation * CenterLocal;
            _lastVanillaOrigin = vanilla;
            if (!RotState.Active)
            {
                // Still recomputed while inactive, so engaging later starts from the stock
                // position without a jump.
                CenterFromAim = vanilla + centerWorld - aim;
                Engaged = false;
                LocalOffset = Vector3.zero;
                _movedByUser = false;
                _lastActualOrigin = vanilla;
                return;
            }

            Vector3 target;
            if (VanillaLocal)
            {
                // Kept in step with the local nudge so that leaving local mode continues from the
                // same spot.
                CenterFromAim = vanilla + LocalOffset + centerWorld - aim;
                if (LocalOffset == Vector3.zero)
                {
                    _lastActualOrigin = vanilla;
                    return;
                }
                target = vanilla + LocalOffset;
            }
            else if (!Engaged)
            {
                // The stock placement is tracked until the user moves the piece, so the first step
                // starts from where the ghost already is.
                CenterFromAim = vanilla + centerWorld - aim;
                _lastActualOrigin = vanilla;
                return;
            }
            else target = aim + CenterFromAim - centerWorld;

            Player player = Player.m_localPlayer;
            if (Plugin.RespectPlaceDistance.Value && player != null)
            {
                Vector3 placePoint = Patches.PlaceOrigin(player);
                // The 1.5 margin matches the reach check in the PieceRayTest postfix.
                float maxDist = player.m_maxPlaceDistance + 1.5f;
                Vector3 fromPlayer = target - placePoint;
                if (fromPlayer.magnitude > maxDist)
                    target = placePoint + fromPlayer.normalized * maxDist;
            }

            ghost.transform.position = target;
            _lastActualOrigin = target;
        }

        public static void Reset()
        {
            Engaged = false;
            LocalOffset = Vector3.zero;
            _movedByUser = false;
        }

        // Rounds to millimetres.
        private static float Round(float v)
        {
            return Mathf.Round(v * 1000f) / 1000f;
        }

        public static KeyboardShortcut MoveKey(int axis)
        {
            switch (axis)
            {
                case 0: return Plugin.MoveForwardKey.Value;
                case 1: return Plugin.MoveSidewaysKey.Value;
                default: return Plugin.MoveVerticalKey.Value;
            }
        }

        public static void UpdateKeys()
        {
            // Several callers run this each frame; the guard stops a press or release from being
            // counted twice.
            if (_keysFrame == Time.frameCount)
                return;
            _keysFrame = Time.frameCount;
            float now = Time.unscaledTime;
            for (int a = 0; a < 3; a++)
            {
                KeyCode key = MoveKey(a).MainKey;
                if (key == KeyCode.None)
                    continue;
                if (Patches.KeyPressedNow(key))
                {
                    DownTime[a] = now;
                    // If a more specific binding overrides the key at press time, its release is
                    // never counted as a tap.
                    UsedWheel[a] = Patches.OverriddenBySpecific(MoveKey(a));
                }
                if (Patches.KeyReleasedNow(key))
                {
                    ReleaseFrame[a] = Time.frameCount;
                    // Example: pressed at t=10.00 and released at 10.30 is a tap; released at
                    // 10.40 is not.
                    if (!UsedWheel[a] && now - DownTime[a] <= TapSeconds)
                        TapFrame[a] = Time.frameCount;
                }
            }
        }

        public static bool IsMoveKey(KeyCode key)
        {
            if (key == KeyCode.None)
                return false;
            for (int a = 0; a < 3; a++)
                if (MoveKey(a).MainKey == key)
                    return true;
            return false;
        }
        public static bool TapReleased(KeyCode key)
        {
            UpdateKeys();
            for (int a = 0; a < 3; a++)
                if (MoveKey(a).MainKey == key && TapFrame[a] == Time.frameCount)
                    return true;
            return false;
        }

        // The most recently pressed held move key wins; -1 if none is held.
        public static int ActiveMoveAxis()
        {
            UpdateKeys();
            int best = -1;
            float bestTime = float.MinValue;
            for (int a = 0; a < 3; a++)
                if (Patches.HeldPlain(MoveKey(a)) && (best == -1 || DownTime[a] >= bestTime))
                {
                    best = a;
                    bestTime = DownTime[a];
                }
            return best;
        }

        // True while a move key is held or was released this frame.
        public static bool MoveKeyActive()
        {
            UpdateKeys();
            for (int a = 0; a < 3; a++)
                if (Patches.HeldPlain(MoveKey(a)) || ReleaseFrame[a] == Time.frameCount)
                    return true;
            return false;
        }

        public static void WheelStep(int axis, int diff)
        {
            UsedWheel[axis] = true;
            Engage();
            _movedByUser = true;
            // Fine wins over large when both are held.
            float step = Patches.Held(Plugin.MoveWheelFineStepKey.Value) ? Plugin.MoveAmountFine.Value
                : Patches.Held(Plugin.MoveWheelLargeStepKey.Value) ? Plugin.MoveAmountLarge.Value
                : Plugin.MoveAmount.Value;
            float sign = Mathf.Sign(diff) * (Plugin.MoveWheelInvert.Value ? -1f : 1f);
            // At most 2 steps per call, so a fast wheel flick of 5 notches moves only 2 steps.
            int steps = Mathf.Min(2, Math.Abs(diff));
            Vector3[] oneAxis = { Vector3.forward, Vector3.right, Vector3.up };
            // Steps are taken along the rotated axes, so forward follows the piece rotation and
            // not the world.
            Vector3 delta = RotState.Rot * oneAxis[axis] * (sign * step * steps);
            if (VanillaLocal)
            {
                Vector3 l = LocalOffset + delta;
                // Rounding stops float drift over many steps. For example, 0.1 added ten times
                // stays exactly 1.000.
                LocalOffset = new Vector3(Round(l.x), Round(l.y), Round(l.z));
            }
            else
            {
                Vector3 d = CenterFromAim + delta;
                CenterFromAim = new Vector3(Round(d.x), Round(d.y), Round(d.z));
            }
        }

        public static void Handle(Player player)
        {
            if (!Plugin.MoveEnabled.Value)
                return;
            // An unbound reset key is skipped, so KeyDown is never asked about KeyCode.None.
            if (Plugin.ResetOffsetKey.Value.MainKey != KeyCode.None && Patches.KeyDown(Plugin.ResetOffsetKey.Value))
                Reset();
        }
    }
}
