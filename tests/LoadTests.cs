/*
 * Checks the settings file written at load and the delayed save of changes, then how setting
 * descriptions follow the game's language. The file checks rest on the start log and the earlier
 * file that Game writes before starting the world.
 */
using System.IO;
using BepInEx.Configuration;
using LanreDor;
using UnityEngine;
using Xunit;

namespace TalveLor.Tests
{
    /// <summary>The load and the settings file.</summary>
    public class LoadTests
    {
        public LoadTests() => Game.Reset();

        [Fact]
        public void LoadWritesTheVisibleFileAndSavesChangesOnceAfterASecond()
        {
            // The start log holds the console output captured while Game started the world.
            Assert.Contains("TalveLor 0.1.0 loaded.", Game.StartLog);
            string file = File.ReadAllText(Game.ConfigPath);
            foreach (string section in new[] { "[Keys]", "[UI]", "[Move]", "[MoveLine]", "[Camara libre]", "[Reparacion]" })
                Assert.Contains(section, file);
            // The earlier file's value survives, while its key that is no longer bound is dropped.
            Assert.Contains("GizmoOpacity = 0.6", file);
            Assert.Contains("RotationModeKey = R + LeftShift", file);
            Assert.Contains("## Hold this key and use the mouse wheel to rotate on the X axis (red circle).", file);
            Assert.DoesNotContain("OldKey", file);
            // The leading line break matches only a line that starts with the key, so a
            // description that names it does not count.
            Assert.DoesNotContain("\nSnapDivisions =", file);
            Assert.DoesNotContain("DeactivateOnHammerUnequip", file);
            Assert.DoesNotContain("Panel", file);
            if (!Game.HiddenExisted) Assert.False(File.Exists(Game.HiddenPath));

            // Two changes in a row: 0.9 s later nothing is written yet, and by 1.1 s the file
            // holds the last value, 1.25.
            Game.Do("set UI|GizmoSizeMultiplier=1.5", "set UI|GizmoSizeMultiplier=1.25");
            Game.Do("wait 0.9s");
            Assert.DoesNotContain("GizmoSizeMultiplier = 1.25", File.ReadAllText(Game.ConfigPath));
            Game.Do("wait 0.2s");
            Assert.Contains("GizmoSizeMultiplier = 1.25", File.ReadAllText(Game.ConfigPath));
            // With no change pending, a deleted file is not written again in the next two seconds.
            File.Delete(Game.ConfigPath);
            Game.Do("wait 2s");
            Assert.False(File.Exists(Game.ConfigPath));

            // A change in the last second is written on quit.
            Game.Do("set UI|GizmoSizeMultiplier=1.244836");
            Application.Quit();
            Assert.Contains("GizmoSizeMultiplier = 1.244836", File.ReadAllText(Game.ConfigPath));
        }

        [Fact]
        public void DescriptionsStaySpanishInASpanishGame()
        {
            string path = Path.Combine(Game.ConfigDir, "descriptions.cfg");
            // A separate file, kept out of the game's, with a description that is already Spanish.
            var config = new ConfigFile(path, false);
            ConfigEntry<bool> entry = config.Bind("UI", "ShowGizmo", true, "Muestra los circulos.");
            Localization.instance.SetLanguage("Spanish");
            Game.Do("wait 1");
            LocConfig.Apply(config);
            Assert.Equal("Muestra los circulos.", entry.Description.Description);
            Localization.instance.SetLanguage("English");
            Game.Do("wait 1");
            LocConfig.Apply(config);
            Assert.Equal("Shows the three rotation circles around the piece while building.", entry.Description.Description);
        }
    }
}
