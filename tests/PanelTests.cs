/*
 * Checks the text and placement of the key panels shown while the hammer is out. Each test drives
 * the game with input strings through Game.Do and reads the panel text back as one string from
 * Host.Panels. The constructor calls Game.Reset, so toggles, language and precision set by one
 * test don't carry into the next.
 */
using Example;
using UnityEngine;
using Xunit;

namespace TalveLor.Tests
{
    /// <summary>The key panels.</summary>
    public class PanelTests
    {
        public PanelTests() => Game.Reset();

        [Fact]
        public void PanelsShowTheKeysAndValuesWhileTheHammerIsOut()
        {
            // Before Shift+R only the short panel shows, with advanced building and free camera
            // both off.
            Assert.Equal("ADVANCED BUILDING [Shift] + [R] Advanced Building (off) [B] Free Camera (off)", Host.Panels());
            Game.Do("Shift+R", "wait 2");
            string on = Host.Panels();
            Assert.StartsWith("ADVANCED BUILDING [F1] Freeze Piece (off) [Shift] + [T] Flip Piece [B] Free Camera (off) | PIECE ROTATION ", on);
            Assert.Contains("{wheel} {icon 1} Rotate on Y 0° [Ctrl] + {wheel} {icon 0} Rotate on X 0°", on);
            Assert.Contains("[F3] Axes Local", on);
            Assert.Contains("[F8] / [F7] Rotation Precision: 11.25°", on);
            Assert.Contains("| PIECE POSITION [X] + {wheel} {icon 5} Forward / Back", on);
            Assert.Contains("[Shift] Large Step: 1 m [Alt] Fine Step: 0.01 m [Ctrl] + [V] Reset Position", on);
            Assert.EndsWith("| [Shift] + [R] Exit Advanced Building", on);

            // F3 switches the axes to global and F8 halves the precision from 11.25° to 5.625°, so
            // the one wheel notch after it turns Y by the new step.
            Game.Do("F3", "wait 1", "F8", "wheel:1", "wait 2");
            string changed = Host.Panels();
            Assert.Contains("[F3] Axes Global", changed);
            Assert.Contains("Rotation Precision: 5.625°", changed);
            Assert.Contains("Rotate on Y 5.625°", changed);

            // After a switch of language and a wait, the panels show translated labels with the
            // current values kept.
            Localization.instance.SetLanguage("Spanish");
            Game.Do("wait 1");
            string spanish = Host.Panels();
            Assert.Contains("ROTACIÓN DE PIEZAS", spanish);
            Assert.Contains("[F3] Ejes Global", spanish);
            Assert.Contains("Precisión de rotación: 5.625°", spanish);

            // With the hammer put away no panel text is left at all.
            Game.Do("unequip");
            Assert.Equal("", Host.Panels());
        }

        [Fact]
        public void PanelsStackFromTheBottomRightCorner()
        {
            Game.Do("Shift+R", "wait 2");
            GameObject root = GameObject.Find("MivorioBuildPanels");
            // Child 4 is the exit panel and child 3 the position panel stacked above it.
            var exit = (RectTransform)root.transform.GetChild(4);
            var position = (RectTransform)root.transform.GetChild(3);
            Assert.Equal(new Vector2(1f, 0f), exit.anchorMin);
            Assert.Equal(-12.7324f, exit.anchoredPosition.x, 3);
            Assert.Equal(99.29579f, exit.anchoredPosition.y, 3);
            // The position panel sits higher than the exit panel by the exit panel's height scaled
            // by 0.5211267, plus a 12 gap.
            Assert.Equal(99.29579f + exit.sizeDelta.y * 0.5211267f + 12f, position.anchoredPosition.y, 3);
        }
    }
}
