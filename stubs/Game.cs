// Stand-in for the host building game (its types sit in the global namespace). The game is not
// rebuilt: these are plain versions of the classes src/ and the example host call, doing the
// game's simple work (a player with a build tool, a placement ghost, pieces, repair, a camera at
// the eyes) so that the plug-in's Harmony patches run where the game would run them.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>An item a character can hold; a build tool carries the pieces it builds.</summary>
public class ItemData
{
    public List<Piece> m_buildPieces = new List<Piece>();
}

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    protected Vector3 m_moveDir;
    protected bool m_run;
    protected bool m_attackHold;
    protected bool m_dodge;

    public virtual bool InPlaceMode() => false;
    public bool IsDead() => m_health <= 0f;
    public bool InAttack() => m_attackHold;
    public bool InDodge() => m_dodge;
    public bool IsSwimming() => Physics.CheckSphere(transform.position + Vector3.up, 0.5f, LayerMask.GetMask("Water"), QueryTriggerInteraction.Ignore);

    public bool IsOnGround() => Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out RaycastHit _, 0.3f,
        LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "vehicle"));

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }
}

public class Humanoid : Character
{
    protected ItemData m_rightItem;
    protected ItemData m_leftItem;
    private ItemData m_hiddenRightItem;
    private ItemData m_hiddenLeftItem;

    protected ItemData GetRightItem() => m_rightItem;
    protected ItemData GetLeftItem() => m_leftItem;

    public void EquipItem(ItemData item)
    {
        m_rightItem = item;
        m_hiddenRightItem = null;
    }

    public void UnequipItem(ItemData item)
    {
        if (m_rightItem == item) m_rightItem = null;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
    }

    public void HideHandItems(bool onlyRightHand = false, bool animation = true)
    {
        if (m_rightItem != null) m_hiddenRightItem = m_rightItem;
        m_rightItem = null;
        if (onlyRightHand) return;
        if (m_leftItem != null) m_hiddenLeftItem = m_leftItem;
        m_leftItem = null;
    }

    protected void ShowHandItems(bool onlyRightHand = false, bool animation = true)
    {
        m_rightItem = m_hiddenRightItem;
        m_hiddenRightItem = null;
        if (onlyRightHand) return;
        m_leftItem = m_hiddenLeftItem;
        m_hiddenLeftItem = null;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float m_maxPlaceDistance = 8f;
    private int m_placeRotation;
    private GameObject m_placementGhost;
    private Piece m_ghostPiece;
    private bool m_placementValid;
    private int m_placeRayMask;
    private int m_placeWaterRayMask;
    private bool m_noPlacementCost;
    private Piece m_hoveringPiece;
    private int m_selectedPiece;
    private Ship m_controlledShip;
    internal float m_lookYaw;
    internal float m_lookPitch;

    private void Awake()
    {
        m_localPlayer = this;
        m_placeRayMask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece", "vehicle");
        m_placeWaterRayMask = m_placeRayMask | LayerMask.GetMask("Water");
        m_lookYaw = transform.rotation.eulerAngles.y;
    }

    private void Update()
    {
        if (this != m_localPlayer) return;
        bool takeInput = TakeInput();
        if (takeInput && ZInput.GetButtonDown("Hide"))
        {
            if (GetRightItem() != null || GetLeftItem() != null) HideHandItems(false, true);
            else ShowHandItems(false, true);
        }
        transform.position += transform.rotation * m_moveDir * ((m_run ? 7f : 4f) * Time.deltaTime);
        UpdatePlacement(takeInput, Time.deltaTime);
    }

    /// <summary>False while a chat, console, menu, text box, inventory or piece list has the input.</summary>
    public bool TakeInput() => !((Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || Menu.IsVisible()
        || TextInput.IsVisible() || InventoryGui.IsVisible() || Hud.IsPieceSelectionVisible());

    public override bool InPlaceMode() => GetRightItem() != null && GetRightItem().m_buildPieces.Count > 0;

    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;
    internal Quaternion LookRotation => Quaternion.Euler(m_lookPitch, m_lookYaw, 0f);
    public Piece GetHoveringPiece() => m_hoveringPiece;
    public Ship GetControlledShip() => m_controlledShip;

    public Piece GetSelectedPiece()
    {
        ItemData tool = GetRightItem();
        return tool != null && m_selectedPiece < tool.m_buildPieces.Count ? tool.m_buildPieces[m_selectedPiece] : null;
    }

    public void SetSelectedPiece(int index)
    {
        m_selectedPiece = index;
        SetupPlacementGhost();
    }

    /// <summary>Turns the character to a yaw and its eyes to a pitch, in degrees.</summary>
    public void SetLook(float yaw, float pitch)
    {
        m_lookYaw = yaw;
        m_lookPitch = Mathf.Clamp(pitch, -89f, 89f);
        transform.rotation = Quaternion.Euler(0f, m_lookYaw, 0f);
    }

    public void SetMouseLook(Vector2 mouseLook) => SetLook(m_lookYaw + mouseLook.x, m_lookPitch - mouseLook.y);

    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        m_moveDir = movedir;
        m_attackHold = attackHold;
        m_run = run;
        m_dodge = dodge;
    }

    private void UpdatePlacement(bool takeInput, float dt)
    {
        if (!InPlaceMode())
        {
            if (m_placementGhost != null) Destroy(m_placementGhost);
            m_placementGhost = null;
            m_ghostPiece = null;
            return;
        }
        // A newly chosen piece or a tool just taken out gets its ghost.
        if (GetSelectedPiece() != m_ghostPiece) SetupPlacementGhost();
        if (takeInput) m_placeRotation += Mathf.RoundToInt(ZInput.GetMouseScrollWheel());
        UpdatePlacementGhost(false);
        if (takeInput && ZInput.GetButtonDown("Attack"))
        {
            Piece selected = GetSelectedPiece();
            if (selected != null && selected.m_repairPiece) Repair();
            else if (selected != null && m_placementGhost != null && m_placementGhost.activeSelf && m_placementValid) PlacePiece(selected);
        }
    }

    private void SetupPlacementGhost()
    {
        if (m_placementGhost != null) Destroy(m_placementGhost);
        m_placementGhost = null;
        m_ghostPiece = GetSelectedPiece();
        if (m_ghostPiece == null || m_ghostPiece.m_repairPiece) return;
        m_placementGhost = Instantiate(m_ghostPiece.gameObject);
        m_placementGhost.layer = LayerMask.NameToLayer("ghost");
        foreach (Collider c in m_placementGhost.GetComponentsInChildren<Collider>(true)) c.enabled = false;
    }

    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        bool hit = PieceRayTest(out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap, out Collider waterSurface, false);
        m_hoveringPiece = hit ? piece : null;
        if (m_placementGhost == null) return;
        if (!hit)
        {
            m_placementGhost.SetActive(false);
            return;
        }
        m_placementGhost.SetActive(true);
        m_placementGhost.transform.position = point;
        m_placementGhost.transform.rotation = Quaternion.Euler(0f, 22.5f * m_placeRotation, 0f);
        m_placementValid = !Location.IsInsideNoBuildLocation(m_placementGhost.transform.position);
    }

    /// <summary>The first surface along the look, from the eyes, within the place distance.</summary>
    private bool PieceRayTest(out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap, out Collider waterSurface, bool water)
    {
        point = Vector3.zero;
        normal = Vector3.zero;
        piece = null;
        heightmap = null;
        waterSurface = null;
        Vector3 eye = GetEyePoint();
        if (!Physics.Raycast(eye, LookRotation * Vector3.forward, out RaycastHit hit, 50f, water ? m_placeWaterRayMask : m_placeRayMask))
            return false;
        float limit = m_maxPlaceDistance + (m_placementGhost != null ? m_placementGhost.GetComponent<Piece>().m_extraPlacementDistance : 0f);
        if (hit.collider.attachedRigidbody != null || hit.distance >= limit) return false;
        point = hit.point;
        normal = hit.normal;
        piece = hit.collider.GetComponentInParent<Piece>();
        heightmap = hit.collider.GetComponent<Heightmap>();
        waterSurface = hit.collider.gameObject.layer == LayerMask.NameToLayer("Water") ? hit.collider : null;
        return true;
    }

    private bool PlacePiece(Piece piece)
    {
        GameObject placed = Instantiate(piece.gameObject, m_placementGhost.transform.position, m_placementGhost.transform.rotation);
        placed.SetActive(true);
        return true;
    }

    /// <summary>Repairs the aimed piece where the player may build: access, and its station near unless free.</summary>
    private void Repair()
    {
        Piece piece = m_hoveringPiece;
        if (piece == null || !PrivateArea.CheckAccess(piece.transform.position, 0f, true, false)) return;
        if (!m_noPlacementCost && piece.m_craftingStation != null
            && !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position)
            && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench))
            return;
        WearNTear wear = piece.GetComponent<WearNTear>();
        if (wear != null) wear.Repair();
    }

    /// <summary>Takes the aimed piece as the one to build, turned as it is.</summary>
    private bool CopyPiece()
    {
        ItemData tool = GetRightItem();
        if (m_hoveringPiece == null || tool == null) return false;
        string name = m_hoveringPiece.gameObject.name.Replace("(Clone)", "");
        int index = tool.m_buildPieces.FindIndex(p => p.gameObject.name == name);
        if (index < 0) return false;
        m_placeRotation = Mathf.RoundToInt(m_hoveringPiece.transform.rotation.eulerAngles.y / 22.5f);
        SetSelectedPiece(index);
        return true;
    }
}

public class PlayerController : MonoBehaviour
{
    public static float m_mouseSens = 1f;
    public static bool m_invertMouse;

    /// <summary>Hands the buttons and the mouse to the player each frame.</summary>
    private void Update()
    {
        Player player = GetComponent<Player>();
        if (player == null || player != Player.m_localPlayer) return;
        bool input = player.TakeInput();
        Vector3 dir = Vector3.zero;
        if (input && ZInput.GetButton("Forward")) dir += Vector3.forward;
        if (input && ZInput.GetButton("Backward")) dir -= Vector3.forward;
        if (input && ZInput.GetButton("Right")) dir += Vector3.right;
        if (input && ZInput.GetButton("Left")) dir -= Vector3.right;
        player.SetControls(dir, input && ZInput.GetButtonDown("Attack"), input && ZInput.GetButton("Attack"),
            input && ZInput.GetButtonDown("SecondaryAttack"), input && ZInput.GetButton("SecondaryAttack"),
            input && ZInput.GetButtonDown("Block"), input && ZInput.GetButton("Block"), input && ZInput.GetButtonDown("Jump"),
            input && ZInput.GetButton("Crouch"), input && ZInput.GetButton("Run"), input && ZInput.GetButtonDown("AutoRun"),
            input && ZInput.GetButtonDown("Dodge"));
        Vector2 look = input ? ZInput.GetMouseDelta() * m_mouseSens : Vector2.zero;
        if (m_invertMouse) look.y = -look.y;
        player.SetMouseLook(look);
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;

    private void LateUpdate() => UpdateCamera(Time.deltaTime);

    /// <summary>Puts the camera at the local player's eyes, looking where the player looks.</summary>
    private void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        transform.SetPositionAndRotation(player.GetEyePoint(), player.LookRotation);
    }
}

public static class ZInput
{
    private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
    {
        { "Attack", KeyCode.Mouse0 }, { "SecondaryAttack", KeyCode.Mouse2 }, { "Block", KeyCode.Mouse1 },
        { "Hide", KeyCode.R }, { "Forward", KeyCode.W }, { "Backward", KeyCode.S }, { "Left", KeyCode.A },
        { "Right", KeyCode.D }, { "Jump", KeyCode.Space }, { "Crouch", KeyCode.LeftControl }, { "Run", KeyCode.LeftShift },
        { "AutoRun", KeyCode.Q }, { "Dodge", KeyCode.LeftAlt }, { "Sit", KeyCode.X }, { "ToggleWalk", KeyCode.C },
        { "AutoPickup", KeyCode.V }, { "OpenRadial", KeyCode.G }, { "OpenEmote", KeyCode.T },
    };

    public static bool GetButtonDown(string name) => Buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);
    public static bool GetButton(string name) => Buttons.TryGetValue(name, out KeyCode key) && Input.GetKey(key);
    public static bool GetButtonUp(string name) => Buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyUp(key);

    /// <summary>The stand-in is played with a mouse and keyboard only.</summary>
    public static bool IsMouseActive() => true;

    public static Vector2 GetMouseDelta() => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;
}

public class Piece : MonoBehaviour
{
    internal static List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public bool m_canRotate = true;
    public bool m_repairPiece;
    public float m_extraPlacementDistance;
    public int m_comfort;
    public CraftingStation m_craftingStation;

    private void Awake() => s_allPieces.Add(this);
    private void OnDestroy() => s_allPieces.Remove(this);
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 1000f;
    public float m_currentHealth = 1000f;

    /// <summary>True only when it raised the health.</summary>
    public bool Repair()
    {
        if (m_currentHealth >= m_health) return false;
        m_currentHealth = m_health;
        return true;
    }
}

public class CraftingStation : MonoBehaviour
{
    private static List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_rangeBuild = 20f;

    private void Awake() => m_allStations.Add(this);
    private void OnDestroy() => m_allStations.Remove(this);

    public static bool HaveBuildStationInRange(string name, Vector3 point) => m_allStations.Any(s =>
        s.m_name == name && s.gameObject.activeInHierarchy && Vector3.Distance(s.transform.position, point) <= s.m_rangeBuild);
}

public class ZNetView : MonoBehaviour
{
    /// <summary>An object in the world has its network state; a prefab does not.</summary>
    public bool IsValid() => gameObject.activeInHierarchy;
}

/// <summary>A ward: inside its radius only a permitted player may build or repair.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 10f;
    public bool m_permitted;

    private void Awake() => s_allAreas.Add(this);
    private void OnDestroy() => s_allAreas.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) => !s_allAreas.Any(a =>
        a.gameObject.activeInHierarchy && !a.m_permitted && Vector3.Distance(a.transform.position, point) <= a.m_radius + radius);
}

public enum GlobalKeys { NoWorkbench }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public static class SE_Rested
{
    /// <summary>One, plus the comfort of the pieces within 10 m of the player.</summary>
    public static int CalculateComfortLevel(Player player) => 1 + Piece.s_allPieces
        .Where(p => Vector3.Distance(p.transform.position, player.transform.position) <= 10f).Sum(p => p.m_comfort);
}

public class Heightmap : MonoBehaviour
{
}

public class TerrainOp : MonoBehaviour
{
}

public class TerrainModifier : MonoBehaviour
{
}

public class Ship : MonoBehaviour
{
}

/// <summary>A place in the world; inside a no-build one nothing may be placed.</summary>
public class Location : MonoBehaviour
{
    private static readonly List<Location> s_allLocations = new List<Location>();

    public float m_exteriorRadius = 20f;
    public bool m_noBuild = true;

    private void Awake() => s_allLocations.Add(this);
    private void OnDestroy() => s_allLocations.Remove(this);

    public static bool IsInsideNoBuildLocation(Vector3 point) => s_allLocations.Any(l =>
        l.m_noBuild && l.gameObject.activeInHierarchy && Vector3.Distance(l.transform.position, point) < l.m_exteriorRadius);
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focus;

    private void Awake() => instance = this;

    public bool HasFocus() => m_focus;
}

public static class Console
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public static class Menu
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public static class InventoryGui
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public TMP_Text m_hoverName;
    public bool m_pieceSelectionVisible;

    private void Awake() => instance = this;

    public static bool IsPieceSelectionVisible() => instance != null && instance.m_pieceSelectionVisible;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1 }

    public static MessageHud instance;
    public string m_lastTopLeft = "";

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => m_lastTopLeft = text;
}

public class Localization
{
    public static Localization instance = new Localization();
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;
}
