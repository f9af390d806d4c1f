/*
 * Checks advanced building's rotation. It covers Shift+R turning it on and off while keeping the
 * current turn, wheel turns about each axis, the reset, flip, copy, axes, precision and select
 * hotkeys, and the full reset when the hammer is put away. Each test starts from Game.Reset and
 * reads results from the ghost's transform and from static state on RotState, FreezeState, FreeCam
 * and OffsetState. AssertRotation compares by angle within 0.01° rather than by Euler values,
 * since one rotation can have several Euler forms.
 */
using LanreDor;
using UnityEngine;
using Xunit;

namespace TalveLor.Tests
{
    /// <summary>Advanced building on and off, free rotation with the wheel and the rotation hotkeys.</summary>
    public class RotationTests
    {
        public RotationTests() => Game.Reset();

        private static Quaternion GhostRotation => Game.Ghost.transform.rotation;

        private static void AssertRotation(Quaternion expected) =>
            Assert.True(Quaternion.Angle(expected, GhostRotation) < 0.01f, "ghost turned " + GhostRotation.eulerAngles + ", expected " + expected.eulerAngles);

        [Fact]
        public void ShiftRTurnsAdvancedBuildingOnAndOffCarryingTheStep()
        {
            // Two notches at the game's own 22.5° step give 45° about Y before advanced building
            // starts, and Shift+R keeps that turn.
            Game.Do("wheel:2", "wait 1");
            AssertRotation(Quaternion.Euler(0f, 45f, 0f));
            Game.Do("Shift+R", "wait 2");
            Assert.True(RotState.Active);
            Assert.True(Game.Player.InPlaceMode());
            Assert.NotEqual(0f, RotState.IntroY);
            AssertRotation(Quaternion.Euler(0f, 45f, 0f));
            // Two more notches inside advanced building at 11.25° add 22.5°, so leaving gives
            // 67.5°, which the game holds as its rotation index 3 at 22.5° per step.
            Game.Do("wheel:2", "wait 1", "F1", "wait 0.5s");
            Assert.True(FreezeState.Frozen);
            Game.Do("Shift+R", "wait 2");
            Assert.False(RotState.Active);
            Assert.False(FreezeState.Frozen);
            Assert.Equal(3, Patches.PlaceRotationRef(Game.Player));
            AssertRotation(Quaternion.Euler(0f, 67.5f, 0f));

            // A plain R hides the hand items when it is let go, not when it goes down.
            Game.Do("wait 0.5s", "R");
            Assert.True(Game.Player.InPlaceMode());
            Game.Do("wait 1", "wait 1");
            Assert.False(Game.Player.InPlaceMode());
        }

        [Fact]
        public void WheelTurnsAboutYWithCtrlAboutXWithAltAboutZ()
        {
            Game.Do("Shift+R", "wait 2", "wheel:1", "wait 1");
            // Ctrl and Alt turns are multiplied on the right, so with local axes they act about
            // the piece's own axes.
            Quaternion expected = Quaternion.AngleAxis(11.25f, Vector3.up);
            AssertRotation(expected);
            Game.Do("Ctrl wheel:1", "wait 1");
            expected *= Quaternion.AngleAxis(11.25f, Vector3.right);
            AssertRotation(expected);
            // A negative wheel count turns the other way, here -11.25° about Z.
            Game.Do("Alt wheel:-1", "wait 1");
            expected *= Quaternion.AngleAxis(-11.25f, Vector3.forward);
            AssertRotation(expected);

            // Ignored pieces and pieces that can't rotate keep the game's own step.
            Plugin.IgnorePrefabNameList.Value = " Wood_Wall ";
            try
            {
                Game.Do("wheel:1", "wait 1");
                AssertRotation(Quaternion.Euler(0f, 22.5f * Patches.PlaceRotationRef(Game.Player), 0f));
            }
            finally
            {
                Plugin.IgnorePrefabNameList.Value = "";
            }
            Game.Do("wait 1");
            // With the list empty again, free rotation shows and the ghost no longer equals the
            // game's index rotation.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 22.5f * Patches.PlaceRotationRef(Game.Player), 0f), GhostRotation) > 1f);
            // A piece with m_canRotate false also falls back to the game's index rotation.
            Game.Ghost.GetComponent<Piece>().m_canRotate = false;
            Game.Do("wait 1");
            AssertRotation(Quaternion.Euler(0f, 22.5f * Patches.PlaceRotationRef(Game.Player), 0f));
        }

        [Fact]
        public void GlobalAxesOrbitThePieceAboutTheAimedPoint()
        {
            Game.Do("Shift+R", "wait 2", "F3", "wait 1");
            Vector3 aim = Game.Ghost.transform.position;
            Game.Do("Ctrl wheel:2", "wait 1");
            // The centre is taken one unit up the piece's local Y; with global axes a 22.5° Ctrl
            // turn about world X swings that centre around the aimed point instead of turning in
            // place.
            Vector3 center = Game.Ghost.transform.position + GhostRotation * new Vector3(0f, 1f, 0f);
            Vector3 expected = Quaternion.AngleAxis(22.5f, Vector3.right) * new Vector3(0f, 1f, 0f);
            Assert.True(Vector3.Distance(expected, center - aim) < 0.001f, "centre at " + (center - aim));
            AssertRotation(Quaternion.AngleAxis(22.5f, Vector3.right));
        }

        [Fact]
        public void HotkeysResetFlipCopyToggleAxesChangePrecisionAndSelect()
        {
            // A wall turned 45° placed ahead: the eyes now aim at it.
            Game.Do("Shift+R", "wait 2", "wheel:2", "wait 1", "wheel:2", "wait 1", "Click", "wait 1");
            Quaternion placed = Quaternion.Euler(0f, 45f, 0f);
            Assert.Equal(placed.eulerAngles.y, Game.Player.GetHoveringPiece().transform.eulerAngles.y, 2);
            // V resets the ghost to identity, T copies the hovered wall's 45°, and Shift+T then
            // adds a 180° turn about Y after a 22.5° Alt turn.
            Game.Do("Ctrl wheel:1", "wait 0.5s", "V", "wait 1", "wait 1");
            AssertRotation(Quaternion.identity);
            Game.Do("T", "wait 1");
            AssertRotation(placed);
            Game.Do("Alt wheel:2", "wait 0.5s", "Shift+T", "wait 1");
            AssertRotation(placed * Quaternion.AngleAxis(22.5f, Vector3.forward) * Quaternion.AngleAxis(180f, Vector3.up));
            Game.Do("F3", "wait 1");
            Assert.False(RotState.Local);

            // F8 doubles the divisions and F7 halves them; from 32 (11.25°), five F8 presses would
            // pass 256 and eight F7 presses would pass 2, so both limits are held.
            for (int i = 0; i < 5; i++) Game.Do("F8", "wait 1");
            Assert.Equal(256, Plugin.SnapDivisions.Value);
            for (int i = 0; i < 8; i++) Game.Do("F7", "wait 1");
            Assert.Equal(2, Plugin.SnapDivisions.Value);

            // P takes the aimed piece, turned as it is, in either mode.
            Game.Do("select repair", "P", "wait 1");
            Assert.Equal("wood_wall", Game.Player.GetSelectedPiece().name);
            AssertRotation(placed);
            // After leaving advanced building, P sets the game's index instead, 2 being 45° at
            // 22.5° per step.
            Game.Do("Shift+R", "wait 0.5s", "select repair", "P", "wait 1");
            Assert.False(RotState.Active);
            Assert.Equal(2, Patches.PlaceRotationRef(Game.Player));
            AssertRotation(placed);
        }

        [Fact]
        public void AMoveKeyResetsTheRotationOnlyOnAShortTapWithoutTheWheel()
        {
            Game.Do("Shift+R", "wait 2", "wheel:1", "wait 1");
            // A 0.5s hold or a wheel turn while V is down keeps the turn; only the 0.3s tap resets
            // Y to 0.
            Game.Do("V for:0.5s", "wait 1");
            Assert.NotEqual(0f, RotState.Rot.eulerAngles.y);
            Game.Do("V wheel:1", "wait 1");
            Assert.NotEqual(0f, RotState.Rot.eulerAngles.y);
            Game.Do("V for:0.3s", "wait 1");
            Assert.Equal(0f, RotState.Rot.eulerAngles.y);
        }

        [Fact]
        public void ShiftTOnlyFlipsAndTOnlyCopies()
        {
            // This ends with a placed piece turned 22.5° about Z and the ghost reset, so Shift+T
            // alone must give only the flip and T alone only the copy.
            Game.Do("Shift+R", "wait 2", "Alt wheel:2", "wait 1", "Click", "wait 0.5s", "V", "wait 1", "wait 1");
            Game.Do("Shift+T", "wait 1");
            AssertRotation(Quaternion.AngleAxis(180f, Vector3.up));
            Game.Do("wait 0.5s", "T", "wait 1");
            AssertRotation(Quaternion.AngleAxis(22.5f, Vector3.forward));
        }

        [Fact]
        public void PuttingTheHammerAwayReturnsToTheStartingState()
        {
            // X with the wheel moves the offset, F1 freezes and B starts the free camera; unequip
            // and equip must clear all of them and turn the gizmo off.
            Game.Do("Shift+R", "wait 2", "X wheel:2", "wait 1", "F1", "wait 1", "B", "wait 1");
            Assert.True(RotState.Active && FreezeState.Frozen && FreeCam.Active && OffsetState.LocalOffset != Vector3.zero);
            Game.Do("unequip", "equip", "wait 1");
            Assert.False(RotState.Active);
            Assert.False(FreezeState.Frozen);
            Assert.False(FreeCam.Active);
            Assert.Equal(Vector3.zero, OffsetState.LocalOffset);
            Assert.Equal("off", Example.Host.Gizmo());
        }
    }
}
