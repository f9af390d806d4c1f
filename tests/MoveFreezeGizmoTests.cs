/*
 * Checks how the move keys and wheel shift the ghost, how freeze pins it, and how the gizmo rings
 * and move line follow and show focus. Each test starts from Game.Reset and reads positions
 * through the ghost helper with a 2 mm tolerance. The Host.Gizmo string names the visible rings
 * with their opacity and size, or "off".
 */
using Example;
using LanreDor;
using UnityEngine;
using Xunit;

namespace TalveLor.Tests
{
    /// <summary>Moving with keys and wheel, freeze and the gizmo.</summary>
    public class MoveFreezeGizmoTests
    {
        public MoveFreezeGizmoTests() => Game.Reset();

        private static Vector3 GhostPosition => Game.Ghost.transform.position;

        private static void AssertNear(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) < 0.002f, "at " + actual.ToString("0.000") + ", expected " + expected.ToString("0.000"));

        [Fact]
        public void MoveKeysWithTheWheelMoveTheGhostAlongItsTurnedAxes()
        {
            // The setup leaves the ghost's axes turned 45° about y, so its forward and right are
            // the turned ones built below.
            Game.Do("Shift+R", "wait 2", "wheel:2", "wait 1", "wheel:2", "wait 0.5s");
            Vector3 start = GhostPosition;
            Vector3 forward = Quaternion.Euler(0f, 45f, 0f) * Vector3.forward, right = Quaternion.Euler(0f, 45f, 0f) * Vector3.right;
            // X with one wheel step moves 0.1 along the turned forward; with Shift a step is 1.0,
            // so −1 takes 0.1 to −0.9.
            Game.Do("X wheel:1", "X", "wait 1");
            AssertNear(start + forward * 0.1f, GhostPosition);
            Game.Do("X+Shift wheel:-1", "X", "wait 1");
            AssertNear(start - forward * 0.9f, GhostPosition);
            // Alt makes the step fine, 0.01, here along the turned right; V moves 0.1 up, which a
            // turn about y leaves as world up.
            Game.Do("C+Alt wheel:1", "C", "wait 1");
            AssertNear(start - forward * 0.9f + right * 0.01f, GhostPosition);
            Game.Do("V wheel:1", "V", "wait 1");
            Vector3 moved = start - forward * 0.9f + right * 0.01f + Vector3.up * 0.1f;
            AssertNear(moved, GhostPosition);

            // While a move key is held the game's buttons Sit, ToggleWalk, AutoPickup, OpenRadial
            // and OpenEmote read as not pressed.
            string[] buttons = { "Sit", "ToggleWalk", "AutoPickup", "OpenRadial", "OpenEmote" };
            // Holding all move keys must hide the five game buttons; once only G is down,
            // OpenRadial reads pressed again.
            Game.Do("X+C+V+G+T");
            Assert.Empty(System.Array.FindAll(buttons, ZInput.GetButton));
            Game.Do("wait 0.5s", "G");
            Assert.True(ZInput.GetButton("OpenRadial"));

            // Placing keeps the offset; Ctrl+V and a new piece reset it.
            Vector3 offset = OffsetState.LocalOffset;
            Game.Do("wait 1", "Click", "wait 1");
            Assert.Equal(1, Game.Host.Placed());
            AssertNear(moved, Game.Player.GetHoveringPiece().transform.position);
            Assert.Equal(offset, OffsetState.LocalOffset);
            Game.Do("Ctrl+V", "wait 1");
            Assert.Equal(Vector3.zero, OffsetState.LocalOffset);
            // Changing the piece and back clears an offset just given.
            Game.Do("X wheel:1", "wait 1", "select repair", "select wall", "wait 1");
            Assert.Equal(Vector3.zero, OffsetState.LocalOffset);
        }

        [Fact]
        public void MovingStopsAtThePlaceDistanceAndFineWinsOverLarge()
        {
            Game.Do("Shift+R", "wait 2", "wait 0.5s");
            Vector3 start = GhostPosition;
            // With both Shift and Alt held, the fine 0.01 step is used, not the large one.
            Game.Do("X+Shift+Alt wheel:1", "wait 1");
            AssertNear(start + Vector3.forward * 0.01f, GhostPosition);
            // Twelve large steps would pass 12 units, but the ghost stays at the place distance
            // plus 1.5 from the eye.
            for (int i = 0; i < 6; i++) Game.Do("X+Shift wheel:2", "wait 1");
            Assert.Equal(Game.Player.m_maxPlaceDistance + 1.5f, Vector3.Distance(Game.Player.GetEyePoint(), GhostPosition), 3);
        }

        [Fact]
        public void FreezeHoldsTheGhostWhereItWasAimed()
        {
            Game.Do("Shift+R", "wait 2", "F1", "wait 1");
            Vector3 frozen = GhostPosition;
            // While frozen, turning the view leaves the ghost in place.
            Game.Do("turn 40 30", "wait 1");
            AssertNear(frozen, GhostPosition);
            // Still frozen, a wheel step turns it 11.25° and a move key shifts it 0.1 along its
            // own forward.
            Game.Do("wheel:1", "wait 1", "X wheel:1", "X", "wait 1");
            Assert.Equal(11.25f, Game.Ghost.transform.eulerAngles.y, 2);
            AssertNear(frozen + Game.Ghost.transform.rotation * Vector3.forward * 0.1f, GhostPosition);
            Game.Do("F1", "wait 1");
            Assert.False(FreezeState.Frozen);
            // Unfreezing sends the ghost back to the current aim, more than a metre away.
            Assert.True(Vector3.Distance(frozen, GhostPosition) > 1f);
            Game.Do("F1", "wait 1", "unequip", "equip", "wait 1");
            Assert.False(FreezeState.Frozen);
        }

        [Fact]
        public void FreezeNeedsAHitAndAFrozenPointOutOfReachIsNoHit()
        {
            // Aiming with no hit: F1 does not freeze and the ghost stays hidden.
            Game.Do("Shift+R", "wait 2", "turn 0 -60", "wait 1", "F1", "wait 1");
            Assert.False(FreezeState.Frozen);
            Assert.Null(Game.Ghost.activeSelf ? Game.Ghost : null);
            Game.Do("turn 0 35", "wait 1", "F1", "wait 1");
            Assert.True(FreezeState.Frozen);
            // Eight units back puts the frozen point out of reach and hides the ghost; five units
            // back brings it in again.
            Game.Do("move 0 0 -8", "wait 1");
            Assert.False(Game.Ghost.activeSelf);
            Game.Do("move 0 0 -5", "wait 1");
            Assert.True(Game.Ghost.activeSelf);
        }

        [Fact]
        public void GizmoRingsFollowTheGhostWithTheirColoursSizeAndFocus()
        {
            Assert.Equal("off", Host.Gizmo());
            Game.Do("Shift+R", "wait 2");
            GameObject root = GameObject.Find("LanreDor");
            // The length of (1, 1, 0.1) is about 1.418, inside the 0.75 to 6 clamp, times the size
            // multiplier.
            float size = Mathf.Clamp(new Vector3(1f, 1f, 0.1f).magnitude, 0.75f, 6f) * Plugin.GizmoSizeMultiplier.Value;
            // The scale grows toward its target, short of it at first and there after a second.
            Assert.True(root.transform.localScale.x < size);
            Game.Do("wait 1s");
            Assert.Equal(size, root.transform.localScale.x, 3);
            float opacity = Plugin.GizmoOpacity.Value;
            Assert.Equal($"RingX({opacity:0.00}),RingY({opacity:0.00}),RingZ({opacity:0.00}) size={size:0.00}", Host.Gizmo());
            Color x = Ring("RingX").color;
            Assert.True(x.r == 1f && x.g == 0f && x.b == 0f);
            Assert.Equal(1f, Ring("RingZ").color.b);
            // The rings sit on the piece's centre, half way up the wall.
            AssertNear(Game.Ghost.transform.position + Game.Ghost.transform.rotation * Vector3.up, root.transform.position);

            // With Ctrl only the X ring shows, brighter: opacity × 1.6 capped at 1, so 0.6 gives
            // 0.96.
            Game.Do("Ctrl");
            Assert.Equal($"RingX({Mathf.Min(1f, opacity * 1.6f):0.00}) size={size:0.00}", Host.Gizmo());
            // A wheel step shows the Y ring alone, turned; 1.5 s later the display is back to X
            // and the Y ring again matches the axes frame within 0.1°.
            Game.Do("wait 1s", "wheel:1", "wait 1");
            Assert.StartsWith("RingY(", Host.Gizmo());
            Quaternion spun = GameObject.Find("RingY").transform.rotation;
            Assert.True(Quaternion.Angle(Quaternion.identity, spun) > 1f);
            Game.Do("wait 1.5s");
            Assert.StartsWith("RingX(", Host.Gizmo());
            Assert.True(Quaternion.Angle(RotState.AxesFrame, GameObject.Find("RingY").transform.rotation) < 0.1f,
                "ring at " + GameObject.Find("RingY").transform.rotation.eulerAngles + ", frame " + RotState.AxesFrame.eulerAngles);

            // C shows the first move line with a built mesh, at world scale 1 whatever the gizmo's
            // scale.
            Game.Do("C");
            Assert.StartsWith("MoveLine1(", Host.Gizmo());
            Assert.True(GameObject.Find("MoveLine1").GetComponent<MeshFilter>().sharedMesh.vertices.Count > 0);
            // The line keeps its own size whatever the gizmo's scale.
            Assert.Equal(1f, GameObject.Find("MoveLine1").transform.lossyScale.x, 3);
            Game.Do("wait 1", "unequip");
            Assert.Equal("off", Host.Gizmo());
        }

        /// <summary>
        /// Reads the ring's shared material, whose colour tells the axis.
        /// </summary>
        private static Material Ring(string name) => GameObject.Find(name).GetComponent<MeshRenderer>().sharedMaterial;
    }
}
