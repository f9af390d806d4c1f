/*
 * Builds a small scene once per process and loads the plug-in into it. Start calls Build, which
 * creates the ground, the HUD canvas and fonts, the camera and a workbench. Build also makes an
 * inactive wall prefab and a repair piece that form the hammer's piece list, places three walls,
 * creates the player, and counts the pieces that exist before any are placed. Start then sets the
 * config path, adds the Plugin component, equips the hammer and selects its first piece. Frame
 * advances time in fixed 0.02 s steps, which Host also uses to turn seconds into frames.
 */
using System.Collections.Generic;
using BepInEx;
using LanreDor;
using TMPro;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The plain stand-in world the plug-in is loaded into, set up once per process: ground, the
    /// character with the hammer in hand, a workbench 3 m ahead, a few placed walls (two of them
    /// damaged), the game camera, the HUD canvas and the fonts.
    /// </summary>
    public sealed class World
    {
        /// <summary>
        /// 0.02 s per frame gives 50 frames per simulated second, so Host turns "2s" into 100
        /// frames.
        /// </summary>
        public const float FrameSeconds = 0.02f;
        // The character's eyes start turned down to the ground in front of the workbench.
        public const float StartPitch = 35f;

        public Player Player { get; private set; }
        public ItemData Hammer { get; private set; }
        public GameObject Wall { get; private set; }
        public CraftingStation Workbench { get; private set; }
        /// <summary>
        /// The two damaged walls in the order they were placed, with 400 and 700 health.
        /// </summary>
        public WearNTear[] Damaged { get; private set; }
        /// <summary>
        /// A light on the player at head height, with a range of 8.
        /// </summary>
        public Light Circlet { get; private set; }
        public Plugin Plugin { get; private set; }
        /// <summary>
        /// The piece count right after Build, including the inactive wall prefab and repair piece.
        /// Host.Placed subtracts it.
        /// </summary>
        public int StartPieces { get; private set; }

        /// <summary>Builds the world, then loads the plug-in as BepInEx does, on that config folder.</summary>
        public static World Start(string configDir)
        {
            var world = new World();
            world.Build();
            // Set before the Plugin component is added on the next line, so the plug-in finds this
            // folder as the config path.
            Paths.ConfigPath = configDir;
            world.Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // The hammer is in hand, and piece 0, the wall, is selected before the first scripted
            // frame.
            world.Player.EquipItem(world.Hammer);
            world.Player.SetSelectedPiece(0);
            return world;
        }

        private void Build()
        {
            // A 400 m square slab with its centre at -0.5 and a height of 1, so its top face is at
            // y = 0.
            GameObject ground = Box("Ground", "terrain", new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f));
            ground.AddComponent<Heightmap>();
            new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
            new GameObject("MessageHud").AddComponent<MessageHud>();

            // This font is reached through the hover text, which BuildPanel.EnsureFonts stores as
            // "Hud". The two assets after it are found by their names, which match BuildPanel's
            // FontNames.
            var hudFont = new TMP_FontAsset { name = "AveriaSerifLibre-Bold" };
            new TMP_FontAsset { name = "AveriaSerifLibre" };
            new TMP_FontAsset { name = "Norsebold" };
            var hud = new GameObject("Hud", typeof(RectTransform), typeof(Canvas));
            var hudRect = (RectTransform)hud.transform;
            // Sized to the screen and centred on it, so the canvas covers the whole screen.
            hudRect.sizeDelta = new Vector2(Screen.width, Screen.height);
            hudRect.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            var hover = new GameObject("HoverName", typeof(RectTransform));
            hover.transform.SetParent(hud.transform, false);
            TextMeshProUGUI hoverText = hover.AddComponent<TextMeshProUGUI>();
            hoverText.font = hudFont;
            // BuildPanel waits for this hover text and puts its panels under its root canvas.
            hud.AddComponent<Hud>().m_hoverName = hoverText;

            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<GameCamera>();

            // 1 m high with its centre at 0.5, so it stands on the ground 3 m along z.
            GameObject bench = Box("piece_workbench", "piece", new Vector3(0f, 0.5f, 3f), new Vector3(2f, 1f, 1f));
            bench.AddComponent<Piece>().m_name = "$piece_workbench";
            bench.AddComponent<ZNetView>();
            Workbench = bench.AddComponent<CraftingStation>();
            Workbench.m_name = "$piece_workbench";

            // Made after Workbench because the wall's piece reads Workbench as its crafting
            // station. In the other order it would get null.
            Wall = WallPrefab();
            var repair = new GameObject("Repair");
            // Inactive, so it is never in the scene and exists only in the hammer's list.
            repair.SetActive(false);
            Piece repairPiece = repair.AddComponent<Piece>();
            repairPiece.m_name = "$piece_repair";
            repairPiece.m_repairPiece = true;
            // The wall is at index 0 and the repair piece at index 1, the indices Host's "select"
            // passes.
            Hammer = new ItemData { m_buildPieces = new List<Piece> { Wall.GetComponent<Piece>(), repairPiece } };

            // Two damaged walls 3 m apart on the right, a sound one on the left.
            Damaged = new[] { Place(new Vector3(4f, 0f, 6f), 400f), Place(new Vector3(7f, 0f, 6f), 700f) };
            // The sound wall, with 1000 health, at x = -4.
            Place(new Vector3(-4f, 0f, 6f), 1000f);
            // Counted after the walls and before the player. The bench, the wall prefab, the
            // repair piece and the three walls give 6.
            StartPieces = Resources.FindObjectsOfTypeAll<Piece>().Length;

            var player = new GameObject("Player");
            player.layer = LayerMask.NameToLayer("character");
            player.AddComponent<PlayerController>();
            Player = player.AddComponent<Player>();
            Player.SetLook(0f, StartPitch);
            var circlet = new GameObject("Dvergr circlet");
            circlet.transform.SetParent(player.transform, false);
            // 1.8 m up and 0.1 m forward of the player's origin.
            circlet.transform.localPosition = new Vector3(0f, 1.8f, 0.1f);
            Circlet = circlet.AddComponent<Light>();
            Circlet.range = 8f;
        }

        /// <summary>A wall 2 m wide and 2 m high, its origin at the bottom centre, that needs the workbench.</summary>
        private GameObject WallPrefab()
        {
            var wall = new GameObject("wood_wall");
            // Kept inactive so it works as a prefab. Only the copies made in Place are active.
            wall.SetActive(false);
            wall.layer = LayerMask.NameToLayer("piece");
            Piece piece = wall.AddComponent<Piece>();
            piece.m_name = "$piece_woodwall";
            piece.m_craftingStation = Workbench;
            wall.AddComponent<WearNTear>();
            wall.AddComponent<ZNetView>();
            BoxCollider collider = wall.AddComponent<BoxCollider>();
            // A centre at 1 with a height of 2 makes the collider span y 0 to 2, so the origin is
            // at the bottom. It is 2 m wide and 0.2 m thick.
            collider.center = new Vector3(0f, 1f, 0f);
            collider.size = new Vector3(2f, 2f, 0.2f);
            var model = new GameObject("Model");
            model.transform.SetParent(wall.transform, false);
            var corners = new List<Vector3>();
            // The bits of n pick each corner. Bit 0 picks the x side (-1 or 1), bit 1 the height
            // (0 or 2) and bit 2 the depth side (-0.1 or 0.1), so n = 6 gives (-1, 2, 0.1).
            for (int n = 0; n < 8; n++)
                corners.Add(new Vector3((n & 1) == 0 ? -1f : 1f, (n & 2) == 0 ? 0f : 2f, (n & 4) == 0 ? -0.1f : 0.1f));
            var mesh = new Mesh { name = "wall" };
            mesh.SetVertices(corners);
            // Bounds taken from the eight corners match the collider box.
            mesh.RecalculateBounds();
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.AddComponent<MeshRenderer>();
            return wall;
        }

        private WearNTear Place(Vector3 position, float health)
        {
            // A copy of an inactive object comes out inactive, so it is activated on the next
            // line.
            GameObject wall = Object.Instantiate(Wall, position, Quaternion.identity);
            wall.SetActive(true);
            WearNTear wear = wall.GetComponent<WearNTear>();
            wear.m_currentHealth = health;
            return wear;
        }

        private static GameObject Box(string name, string layer, Vector3 position, Vector3 size)
        {
            var go = new GameObject(name);
            // The box gets a collider of the given size on the named layer, with no renderer.
            go.layer = LayerMask.NameToLayer(layer);
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        /// <summary>Runs one frame with those keys held, wheel notches and mouse motion.</summary>
        public void Frame(IEnumerable<KeyCode> held, float wheel = 0f, Vector2 mouse = default) =>
            Application.RunFrame(FrameSeconds, held, wheel, mouse);
    }
}
