// Stand-in for the Unity engine's rendering and physics objects (Mesh, MeshFilter, Renderer,
// MeshRenderer, SkinnedMeshRenderer, Material, Shader, Texture2D, Sprite, Light, Camera,
// LayerMask, Physics, Collider, BoxCollider, Rigidbody, RaycastHit, UnityEngine.Rendering).
// Nothing is drawn: rendering objects only hold their data, and physics queries run against the
// scene's box colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Mesh : Object
    {
        public readonly List<Vector3> vertices = new List<Vector3>();
        public readonly List<Vector3> normals = new List<Vector3>();
        public readonly List<int> triangles = new List<int>();
        public Bounds bounds;

        public void SetVertices(List<Vector3> inVertices) { vertices.Clear(); vertices.AddRange(inVertices); }
        public void SetNormals(List<Vector3> inNormals) { normals.Clear(); normals.AddRange(inNormals); }
        /// <summary>
        /// The submesh index is ignored and one index list is kept. Unity keeps separate triangles
        /// for each submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) { triangles.Clear(); triangles.AddRange(inTriangles); }

        public void RecalculateBounds()
        {
            bounds = new Bounds(vertices.Count > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in vertices) bounds.Encapsulate(v);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public abstract class Renderer : Component
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;

        public abstract Bounds localBounds { get; }

        /// <summary>The world box around the eight corners of the local bounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int n = 1; n < 8; n++)
                {
                    Vector3 e = local.extents;
                    world.Encapsulate(transform.TransformPoint(local.center + new Vector3(
                        (n & 1) == 0 ? -e.x : e.x, (n & 2) == 0 ? -e.y : e.y, (n & 4) == 0 ? -e.z : e.z)));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        public override Bounds localBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public class Shader : Object
    {
        private static readonly string[] BuiltIn = { "Standard", "Sprites/Default", "UI/Default" };
        private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        /// <summary>The engine's built-in shaders; null for any other name.</summary>
        public static Shader Find(string name)
        {
            // Only these three names resolve here. Unity's Shader.Find returns any shader present
            // in the project or the build.
            if (!BuiltIn.Contains(name)) return null;
            if (!Loaded.TryGetValue(name, out Shader shader)) Loaded[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly HashSet<string> m_keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader;
        public int renderQueue = 2000;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string name, Color value) => m_colors[name] = value;
        public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetFloat(string name, float value) => m_floats[name] = value;
        public void SetInt(string name, int value) => m_floats[name] = value;
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
    }

    public class Texture2D : Object
    {
        private Color32[] m_pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored, and every texture stores Color32 pixels.
        /// Unity honours the requested format and mipmap chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;

        /// <summary>
        /// There is no length check, so an array that is not width × height long is stored as
        /// given. Unity's SetPixels32 reports an error for a wrong pixel count.
        /// </summary>
        public void SetPixels32(Color32[] colors) => m_pixels = (Color32[])colors.Clone();

        /// <summary>Uploading to a graphics card has no meaning here; the pixels are already kept.</summary>
        public void Apply(bool updateMipmaps)
        {
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, new Vector4(0f, 0f, 0f, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public class Light : Behaviour
    {
        public float range = 10f;
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public float fieldOfView = 65f;

        /// <summary>The first running camera in the scene.</summary>
        public static Camera main => Object.s_live.OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);

        /// <summary>A plain perspective projection: pixels from the bottom left, z the depth in metres.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(Screen.width * 0.5f + local.x / z * focal, Screen.height * 0.5f + local.y / z * focal, local.z);
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// This is a fixed layer table. Unity reads layer names from the project's tag and layer
        /// settings.
        /// </summary>
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "character",
            "piece", "terrain", "viewblock", "ghost", "static_solid", "vehicle",
        };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>
    /// The body is empty, so nothing moves, falls or collides here. Unity's Rigidbody is simulated
    /// by the physics engine.
    /// </summary>
    public class Rigidbody : Component
    {
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>Where a ray meets the shape grown by radius; false when it misses within maxDistance.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit);

        internal abstract float DistanceTo(Vector3 point);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            // The box's own frame, where it is axis-aligned; t keeps its meaning there.
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
            Vector3 scale = transform.lossyScale;
            Vector3 grow = new Vector3(radius / Math.Abs(scale.x), radius / Math.Abs(scale.y), radius / Math.Abs(scale.z));
            Vector3 lo = center - size * 0.5f - grow, hi = center + size * 0.5f + grow;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float li = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, hiI = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < li || oi > hiI) return false;
                    continue;
                }
                float t1 = (li - oi) / di, t2 = (hiI - oi) / di;
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar) return false;
            }
            // A ray that starts inside the box does not hit it.
            if (axis < 0 || tNear < 0f || tNear > maxDistance) return false;
            Vector3 localNormal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            hit.normal = (transform.rotation * localNormal).normalized;
            hit.distance = tNear;
            hit.point = origin + direction * tNear - hit.normal * radius;
            hit.collider = this;
            return true;
        }

        internal override float DistanceTo(Vector3 point)
        {
            Vector3 p = transform.InverseTransformPoint(point);
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            Vector3 closest = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
            return Vector3.Distance(transform.TransformPoint(closest), point);
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask) => GameObject.s_all.ToArray()
            .Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        /// <summary>The nearest collider a sphere meets moving along the direction.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool found = false;
            direction = direction.normalized;
            // queryTriggerInteraction is ignored and there are no trigger colliders, so every
            // enabled collider on a matching layer counts. Unity can leave trigger colliders out
            // according to that argument.
            foreach (Collider c in Colliders(layerMask))
                if (c.Cast(origin, direction, radius, maxDistance, out RaycastHit hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Colliders(layerMask).Any(c => c.DistanceTo(position) <= radius);
    }
}
