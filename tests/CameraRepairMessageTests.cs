/*
 * Drives the shared game through Game.Do scripts and checks the free camera, area repair and
 * floating message by camera positions, piece health and HUD text. Each test starts from
 * Game.Reset, and small helpers read the camera, the floating text and the zone's global keys.
 * Tests that change lasting state (global keys, the no-placement-cost flag, the floating-message
 * setting, a ward) undo it in finally blocks, because the world outlives each test.
 */
using System.Collections.Generic;
using Example;
using HarmonyLib;
using LanreDor;
using TMPro;
using UnityEngine;
using Xunit;

namespace TalveLor.Tests
{
    /// <summary>The free camera, area repair and the floating message.</summary>
    public class CameraRepairMessageTests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so Reset runs before each test and the
        /// player is back at the origin with the hammer and the wall selected.
        /// </summary>
        public CameraRepairMessageTests() => Game.Reset();

        private static Vector3 Camera => GameCamera.instance.transform.position;

        private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
            Assert.True(Vector3.Distance(expected, actual) < tolerance, "at " + actual.ToString("0.000") + ", expected " + expected.ToString("0.000"));

        [Fact]
        public void FreeCameraFliesFromTheEyesWhileTheCharacterStaysStill()
        {
            Game.Do("turn 0 0", "B", "wait 1");
            Assert.True(FreeCam.Active);
            AssertNear(new Vector3(0f, 1.6f, 0f), Camera);
            // Holding W for 0.7 s moves 8.4 along z, a flying speed of 12 units a second from the
            // eye point at z 0.
            Game.Do("W for:0.7s", "wait 1");
            AssertNear(new Vector3(0f, 1.6f, 8.4f), Camera);
            // After turning to face +x, Shift triples the speed: 0.5 s at 36 a second gives x 18.
            // At 12 a second up and down, 0.3 s of Space and 0.1 s of Ctrl give 3.6 − 1.2 = 2.4,
            // taking y from 1.6 to 4. z keeps its 8.4.
            Game.Do("mouse:90,0", "W+Shift for:0.5s", "Space for:0.3s", "Ctrl for:0.1s", "wait 1");
            AssertNear(new Vector3(18f, 4f, 8.4f), Camera);
            // The body keeps its place and heading while the camera flies.
            Assert.Equal(Vector3.zero, Game.Player.transform.position);
            Assert.Equal(0f, Game.Player.transform.eulerAngles.y);
            // The circlet light follows the camera and gets its place back after.
            AssertNear(Camera, Game.World.Circlet.transform.position);

            // The ghost is aimed along the camera's ray and placed there.
            Game.Do("mouse:-90,-40", "wait 1");
            // Follows the camera's forward ray to the ground at y 0: the distance along it is the
            // height over −forward.y, which is positive only while the camera looks down.
            Vector3 aimed = Camera + GameCamera.instance.transform.forward * ((Camera.y) / GameCamera.instance.transform.forward.y * -1f);
            AssertNear(new Vector3(aimed.x, 0f, aimed.z), Game.Ghost.transform.position, 0.05f);
            // Placing still works from the free camera, at the ghost's place on the ray.
            Game.Do("Click", "wait 1");
            Assert.Equal(1, Game.Host.Placed());

            Game.Do("B", "wait 1");
            Assert.False(FreeCam.Active);
            AssertNear(new Vector3(0f, 1.6f, 0f), Camera);
            // With the free camera off, the circlet is back at its spot on the head, 0.2 above and
            // 0.1 ahead of the eye point.
            AssertNear(new Vector3(0f, 1.8f, 0.1f), Game.World.Circlet.transform.position);
        }

        [Fact]
        public void FreeCameraNeedsTheWorkbenchNearAndTurnsOffOutOfItsRange()
        {
            // At z 24 the toggle is refused with the floating message, at z 22 it is accepted, so
            // the workbench range edge lies between the two.
            Game.Do("move 0 0 24", "B", "wait 1");
            Assert.False(FreeCam.Active);
            Assert.Equal("Workbench Required", FloatingText());
            Game.Do("move 0 0 22", "B", "wait 1");
            Assert.True(FreeCam.Active);
            // Leaving the range turns an active free camera off within half a second, with no key
            // pressed.
            Game.Do("move 0 0 24", "wait 0.5s");
            Assert.False(FreeCam.Active);
            Game.Do("move 0 0 0", "B", "wait 1");
            // Health reaches zero for a full second and is restored before the check, so the
            // camera must have been turned off by the death itself.
            Game.Player.m_health = 0f;
            Game.Do("wait 1");
            Game.Player.m_health = 100f;
            Assert.False(FreeCam.Active);
        }

        [Fact]
        public void FreeCameraStopsAtCollidersAndAtItsMaxDistance()
        {
            // Straight at a wall: the camera stops its radius (and 1 cm) short of it.
            Wall(new Vector3(0f, 0f, 5f));
            // Facing +z toward the wall at z 5 and flying for a second would pass 12 units, but
            // the camera stops in front of the face, at 4.89 less the configured collision radius,
            // checked to 2 mm.
            Game.Do("turn 0 0", "B", "wait 1", "W for:1s", "wait 1");
            AssertNear(new Vector3(0f, 1.6f, 4.89f - Plugin.FreeCamCollisionRadius.Value), Camera, 0.002f);
            // Turned to face −z, away from the wall, 3 s at 36 a second would reach 108 units, so
            // the distance from the player is held at 60.
            Game.Do("B", "wait 1", "turn 180 -30", "B", "wait 1", "W+Shift for:3s", "wait 1");
            Assert.Equal(60f, Vector3.Distance(Camera, Game.Player.transform.position), 2);
        }

        [Fact]
        public void RepairingAPieceRepairsTheDamagedOnesAround()
        {
            // Reset leaves the two damaged pieces at 400 and 700; a single click of the repair
            // tool must bring both to 1000.
            Game.Do("select repair", "turn 33.69 0", "wait 1", "Click", "wait 1");
            Assert.Equal(1000f, Game.World.Damaged[0].m_currentHealth);
            Assert.Equal(1000f, Game.World.Damaged[1].m_currentHealth);
        }

        [Fact]
        public void AreaRepairSkipsPiecesFarWardedOrWithoutTheirStation()
        {
            // Each added wall starts at 100 health and must keep it: one placed at z 10.5, one at
            // x 10, one inside a ward and one tied to an absent forge.
            WearNTear far = Wall(new Vector3(4f, 0f, 10.5f));
            WearNTear chained = Wall(new Vector3(10f, 0f, 6f));
            WearNTear warded = Wall(new Vector3(4f, 0f, 3f));
            var ward = new GameObject("ward");
            ward.transform.position = new Vector3(4f, 0f, 2f);
            PrivateArea area = ward.AddComponent<PrivateArea>();
            // The ward at (4, 0, 2) with radius 1.5 covers the wall at (4, 0, 3), one unit away.
            area.m_radius = 1.5f;
            var forge = new GameObject("forge");
            // The forge object is inactive before its station is added, so the wall that needs it
            // has no working station.
            forge.SetActive(false);
            CraftingStation station = forge.AddComponent<CraftingStation>();
            station.m_name = "$piece_forge";
            WearNTear needsForge = Wall(new Vector3(2f, 0f, 6f));
            needsForge.GetComponent<Piece>().m_craftingStation = station;
            try
            {
                Game.Do("select repair", "turn 33.69 0", "wait 1", "Click", "wait 1");
                Assert.Equal(1000f, Game.World.Damaged[1].m_currentHealth);
                Assert.Equal(100f, far.m_currentHealth);
                Assert.Equal(100f, chained.m_currentHealth);
                Assert.Equal(100f, warded.m_currentHealth);
                Assert.Equal(100f, needsForge.m_currentHealth);

                // With free building, or a world without workbenches, the station is not needed.
                Game.World.Damaged[0].m_currentHealth = 1f;
                // The player's private flag is set through a field reference, which writes
                // straight into that player.
                AccessTools.FieldRefAccess<Player, bool>("m_noPlacementCost")(Game.Player) = true;
                Game.Do("Click", "wait 1");
                Assert.Equal(1000f, needsForge.m_currentHealth);
                AccessTools.FieldRefAccess<Player, bool>("m_noPlacementCost")(Game.Player) = false;
                Game.World.Damaged[0].m_currentHealth = needsForge.m_currentHealth = 1f;
                // The global key goes into the zone system's live set, so removing the workbench
                // need also has to leave the ward in force.
                GlobalKeys().Add(global::GlobalKeys.NoWorkbench);
                Game.Do("Click", "wait 1");
                Assert.Equal(1000f, needsForge.m_currentHealth);
                Assert.Equal(100f, warded.m_currentHealth);
            }
            finally
            {
                // Restored even when an assertion fails, so later tests keep workbench rules; the
                // added walls are new pieces and the next Reset destroys them.
                GlobalKeys().Clear();
                AccessTools.FieldRefAccess<Player, bool>("m_noPlacementCost")(Game.Player) = false;
                Object.Destroy(ward);
            }
        }

        [Fact]
        public void TheMessageShowsBesideTheCharacterAndFades()
        {
            Game.Do("move 0 0 30", "B", "wait 1");
            TextMeshProUGUI text = GameObject.Find("MivorioFloatingText").GetComponent<TextMeshProUGUI>();
            Assert.Equal("Workbench Required", text.text);
            // Fully opaque and yellow-orange: red 1, green above 0.8, blue below 0.2.
            Assert.Equal(1f, text.color.a);
            Assert.True(text.color.r == 1f && text.color.g > 0.8f && text.color.b < 0.2f);
            Assert.Same(GameObject.Find("Hud").transform, text.transform.parent);
            // A positive x on the rect puts the text to the right of the anchor, beside the
            // character rather than on it.
            Assert.True(((RectTransform)text.transform).anchoredPosition.x > 0f);
            // One second after showing plus 2.7 s, at 3.7 s, the text is about half faded; 0.3 s
            // later, at 4 s, its object is gone.
            Game.Do("wait 2.7s");
            Assert.InRange(text.color.a, 0.4f, 0.6f);
            Game.Do("wait 0.3s");
            Assert.Null(FloatingText());

            Localization.instance.SetLanguage("Spanish");
            Game.Do("B", "wait 1");
            Assert.Equal("Falta un banco de Trabajo", FloatingText());
            // The setting is a fixed value, so it is replaced as a whole and the old one is put
            // back in finally.
            Fixed<bool> floating = Plugin.FloatingMessages;
            Plugin.FloatingMessages = new Fixed<bool>(false);
            try
            {
                Game.Do("wait 1", "B", "wait 1");
                // With floating messages off, the same localized text goes to the game's top-left
                // message instead.
                Assert.Equal("Falta un banco de Trabajo", MessageHud.instance.m_lastTopLeft);
            }
            finally
            {
                Plugin.FloatingMessages = floating;
            }
        }

        /// <summary>
        /// Gives null when no floating text object exists, so a faded and removed message reads as
        /// null.
        /// </summary>
        private static string FloatingText() => GameObject.Find("MivorioFloatingText")?.GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// Reads the zone system's private key set by reflection; the set is a reference, so adding
        /// to or clearing it changes the game's own keys.
        /// </summary>
        private static HashSet<GlobalKeys> GlobalKeys() =>
            (HashSet<GlobalKeys>)AccessTools.Field(typeof(ZoneSystem), "m_globalKeys").GetValue(ZoneSystem.instance);

        /// <summary>A damaged wall put in the world, as built pieces are.</summary>
        private static WearNTear Wall(Vector3 position)
        {
            // A copy of the world's wall template, activated and set to 100 health, so it is both
            // damaged and in the world.
            GameObject wall = Object.Instantiate(Game.World.Wall, position, Quaternion.identity);
            wall.SetActive(true);
            WearNTear wear = wall.GetComponent<WearNTear>();
            wear.m_currentHealth = 100f;
            return wear;
        }
    }
}
