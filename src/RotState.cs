/*
 * Holds the piece rotation that this build mode applies in place of the game's Euler rotation,
 * plus the ring-spin angles the gizmo draws. Rotate turns Rot by snapped steps of 180 /
 * SnapDivisions degrees, about the piece's own axes when Local is set and about world axes
 * otherwise. With the pivot-at-cursor option, world-axis turns also orbit the offset. Each turn
 * adds to a spin value that DecaySpin eases back toward zero. GhostRotation returns Rot only while
 * the mode is active and the ghost can rotate and is not ignored.
 */
using UnityEngine;

namespace LanreDor
{
    internal static class RotState
    {
        /// <summary>
        /// Axis indices, as in every axis argument here; AxisNone stands for no axis.
        /// </summary>
        public const int AxisX = 0, AxisY = 1, AxisZ = 2, AxisNone = -1;

        /// <summary>
        /// Renormalized after every change so that repeated multiplication does not let it drift
        /// from unit length.
        /// </summary>
        public static Quaternion Rot = Quaternion.identity;

        /// <summary>
        /// Selects the piece's own axes (AxesFrame = Rot) or world axes for rotating and for
        /// drawing the rings.
        /// </summary>
        public static bool Local;

        public static bool Active;

        /// <summary>
        /// Set while the game's place-rotation count changes for reasons other than the wheel, so
        /// UpdatePlacementPatch does not treat that change as steps.
        /// </summary>
        public static bool SkipNextDiff;

        /// <summary>
        /// Set by Rotate and Flip, and timed in scaled game time.
        /// </summary>
        public static int LastAxis = AxisY;

        public static float LastRotateTime = -100f;

        /// <summary>
        /// Degrees this ring has visibly turned. Resets zero it, and DecaySpin eases it back.
        /// </summary>
        public static float SpinX;

        public static float SpinY;

        public static float SpinZ;

        /// <summary>
        /// Extra per-ring angle added on top of the spin in RingRotations.
        /// </summary>
        public static float IntroX;

        public static float IntroY;

        public static float IntroZ;

        /// <summary>
        /// For example, 8 divisions give 22.5 degrees, 16 give 11.25 degrees, and 256 give about
        /// 0.70 degrees.
        /// </summary>
        public static float Step => 180f / Plugin.SnapDivisions.Value;

        public static Quaternion AxesFrame => Local ? Rot : Quaternion.identity;

        private static Vector3 AxisVector(int axis)
        {
            return axis switch
            {
                AxisY => Vector3.up,
                AxisX => Vector3.right,
                _ => Vector3.forward,
            };
        }

        /// <summary>
        /// In local mode the turn multiplies on the right, turning about the piece's own axis. In
        /// world mode it multiplies on the left, turning about the world axis. With the
        /// pivot-at-cursor option, the offset also orbits by the same turn.
        /// </summary>
        public static void Rotate(int axis, int steps)
        {
            LastAxis = axis;
            LastRotateTime = Time.time;
            float degrees = steps * Step;
            AddSpin(axis, degrees);
            Quaternion turn = Quaternion.AngleAxis(degrees, AxisVector(axis));
            if (Local)
            {
                SetRotInPlace(Rot * turn);
            }
            else if (Plugin.GlobalPivotAtCursor.Value)
            {
                OffsetState.Engage();
                Rot = Normalize(turn * Rot);
                OffsetState.Orbit(turn);
            }
            else
            {
                SetRotInPlace(turn * Rot);
            }
        }

        private static void SetRotInPlace(Quaternion newRotation)
        {
            OffsetState.Engage();
            Rot = Normalize(newRotation);
        }

        /// <summary>
        /// A near-zero quaternion falls back to identity instead of being divided by its tiny
        /// length.
        /// </summary>
        private static Quaternion Normalize(Quaternion q)
        {
            float length = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (length < 1E-06f)
            {
                return Quaternion.identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        /// <summary>
        /// Always turns 180 degrees about the piece's own up axis, whatever Local says.
        /// </summary>
        public static void Flip()
        {
            LastAxis = AxisY;
            LastRotateTime = Time.time;
            AddSpin(AxisY, 180f);
            SetRotInPlace(Rot * Quaternion.AngleAxis(180f, Vector3.up));
        }

        public static void ToggleLocal()
        {
            OffsetState.BeforeAxesToggle();
            Local = !Local;
        }

        /// <summary>
        /// Zeros one component of Unity's Euler decomposition of Rot. For example, Euler(30, 45, 0)
        /// with a Y reset becomes (30, 0, 0).
        /// </summary>
        public static void ResetAxis(int axis)
        {
            Vector3 result = Rot.eulerAngles;
            if (axis == AxisX)
            {
                result.x = 0f;
            }
            else if (axis == AxisY)
            {
                result.y = 0f;
            }
            else
            {
                result.z = 0f;
            }
            SetRotInPlace(Quaternion.Euler(result));
            if (axis == AxisX)
            {
                SpinX = 0f;
            }
            else if (axis == AxisY)
            {
                SpinY = 0f;
            }
            else
            {
                SpinZ = 0f;
            }
        }

        public static void ResetAll()
        {
            SetRotInPlace(Quaternion.identity);
            SpinX = SpinY = SpinZ = 0f;
        }

        /// <summary>
        /// Unlike SetFromPiece, this goes through SetRotInPlace, which also calls
        /// OffsetState.Engage.
        /// </summary>
        public static void CopyFromPiece(Quaternion worldRotation)
        {
            SetRotInPlace(worldRotation);
            SpinX = SpinY = SpinZ = 0f;
        }

        public static void SetFromPiece(Quaternion worldRotation)
        {
            Rot = Normalize(worldRotation);
            SpinX = SpinY = SpinZ = 0f;
        }

        private static void AddSpin(int axis, float degrees)
        {
            if (axis == AxisX)
            {
                SpinX += degrees;
            }
            else if (axis == AxisY)
            {
                SpinY += degrees;
            }
            else
            {
                SpinZ += degrees;
            }
        }

        /// <summary>
        /// Uses time constant 0.1 s, so the decay does not depend on frame rate. For example, dt =
        /// 0.1 gives share ≈ 0.632, and a 90 degree spin becomes about 33.1.
        /// </summary>
        public static void DecaySpin(float dt)
        {
            if (!Plugin.RingsReturnToNormal.Value)
            {
                return;
            }
            float share = 1f - Mathf.Exp(-dt / 0.1f);
            SpinX = Decay(SpinX, share);
            SpinY = Decay(SpinY, share);
            SpinZ = Decay(SpinZ, share);
        }

        /// <summary>
        /// Wraps the angle into -180..180 first, so 350 decays as -10 and the ring takes the short
        /// way back. It snaps to 0 below 0.05.
        /// </summary>
        private static float Decay(float v, float k)
        {
            v = Mathf.DeltaAngle(0f, v);
            v *= 1f - k;
            if (!(Mathf.Abs(v) < 0.05f))
            {
                return v;
            }
            return 0f;
        }

        /// <summary>
        /// The X and Z rings reuse the Y-up ring shape, tilted to face their own axes, before the
        /// frame is applied.
        /// </summary>
        public static void RingRotations(Quaternion frame, out Quaternion qx, out Quaternion qy, out Quaternion qz)
        {
            Quaternion tiltToX = Quaternion.FromToRotation(Vector3.up, Vector3.right);
            Quaternion tiltToZ = Quaternion.FromToRotation(Vector3.up, Vector3.forward);
            qx = frame * Quaternion.AngleAxis(SpinX + IntroX, Vector3.right) * tiltToX;
            qy = frame * Quaternion.AngleAxis(SpinY + IntroY, Vector3.up);
            qz = frame * Quaternion.AngleAxis(SpinZ + IntroZ, Vector3.forward) * tiltToZ;
        }

        /// <summary>
        /// Returns the game's own Euler rotation when there is no player, no ghost, a non-rotatable
        /// piece, inactive mode, or an ignored ghost.
        /// </summary>
        public static Quaternion GhostRotation(float x, float y, float z)
        {
            Quaternion gameRotation = Quaternion.Euler(x, y, z);
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null)
            {
                return gameRotation;
            }
            GameObject ghost = Patches.GhostRef(localPlayer);
            if (ghost == null)
            {
                return gameRotation;
            }
            Piece piece = ghost.GetComponent<Piece>();
            if (piece == null || !piece.m_canRotate)
            {
                return gameRotation;
            }
            if (!Active || Patches.IsIgnored(ghost))
            {
                return gameRotation;
            }
            return Rot;
        }
    }
}
