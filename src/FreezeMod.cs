/*
 * Lets the local player freeze the build aim point by postfixing the placement ray test. While not
 * frozen, each result, hit or miss, is stored by Remember. Toggle copies that snapshot into the
 * frozen slot only when the last test hit. While frozen, Apply overwrites the ray test outputs and
 * forces a hit. The free camera result is swapped in first, so it can be frozen too, and every
 * hit's point is passed to OffsetState.
 */
using UnityEngine;

namespace LanreDor
{
    // Keeps the last placement ray test result so the aim point can be frozen and reused.
    internal static class FreezeState
    {
        public static bool Frozen;
        private static Vector3 _point;
        private static Vector3 _normal;
        private static Piece _piece;
        private static Heightmap _heightmap;
        private static Collider _water;

        /// <summary>
        /// The stored result of the latest unfrozen ray test; Toggle refuses to freeze after a
        /// miss.
        /// </summary>
        private static bool _lastValid;
        private static Vector3 _lastPoint;
        private static Vector3 _lastNormal;
        private static Piece _lastPiece;
        private static Heightmap _lastHeightmap;
        private static Collider _lastWater;

        public static Vector3 Point => _point;

        public static void Remember(Vector3 point, Vector3 normal, Piece piece, Heightmap heightmap, Collider water, bool valid)
        {
            _lastValid = valid;
            _lastPoint = point;
            _lastNormal = normal;
            _lastPiece = piece;
            _lastHeightmap = heightmap;
            _lastWater = water;
        }

        /// <summary>
        /// A second call unfreezes, whatever the latest snapshot holds.
        /// </summary>
        public static void Toggle(Player player)
        {
            if (Frozen)
            {
                Release();
                return;
            }

            if (!_lastValid)
                return;

            _point = _lastPoint;
            _normal = _lastNormal;
            _piece = _lastPiece;
            _heightmap = _lastHeightmap;
            _water = _lastWater;
            Frozen = true;
        }

        public static void Release()
        {
            Frozen = false;
            // The point and normal are kept, but Point is only read while Frozen.
            _piece = null;
            _heightmap = null;
            _water = null;
        }

        public static void Apply(ref Vector3 point, ref Vector3 normal, ref Piece piece,
            ref Heightmap heightmap, ref Collider water)
        {
            point = _point;
            normal = _normal;
            piece = _piece;
            heightmap = _heightmap;
            water = _water;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "PieceRayTest")]
    internal static class PieceRayTestPatch
    {
        private static void Postfix(Player __instance, ref Vector3 point, ref Vector3 normal,
            ref Piece piece, ref Heightmap heightmap, ref Collider waterSurface,
            bool water, ref bool __result)
        {
            // Other players' ray tests must not overwrite the local snapshot or aim.
            if (__instance != Player.m_localPlayer)
                return;

            if (FreeCam.Active)
                __result = FreeCam.RayTest(__instance, water,
                    out point, out normal, out piece, out heightmap, out waterSurface);

            if (FreezeState.Frozen)
            {
                // A frozen point out of placement reach counts as no hit.
                if (Plugin.RespectPlaceDistance.Value
                    && Vector3.Distance(Patches.PlaceOrigin(__instance), FreezeState.Point)
                      > __instance.m_maxPlaceDistance + 1.5f)
                {
                    __result = false;
                    return;
                }

                FreezeState.Apply(ref point, ref normal, ref piece, ref heightmap, ref waterSurface);
                __result = true;
            }
            else
                FreezeState.Remember(point, normal, piece, heightmap, waterSurface, __result);

            // SetAim stamps the frame, and OffsetState.AimFor trusts Aim only for that frame and
            // the next.
            if (__result)
                OffsetState.SetAim(point);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "PlacePiece")]
    internal static class PlacePiecePatch
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player's placement may reset our state (another player placing
            // would otherwise snap your free offset back to zero mid-build).
            if (__instance != Player.m_localPlayer)
                return;

            // Release runs before the offset step, so both settings apply independently.
            if (Plugin.ReleaseOnPlace.Value)
                FreezeState.Release();

            if (Plugin.ResetOffsetOnPlace.Value)
                OffsetState.Reset();
            else
                OffsetState.OnPlaced();
        }
    }
}
