using System;
using System.Collections.Generic;
using System.IO;
using Example;
using LanreDor;
using UnityEngine;
using Xunit;

// The plug-in is loaded and patched once per process and its state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalveLor.Tests
{
    /// <summary>
    /// The one world of the test run, started as the example starts it, on a config folder that
    /// holds an earlier file. Every test begins from Reset.
    /// </summary>
    internal static class Game
    {
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "talvelor-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ConfigPath = Path.Combine(ConfigDir, "mivorio.buildgizmo.cfg");
        public static readonly string HiddenPath = Path.Combine(Path.GetTempPath(), "talvelor_hidden.cfg");
        public static readonly bool HiddenExisted = File.Exists(HiddenPath);
        public static readonly string StartLog;
        public static readonly Host Host;
        private static HashSet<Piece> _startPieces;

        static Game()
        {
            Directory.CreateDirectory(ConfigDir);
            // A value of a visible setting, and a key that is no longer bound.
            File.WriteAllText(ConfigPath, "[UI]\nGizmoOpacity = 0.6\n\n[Keys]\nOldKey = F5\n");
            TextWriter console = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                Host = new Host(World.Start(ConfigDir));
            }
            finally
            {
                System.Console.SetOut(console);
            }
            StartLog = log.ToString();
        }

        public static World World => Host.World;
        public static Player Player => World.Player;
        public static GameObject Ghost => Patches.GhostRef(Player);

        public static void Do(params string[] lines)
        {
            foreach (string line in lines) Host.Do(line);
        }

        /// <summary>Back to the start: keys up, English, the hammer put away and taken out, the world as built.</summary>
        public static void Reset()
        {
            Do("wait 1");
            Menu.m_visible = false;
            Localization.instance.SetLanguage("English");
            Do("unequip");
            _startPieces ??= new HashSet<Piece>(Resources.FindObjectsOfTypeAll<Piece>());
            foreach (Piece piece in Resources.FindObjectsOfTypeAll<Piece>())
                if (!_startPieces.Contains(piece)) UnityEngine.Object.Destroy(piece.gameObject);
            World.Damaged[0].m_currentHealth = 400f;
            World.Damaged[1].m_currentHealth = 700f;
            Player.transform.position = Vector3.zero;
            Player.SetLook(0f, World.StartPitch);
            Patches.PlaceRotationRef(Player) = 0;
            RotState.Local = Plugin.LocalFrameMode.Value;
            RotState.Rot = Quaternion.identity;
            Plugin.SnapDivisions.Value = 16;
            Do("equip", "select wall", "wait 0.5s");
        }
    }
}
