/*
 * Runs a free-flying camera that can only be turned on while the player is in placement mode,
 * optionally gated by a nearby named crafting station and a minimum comfort level. HandleKey and
 * Toggle capture the current camera pose and any circlet lights, and then a Harmony prefix hands
 * each GameCamera frame to UpdateCamera. UpdateCamera applies mouse look and movement, optional
 * sphere collision, follows the player's own displacement and clamps the distance to the player
 * before writing the transform. While Active, other prefixes keep the player from looking or
 * moving, and RayTest lets placement aim from the camera instead of the player. Stop is the single
 * path that clears Active and restores the lights.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace LanreDor
{
    // Free camera while in build mode.
    // GameCamera has no API for this: we replace its own update (UpdateCamera prefix
    // that skips the original) and move the camera transform ourselves, and we stop
    // the player's mouse look by prefixing SetMouseLook.
    internal static class FreeCam
    {
        /// <summary>
        /// Read by the patches below; set only by Toggle and cleared only by Stop.
        /// </summary>
        public static bool Active;
        /// <summary>
        /// The camera's world position kept between frames; collision, the teleport follow and the
        /// distance clamp all work on this value before it is copied to the transform.
        /// </summary>
        public static Vector3 Position { get; private set; }
        private static float _yaw;
        private static float _pitch;
        /// <summary>
        /// Makes the first-frame log happen once per activation.
        /// </summary>
        private static bool _loggedFrame;
        private static float _nextStationCheck;
        /// <summary>
        /// Player position from the previous frame, used to carry the camera along when the player
        /// jumps elsewhere.
        /// </summary>
        private static Vector3 _lastPlayerPosition;
        // Private fields, like the ghost in Patches.cs.
        private static readonly AccessTools.FieldRef<Player, int> PlaceRayMask =
            AccessTools.FieldRefAccess<Player, int>("m_placeRayMask");
        private static readonly AccessTools.FieldRef<Player, int> PlaceWaterRayMask =
            AccessTools.FieldRefAccess<Player, int>("m_placeWaterRayMask");

        public static float MaxDistance
        {
            // Both factors have floors: with a maximum of 5 and a multiplier of 0.01, the
            // multiplier becomes 0.1, giving 0.5, which is then raised to 1.
            get { return Mathf.Max(1f, Plugin.FreeCamMaxDistance.Value * Mathf.Max(0.1f, Plugin.FreeCamRangeMultiplier.Value)); }
        }

        /// <summary>
        /// Returns 0 when there is no local player.
        /// </summary>
        public static float DistanceToPlayer()
        {
            Player player = Player.m_localPlayer;
            return player == null ? 0f : Vector3.Distance(Position, player.transform.position);
        }

        // CraftingStation keeps its instances in a static list; the field is read by name.
        private static List<CraftingStation> AllStations()
        {
            // The field is static, so GetValue is given null as its target.
            return (List<CraftingStation>)AccessTools.Field(typeof(CraftingStation), "m_allStations")
                .GetValue(null);
        }

        private static bool IsPlaced(CraftingStation station)
        {
            // Stations without a valid ZNetView are ignored.
            if (station == null) return false;
            ZNetView nview = station.GetComponent<ZNetView>();
            return nview != null && nview.IsValid();
        }

        /// <summary>
        /// A blank configured name means no station is required. Otherwise a placed station whose
        /// m_name equals the trimmed name must be within the larger of the configured range and the
        /// station's own build range; for example, with 10 configured and a station range of 20,
        /// anything within 20 counts.
        /// </summary>
        public static bool HasStation(Player player)
        {
            string name = Plugin.FreeCamStationName.Value;
            if (string.IsNullOrWhiteSpace(name)) return true;

            name = name.Trim();
            Vector3 pos = player.transform.position;
            float range = Plugin.FreeCamStationRange.Value;
            foreach (CraftingStation station in AllStations())
            {
                if (!IsPlaced(station) || station.m_name != name) continue;
                if (Vector3.Distance(station.transform.position, pos) <= Mathf.Max(range, station.m_rangeBuild))
                    return true;
            }
            return false;
        }

        private static float NearestStationDistance(Player player)
        {
            string name = (Plugin.FreeCamStationName.Value ?? "").Trim();
            Vector3 pos = player.transform.position;
            float best = -1f;
            foreach (CraftingStation station in AllStations())
            {
                if (!IsPlaced(station) || station.m_name != name) continue;
                float d = Vector3.Distance(station.transform.position, pos);
                if (best < 0f || d < best) best = d;
            }
            return best;
        }

        // Why the camera won't turn on. null when it may turn on; "" when there is nothing to say.
        private static string Requirement(Player player)
        {
            if (Plugin.FreeCamRequireWorkbench.Value && !HasStation(player))
                return Plugin.TextWorkbench.Value;
            int minComfort = Plugin.FreeCamMinComfort.Value;
            if (minComfort > 0 && SE_Rested.CalculateComfortLevel(player) < minComfort)
                return "";
            return null;
        }

        /// <summary>
        /// When already on, the call only turns the camera off; otherwise the requirements and
        /// GameCamera.instance must pass before any state changes.
        /// </summary>
        public static void Toggle(Player player)
        {
            if (Active)
            {
                Stop();
                Plugin.Log.LogInfo("[free camera] turned off with the key");
                return;
            }
            string blocked = Requirement(player);
            if (blocked != null)
            {
                Plugin.Log.LogInfo("[free camera] not turned on: " + blocked);
                if (blocked.Length > 0) Patches.Say(player, blocked);
                return;
            }
            GameCamera cam = GameCamera.instance;
            if (cam == null)
            {
                Plugin.Log.LogWarning("[free camera] not turned on: GameCamera.instance is null");
                return;
            }
            Position = cam.transform.position;
            Vector3 euler = cam.transform.rotation.eulerAngles;
            _yaw = euler.y;
            // Euler x lies in 0..360; values above 180 become negative so the -89..89 pitch clamp
            // works, for example 350 becomes -10.
            _pitch = euler.x > 180f ? euler.x - 360f : euler.x;
            CollectLights(player);
            // Recording the player position now makes the first frame's follow step zero; the
            // first station check waits 0.5 s.
            _lastPlayerPosition = player.transform.position;
            _nextStationCheck = Time.unscaledTime + 0.5f;
            Active = true;
            _loggedFrame = false;
            Plugin.Log.LogInfo("[free camera] activada en " + Position.ToString("0.0")
                + " (player at " + player.transform.position.ToString("0.0") + ")");
        }

        public static void Stop()
        {
            // Safe to call repeatedly; a second call does nothing.
            if (!Active) return;
            Active = false;
            RestoreLights();
        }

        public static void HandleKey(Player player, bool takeInput)
        {
            // The key is ignored when input is not taken or a UI blocks it.
            if (!takeInput || Patches.UiBlocksInput()) return;
            if (!Patches.Pressed(Plugin.FreeCamKey.Value)) return;
            Plugin.Log.LogInfo("[free camera] key pressed (active=" + Active
                + ", build tool=" + player.InPlaceMode() + ")");
            // Turning on requires the placement tool, but turning off works in any mode.
            if (!Active && !player.InPlaceMode()) return;
            Toggle(player);
        }

        /// <summary>
        /// Returns true only when it has set the camera transform, which makes the prefix skip the
        /// game's update; false hands the camera back. A missing or dead player stops the mode,
        /// which also restores the lights.
        /// </summary>
        public static bool UpdateCamera(GameCamera camera, float dt)
        {
            if (!Active) return false;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead())
            {
                Stop();
                return false;
            }
            if (Plugin.FreeCamRequireWorkbench.Value && Time.unscaledTime >= _nextStationCheck)
            {
                // After the first 0.5 s, the station is checked every 0.25 s rather than every
                // frame.
                _nextStationCheck = Time.unscaledTime + 0.25f;
                if (!HasStation(player))
                {
                    Stop();
                    Plugin.Log.LogInfo("[free camera] turned off: out of workbench range");
                    return false;
                }
            }
            // The player may have teleported (ctrl+T, boss portal, food, ...):
            // we move the camera along with them, the distance limit stays with the player.
            Vector3 playerPos = player.transform.position;
            // Applied before movement and the clamp, so the camera keeps its offset from the
            // player after a jump.
            Position += playerPos - _lastPlayerPosition;
            _lastPlayerPosition = playerPos;

            // While on a ship the game uses the W-S-A-D keys to steer (m_moveDir is zeroed out);
            // the camera ignores them, otherwise the same keys would move both the ship and the camera.
            bool onShip = player.GetControlledShip() != null;
            // With a UI open, look and movement are skipped, but the clamp, transform and lights
            // still update.
            bool blocked = Patches.UiBlocksInput();

            if (!blocked && ZInput.IsMouseActive())
            {
                Vector2 delta = ZInput.GetMouseDelta() * PlayerController.m_mouseSens;
                if (PlayerController.m_invertMouse) delta.y *= -1f;
                _yaw += delta.x;
                // Clamping pitch just short of ±90 keeps the view from flipping over the top.
                _pitch = Mathf.Clamp(_pitch - delta.y, -89f, 89f);
            }
            Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);

            Vector3 local = Vector3.zero;
            if (!blocked)
            {
                if (!onShip)
                {
                    // The game's axes: forward = +Z, right = +X.
                    if (ZInput.GetButton("Forward")) local += Vector3.forward;
                    if (ZInput.GetButton("Backward")) local -= Vector3.forward;
                    if (ZInput.GetButton("Right")) local += Vector3.right;
                    if (ZInput.GetButton("Left")) local -= Vector3.right;
                }
                // Movement is rotated by the full view rotation, so looking down while holding
                // forward also moves down; the up and down keys add world-space vertical movement.
                Vector3 move = rotation * local;
                if (Patches.KeyHeld(Plugin.FreeCamUpKey.Value.MainKey)) move += Vector3.up;
                if (Patches.KeyHeld(Plugin.FreeCamDownKey.Value.MainKey)) move -= Vector3.up;
                // Normalised only above length 1, so combined keys are not faster; forward, right
                // and up together have length √3 and become 1.
                if (move.sqrMagnitude > 1f) move.Normalize();

                float speed = Plugin.FreeCamSpeed.Value
                    * (Patches.KeyHeld(Plugin.FreeCamFastKey.Value.MainKey) ? Plugin.FreeCamFastMultiplier.Value : 1f);
                // Scaled by dt: speed 10 with a fast multiplier of 3 at dt 0.02 moves 0.6 units
                // this frame.
                Vector3 step = move * speed * dt;
                Position = Plugin.FreeCamCollide.Value ? Collide(Position, step) : Position + step;
            }

            Vector3 playerAnchor = player.transform.position;
            Vector3 offset = Position - playerAnchor;
            float maxDistance = MaxDistance;
            // Pulls the camera back along the same direction: with a maximum of 10 and an offset
            // of 12, it ends up 10 from the player.
            if (offset.magnitude > maxDistance)
                Position = playerAnchor + offset.normalized * maxDistance;

            if (!_loggedFrame)
            {
                _loggedFrame = true;
                Plugin.Log.LogInfo("[free camera] first free camera frame (looking at "
                    + rotation.eulerAngles.ToString("0") + ")");
            }
            camera.transform.SetPositionAndRotation(Position, rotation);
            UpdateLights();
            return true;
        }

        /// <summary>
        /// -1 marks the mask as not yet built; it is computed on first use.
        /// </summary>
        private static int _collisionMask = -1;

        // Moves the camera up to distance `delta`, stopping before the first thing it hits.
        private static Vector3 Collide(Vector3 from, Vector3 delta)
        {
            // Steps that are too small to matter return the start unchanged.
            if (delta.sqrMagnitude < 1e-10f) return from;
            if (_collisionMask == -1)
                _collisionMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "vehicle", "viewblock");

            float radius = Mathf.Max(0.05f, Plugin.FreeCamCollisionRadius.Value);
            // If the sphere already overlaps geometry, the move is applied freely so the camera
            // can get out instead of staying stuck.
            if (Physics.CheckSphere(from, radius, _collisionMask, QueryTriggerInteraction.Ignore))
                return from + delta;

            Vector3 start = from;
            Vector3 remaining = delta;
            // Each hit advances to 0.01 short of the contact and projects what is left onto the
            // hit surface so the camera slides along it. Moving 1 unit toward a wall 0.5 away
            // advances 0.49 and slides the remaining 0.51 along the wall. Any movement left after
            // three hits is dropped.
            for (int i = 0; i < 3; i++)  // a few bounces along the walls
            {
                float distance = remaining.magnitude;
                if (distance < 1e-5f) break;
                Vector3 dir = remaining / distance;
                // Casting 0.01 past the step also catches surfaces that sit just beyond its end.
                if (Physics.SphereCast(start, radius, dir, out RaycastHit hit, distance + 0.01f,
                        _collisionMask, QueryTriggerInteraction.Ignore))
                {
                    float len = Mathf.Max(0f, hit.distance - 0.01f);
                    start += dir * len;
                    remaining = Vector3.ProjectOnPlane(remaining - dir * len, hit.normal);
                }
                else
                {
                    start += remaining;
                    break;
                }
            }
            return start;
        }

        // Equivalent to the one in Player.UpdatePlacement: ray from the camera instead of the player's chest.
        public static bool RayTest(Player player, bool water,
            out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap, out Collider waterSurface)
        {
            point = Vector3.zero;
            normal = Vector3.zero;
            piece = null;
            heightmap = null;
            waterSurface = null;

            Transform cam = GameCamera.instance.transform;
            int mask = water ? PlaceWaterRayMask(player) : PlaceRayMask(player);
            if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, mask))
                return false;

            // The reach is the player's placement distance plus the ghost piece's extra distance,
            // measured from the camera rather than from the player.
            float limit = player.m_maxPlaceDistance;
            GameObject ghost = Patches.GhostRef(player);
            if (ghost != null)
            {
                Piece ghostPiece = ghost.GetComponent<Piece>();
                if (ghostPiece != null) limit += ghostPiece.m_extraPlacementDistance;
            }
            // Hits on objects with a rigidbody, or at or beyond the reach, count as no hit.
            if (hit.collider == null || hit.collider.attachedRigidbody != null
                || Vector3.Distance(cam.position, hit.point) >= limit)
                return false;

            point = hit.point;
            normal = hit.normal;
            piece = hit.collider.GetComponentInParent<Piece>();
            heightmap = hit.collider.GetComponent<Heightmap>();
            waterSurface = hit.collider.gameObject.layer == LayerMask.NameToLayer("Water") ? hit.collider : null;
            return true;
        }

        // Player character light (the Dvergr circlet).
        private struct LightState
        {
            public Light Light;
            public Transform Transform;
            public Vector3 LocalPosition;
            public float Range;
            public float Intensity;
        }

        private static readonly List<LightState> Lights = new List<LightState>();

        /// <summary>
        /// The list is cleared first; with the option off it stays empty, so updating and restoring
        /// do nothing. Inactive children are included.
        /// </summary>
        private static void CollectLights(Player player)
        {
            Lights.Clear();
            if (!Plugin.FreeCamCircletLight.Value) return;
            foreach (Light light in player.GetComponentsInChildren<Light>(true))
            {
                if (!IsCircletPart(light.transform, player.transform)) continue;
                Lights.Add(new LightState
                {
                    Light = light,
                    Transform = light.transform,
                    LocalPosition = light.transform.localPosition,
                    Range = light.range,
                    Intensity = light.intensity,
                });
            }
        }

        // Any object on the path from the light up to the player that has
        // "dverger"/"dvergr"/"circlet" in its name counts as the circlet.
        private static bool IsCircletPart(Transform part, Transform root)
        {
            // The walk stops before the root, so only the light and its ancestors below the player
            // are tested, never the player object itself.
            for (Transform t = part; t != null && t != root; t = t.parent)
            {
                string name = t.name.ToLowerInvariant();
                if (name.Contains("dverger") || name.Contains("dvergr") || name.Contains("circlet"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Moves each collected light to the camera position; range and intensity are overridden
        /// only when their settings are above 0, otherwise the originals stay.
        /// </summary>
        private static void UpdateLights()
        {
            for (int i = 0; i < Lights.Count; i++)
            {
                LightState state = Lights[i];
                // Skips lights whose objects have been destroyed since collection.
                if (state.Transform == null || state.Light == null) continue;
                state.Transform.position = Position;
                if (Plugin.FreeCamCircletRange.Value > 0f) state.Light.range = Plugin.FreeCamCircletRange.Value;
                if (Plugin.FreeCamCircletIntensity.Value > 0f) state.Light.intensity = Plugin.FreeCamCircletIntensity.Value;
            }
        }

        private static void RestoreLights()
        {
            for (int i = 0; i < Lights.Count; i++)
            {
                LightState state = Lights[i];
                if (state.Transform == null || state.Light == null) continue;
                state.Transform.localPosition = state.LocalPosition;
                state.Light.range = state.Range;
                state.Light.intensity = state.Intensity;
            }
            // Cleared so the next Toggle collects again from scratch.
            Lights.Clear();
        }
    }

    // GameCamera.UpdateCamera rebuilds the camera's transform from the player every frame.
    // Prefix + skipping the original: the free position is set instead.
    [HarmonyPatch(typeof(GameCamera), "UpdateCamera", typeof(float))]
    internal static class FreeCamCameraPatch
    {
        private static bool Prefix(GameCamera __instance, float dt)
        {
            // Returning false skips the game's own update for frames that FreeCam has already
            // handled.
            return !FreeCam.UpdateCamera(__instance, dt);
        }
    }

    // Keep the mouse with the camera instead of rotating the player.
    [HarmonyPatch(typeof(Player), "SetMouseLook", typeof(Vector2))]
    internal static class FreeCamMouseLookPatch
    {
        private static bool Prefix()
        {
            return !FreeCam.Active;
        }
    }

    // The player stays still: no keyboard movement, jump, crouch, run or dodge.
    // On a ship the keys are left alone so they still steer it.
    [HarmonyPatch(typeof(Player), "SetControls", typeof(Vector3), typeof(bool), typeof(bool), typeof(bool),
        typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool))]
    internal static class FreeCamControlsPatch
    {
        /// <summary>
        /// Harmony binds prefix parameters by name, so only these six of the method's arguments are
        /// taken, and changing them by ref changes what the game receives.
        /// </summary>
        private static void Prefix(Player __instance, ref Vector3 movedir,
            ref bool jump, ref bool crouch, ref bool run, ref bool autoRun, ref bool dodge)
        {
            if (!FreeCam.Active) return;
            if (__instance.GetControlledShip() != null) return;
            movedir = Vector3.zero;
            jump = false;
            crouch = false;
            run = false;
            autoRun = false;
            dodge = false;
        }
    }
}
