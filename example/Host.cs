/*
 * Drives the game world from a text script and prints what the scene shows after each step. Run
 * reads lines, drops "#" comments and blank lines, echoes each one and hands it to Do. Do either
 * performs one host action followed by one empty frame, or parses keys, wheel, mouse and a
 * duration and advances that many frames through World.Frame. After every line, Status reads the
 * scene back: the panel texts, gizmo rings, ghost, camera, messages and placed-piece count. The
 * only state kept between lines is the previous panel text, so unchanged panels print as "(same)".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using LanreDor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Runs the world from a script, one frame per line, and prints a status line read from the
    /// scene after each. A line holds keys (joined by "+" or spaces), "wheel:N", "mouse:X,Y" and
    /// "for:N" or "for:Ns" (hold them that many frames or seconds), or one host action.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Short names for common keys, matched without regard to case. Any other key word is
        /// parsed against the KeyCode names, also ignoring case, so "shift+g" gives LeftShift and
        /// G.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> Aliases = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            { "Shift", KeyCode.LeftShift }, { "Ctrl", KeyCode.LeftControl }, { "Alt", KeyCode.LeftAlt }, { "Click", KeyCode.Mouse0 },
        };
        /// <summary>
        /// Button names checked on every Status call. Only the ones held in the current frame are
        /// printed.
        /// </summary>
        private static readonly string[] GameButtons = { "Sit", "ToggleWalk", "AutoPickup", "OpenRadial", "OpenEmote" };
        /// <summary>
        /// Panel text printed by the previous Status. It starts null, so the first Status always
        /// prints the panels in brackets, as "[]" when there are none.
        /// </summary>
        private string _lastPanels;

        public Host(World world) { World = world; }

        public World World { get; }

        /// <summary>Runs every line of the script, then quits as the game does when closed.</summary>
        public void Run(TextReader script, TextWriter output)
        {
            string line;
            while ((line = script.ReadLine()) != null)
            {
                // Everything after the first "#" is a comment, so "q # turn" runs as "q".
                string text = line.Split('#')[0].Trim();
                if (text.Length == 0) continue;
                output.WriteLine("> " + text);
                // "quit" stops before anything runs and, like the end of input, falls through to
                // Application.Quit.
                if (text.Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                Do(text);
                output.WriteLine(Status());
            }
            // Reached both at the end of input and after "quit".
            Application.Quit();
        }

        /// <summary>Does one script line: a host action, or keys held for one frame or more.</summary>
        public void Do(string line)
        {
            // The first word picks the action, and rest holds the line after it, so "lang English"
            // gives "English". Run passes only non-blank lines, so words has at least one entry.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0].ToLowerInvariant())
            {
                case "wait":
                    // Advances the frames with nothing held and returns at once, so it skips the
                    // extra frame the other actions add. "wait 10" runs exactly 10 frames. "wait
                    // 1s" runs 1 / 0.02 = 50 frames, and a tiny duration still runs at least 1.
                    Frames(Array.Empty<KeyCode>(), 0f, Vector2.zero, Count(rest));
                    return;
                case "equip":
                    World.Player.EquipItem(World.Hammer);
                    break;
                case "unequip":
                    World.Player.UnequipItem(World.Hammer);
                    break;
                case "select":
                    // "select repair" passes 1, the index World gives the repair piece in the
                    // hammer's list. Any other word passes 0, the wall's index.
                    World.Player.SetSelectedPiece(rest.Equals("repair", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                    break;
                case "turn":
                    // The numbers go in the order World uses in SetLook(0, StartPitch), so the
                    // second one is the pitch.
                    World.Player.SetLook(Number(words[1]), Number(words[2]));
                    break;
                case "move":
                    // Sets the position directly, with no movement spread over frames.
                    World.Player.transform.position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                    break;
                case "menu":
                    // "menu open" shows the menu, and any other word hides it.
                    Menu.m_visible = rest.Equals("open", StringComparison.OrdinalIgnoreCase);
                    break;
                case "lang":
                    Localization.instance.SetLanguage(rest);
                    break;
                case "set":
                    // "set Section|Key=value", as a config manager sets a visible setting.
                    string[] parts = rest.Split('|', '=');
                    // The text splits on both "|" and "=", so "set General|Scale=2" gives the
                    // section, key and value. Only the third piece is used, so a value cannot hold
                    // either sign.
                    World.Plugin.Config[new ConfigDefinition(parts[0].Trim(), parts[1].Trim())].SetSerializedValue(parts[2].Trim());
                    break;
                default:
                    // Key lines run their own frames inside Keys, so they return before the extra
                    // frame below.
                    Keys(words);
                    return;
            }
            // One frame with nothing held after each host action lets the game and the plug-in
            // react before Status reads the scene.
            World.Frame(Array.Empty<KeyCode>());
        }

        /// <summary>
        /// Gathers one key line into a single input. A later wheel:, mouse: or for: word overrides
        /// an earlier one, and the duration stays 1 frame unless for: is given.
        /// </summary>
        private void Keys(string[] words)
        {
            var held = new List<KeyCode>();
            float wheel = 0f;
            Vector2 mouse = Vector2.zero;
            int frames = 1;
            foreach (string word in words)
            {
                // "wheel:-2" gives -2 notches, which Frames applies only in the first frame.
                if (word.StartsWith("wheel:", StringComparison.OrdinalIgnoreCase)) wheel = Number(word.Substring(6));
                else if (word.StartsWith("mouse:", StringComparison.OrdinalIgnoreCase))
                {
                    // "mouse:5,-3" gives a motion of (5, -3). Both numbers are needed, since xy[1]
                    // is read.
                    string[] xy = word.Substring(6).Split(',');
                    mouse = new Vector2(Number(xy[0]), Number(xy[1]));
                }
                else if (word.StartsWith("for:", StringComparison.OrdinalIgnoreCase)) frames = Count(word.Substring(4));
                else
                    foreach (string key in word.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
                        held.Add(Aliases.TryGetValue(key, out KeyCode alias) ? alias : (KeyCode)Enum.Parse(typeof(KeyCode), key, true));
            }
            Frames(held, wheel, mouse, frames);
        }

        /// <summary>The wheel and the mouse move in the first frame; the keys stay held in all.</summary>
        private void Frames(IEnumerable<KeyCode> held, float wheel, Vector2 mouse, int frames)
        {
            // With "for:3", frame 0 gets the wheel and mouse, and frames 1 and 2 get only the held
            // keys, so a notch is never repeated.
            for (int i = 0; i < frames; i++) World.Frame(held, i == 0 ? wheel : 0f, i == 0 ? mouse : Vector2.zero);
        }

        /// <summary>"N" frames, or "Ns" seconds of frames.</summary>
        private static int Count(string text) => text.EndsWith("s")
            ? Mathf.Max(1, Mathf.RoundToInt(Number(text.TrimEnd('s')) / World.FrameSeconds))
            : int.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Parsed with the invariant culture, so "0.5" reads the same under any system locale.
        /// </summary>
        private static float Number(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>What the scene shows now, on one line.</summary>
        public string Status()
        {
            var s = new StringBuilder();
            // f= is Unity's frame count, which lets printed lines be matched to frames.
            s.Append("f=").Append(Time.frameCount).Append(" adv=").Append(RotState.Active ? "on" : "off");
            // The ghost is printed only while it is active in the hierarchy. Its offset is its
            // position minus OffsetState.Aim.
            GameObject ghost = Patches.GhostRef(World.Player);
            if (ghost != null && ghost.activeInHierarchy)
                s.Append(" ghost=").Append(ghost.transform.position.ToString("0.00")).Append(" rot=").Append(ghost.transform.rotation.eulerAngles.ToString("0.##"))
                    .Append(" offset=").Append((ghost.transform.position - OffsetState.Aim).ToString("0.00"));
            else s.Append(" ghost=none");
            s.Append(" frozen=").Append(FreezeState.Frozen ? "yes" : "no");
            // Prints "free" or "eyes" from FreeCam.Active, then the game camera's position, then
            // the character's position.
            s.Append(" cam=").Append(FreeCam.Active ? "free " : "eyes ").Append(GameCamera.instance.transform.position.ToString("0.00"))
                .Append(" char=").Append(World.Player.transform.position.ToString("0.00"));
            s.Append(" snap=").Append(Plugin.SnapDivisions.Value);
            s.Append(" gizmo=").Append(Gizmo());
            string panels = Panels();
            // An identical panel text collapses to "(same)", so only changes stand out.
            // _lastPanels is updated after the comparison.
            s.Append(" panels=").Append(panels == _lastPanels ? "(same)" : "[" + panels + "]");
            _lastPanels = panels;
            // GameObject.Find sees only active objects, so an inactive floating text leaves the
            // whole float= field out.
            GameObject floating = GameObject.Find("MivorioFloatingText");
            if (floating != null)
            {
                TextMeshProUGUI text = floating.GetComponent<TextMeshProUGUI>();
                // a= is the alpha of the text colour, printed to two decimals.
                s.Append(" float=\"").Append(text.text).Append("\" a=").Append(text.color.a.ToString("0.00", CultureInfo.InvariantCulture));
            }
            s.Append(" msg=\"").Append(MessageHud.instance.m_lastTopLeft).Append('"');
            s.Append(" placed=").Append(Placed());
            // One health value per damaged wall, in World's order, such as "400/700" at the start.
            s.Append(" health=").Append(string.Join("/", World.Damaged.Select(w => w.m_currentHealth.ToString(CultureInfo.InvariantCulture))));
            // Only held buttons are listed, and the field is left out when none are held.
            string[] pressed = GameButtons.Where(ZInput.GetButton).ToArray();
            if (pressed.Length > 0) s.Append(" buttons=").Append(string.Join(",", pressed));
            return s.ToString();
        }

        /// <summary>Pieces placed since the start: every piece but the world's own and the ghost.</summary>
        public int Placed() => Resources.FindObjectsOfTypeAll<Piece>().Length - World.StartPieces
            - (Patches.GhostRef(World.Player) != null ? 1 : 0);

        /// <summary>The visible rings with their opacity and the gizmo's size, or the move line shown.</summary>
        public static string Gizmo()
        {
            // Found by name only while active, because GameObject.Find ignores inactive objects. A
            // missing or inactive root prints "off".
            GameObject root = GameObject.Find("LanreDor");
            if (root == null) return "off";
            var shown = new List<string>();
            for (int i = 0; i < root.transform.childCount; i++)
            {
                GameObject part = root.transform.GetChild(i).gameObject;
                // Hidden rings are skipped. Each shown part prints its name and the alpha of its
                // shared material, such as "X(0.50)".
                if (!part.activeSelf) continue;
                Material material = part.GetComponent<MeshRenderer>().sharedMaterial;
                shown.Add(part.name + "(" + material.color.a.ToString("0.00", CultureInfo.InvariantCulture) + ")");
            }
            // The root's x scale stands for the whole gizmo size.
            return string.Join(",", shown) + " size=" + root.transform.localScale.x.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The texts of the visible panels in the order drawn: keys in brackets, "{wheel}" and
        /// "{icon N}" for images, "(on)" and "(off)" for switches; panels joined by " | ".
        /// </summary>
        public static string Panels()
        {
            // Returns an empty string when the panel root is missing or inactive.
            GameObject root = GameObject.Find("MivorioBuildPanels");
            if (root == null) return "";
            var panels = new List<string>();
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Transform panel = root.transform.GetChild(i);
                // Panels and their parts are read in sibling order, which BuildPanel's Place keeps
                // equal to the drawing order.
                if (!panel.gameObject.activeSelf) continue;
                var parts = new List<string>();
                // key is true right after an active child named "Key". BuildPanel draws that box
                // just before the key's name, so the name text comes out as "[G]".
                bool key = false;
                for (int k = 0; k < panel.childCount; k++)
                {
                    GameObject part = panel.GetChild(k).gameObject;
                    if (!part.activeSelf) continue;
                    TextMeshProUGUI text = part.GetComponent<TextMeshProUGUI>();
                    if (text != null) parts.Add(key ? "[" + text.text + "]" : text.text);
                    else if (part.name == "Wheel") parts.Add("{wheel}");
                    else if (part.name.StartsWith("Icon")) parts.Add("{" + part.name.ToLowerInvariant() + "}");
                    else if (part.name == "Toggle On" || part.name == "Toggle Off") parts.Add("(" + part.name.Substring(7).ToLowerInvariant() + ")");
                    // Set after every active child, so only the very next active child can be read
                    // as a key name.
                    key = part.name == "Key";
                }
                // A row reads like "[Shift] + {wheel} {icon 1} label", because the keys are drawn
                // first, then the icon, then the label.
                panels.Add(string.Join(" ", parts));
            }
            return string.Join(" | ", panels);
        }
    }
}
