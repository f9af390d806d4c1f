using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace LanreDor
{
    // Area repair: a successful player repair also repairs the other pieces within a radius,
    // as long as the player may access them and, unless building is free, a matching crafting
    // station is in range. Repairs done here do not spread again.
    internal static class AreaRepair
    {
        /// <summary>
        /// Set only while Player.Repair runs, so repairs started from elsewhere do not spread.
        /// </summary>
        private static bool _inPlayerRepair;
        /// <summary>
        /// Guards against re-entry: the Repair calls below trigger the postfix again.
        /// </summary>
        private static bool _busy;
        private static readonly AccessTools.FieldRef<Player, bool> NoPlacementCost =
            AccessTools.FieldRefAccess<Player, bool>("m_noPlacementCost");
        private static readonly AccessTools.FieldRef<List<Piece>> AllPieces =
            AccessTools.StaticFieldRefAccess<List<Piece>>(AccessTools.Field(typeof(Piece), "s_allPieces"));

        public static void EnterPlayerRepair()
        {
            _inPlayerRepair = true;
        }

        public static void ExitPlayerRepair()
        {
            _inPlayerRepair = false;
        }

        // Called from the WearNTear.Repair postfix: the target has just been repaired.
        public static void Spread(WearNTear repaired)
        {
            if (!_inPlayerRepair || _busy || repaired == null || !Plugin.AreaRepair.Value)
                return;
            Player player = Player.m_localPlayer;
            List<Piece> pieces = AllPieces();
            if (player == null || pieces == null)
                return;

            // A negative radius is clamped to 0, which only matches pieces at exactly the origin.
            float radius = Mathf.Max(0f, Plugin.AreaRepairRadius.Value);
            float radiusSqr = radius * radius;
            Vector3 origin = repaired.transform.position;
            bool free = NoPlacementCost(player);
            _busy = true;
            try
            {
                // The Repair calls can change the piece list, so the loop runs over a copy.
                foreach (Piece piece in new List<Piece>(pieces)) // iterate a copy
                {
                    // The piece just repaired is skipped because it was already handled.
                    if (piece == null || piece.gameObject == repaired.gameObject)
                        continue;
                    if ((piece.transform.position - origin).sqrMagnitude > radiusSqr)
                        continue;
                    WearNTear other = piece.GetComponent<WearNTear>();
                    if (other == null)
                        continue;
                    // Only pieces the player may access, and near a matching crafting station unless building is free.
                    if (!PrivateArea.CheckAccess(piece.transform.position, 0f, false, false))
                        continue;
                    // The station check is skipped when building is free, when the piece needs no
                    // station, or when the world turns off workbench requirements.
                    if (!free && piece.m_craftingStation != null
                        && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, player.transform.position)
                        && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench))
                        continue;
                    other.Repair();
                }
            }
            finally
            {
                // Cleared in finally so an exception cannot block spreading for good.
                _busy = false;
            }
        }
    }

    [HarmonyPatch(typeof(Player), "Repair")]
    internal static class AreaRepairPlayerPatch
    {
        private static void Prefix()
        {
            AreaRepair.EnterPlayerRepair();
        }

        /// <summary>
        /// The Finalizer runs even if Repair throws, so the flag never stays set.
        /// </summary>
        private static void Finalizer()
        {
            AreaRepair.ExitPlayerRepair();
        }
    }

    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Repair))]
    internal static class AreaRepairWearPatch
    {
        private static void Postfix(WearNTear __instance, bool __result)
        {
            // Only an actual repair spreads; a failed or pointless repair does nothing.
            if (__result)
                AreaRepair.Spread(__instance);
        }
    }
}
