using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace LanreDor
{
    // Player.UpdatePlacementGhost builds the ghost's rotation with one Quaternion.Euler call;
    // this transpiler swaps it for RotState.GhostRotation.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class UpdatePlacementGhostPatch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var code = new List<CodeInstruction>(instructions);
            var euler = AccessTools.Method(typeof(Quaternion), nameof(Quaternion.Euler),
                new[] { typeof(float), typeof(float), typeof(float) });
            var replacement = AccessTools.Method(typeof(RotState), nameof(RotState.GhostRotation));
            int replaced = 0;
            foreach (var instruction in code)
            {
                // Every matching call is rewritten, not just the first. The count below only warns
                // when the method holds other than one Euler call, and nothing is rolled back.
                if (instruction.opcode == OpCodes.Call && Equals(instruction.operand, euler))
                {
                    instruction.operand = replacement;
                    replaced++;
                }
            }
            // A count other than one still leaves the patched code in place; only the log reports
            // the mismatch.
            if (replaced != 1)
            {
                Plugin.Log.LogWarning($"UpdatePlacementGhost: expected 1 call to Quaternion.Euler and replaced {replaced}.");
            }

            // Before the IsInsideNoBuildLocation(ghost position) call, OffsetState.Apply is given
            // the m_placementGhost already on the stack, then the ghost is loaded again for the
            // original code, so the fine offset is applied before the placement is checked.
            var noBuild = AccessTools.Method(typeof(Location), nameof(Location.IsInsideNoBuildLocation),
                new[] { typeof(Vector3) });
            var applyOffset = AccessTools.Method(typeof(OffsetState), nameof(OffsetState.Apply));
            var ghostField = AccessTools.Field(typeof(Player), "m_placementGhost");
            int nb = code.FindIndex(i => i.opcode == OpCodes.Call && Equals(i.operand, noBuild));
            if (nb >= 2)
            {
                // The three instructions go in two slots before the call, where the position
                // argument's load begins. They run after the m_placementGhost load already on the
                // stack, so Apply consumes that ghost, and the Ldarg_0/Ldfld pair reloads it for
                // the original code. The nb >= 2 guard keeps nb - 2 a valid index.
                code.InsertRange(nb - 2, new[]
                {
                    new CodeInstruction(OpCodes.Call, applyOffset),
                    new CodeInstruction(OpCodes.Ldarg_0),
                    new CodeInstruction(OpCodes.Ldfld, ghostField),
                });
            }
            else
            {
                Plugin.Log.LogWarning("UpdatePlacementGhost: IsInsideNoBuildLocation not found; the fine offset will not be applied.");
            }
            return code;
        }

        // Keep the gizmo in sync with the ghost.
        private static void Postfix(Player __instance)
        {
            // The gizmo is shared and static, so only the local player's ghost drives it.
            if (__instance != Player.m_localPlayer) return;
            GameObject ghost = Patches.GhostRef(__instance);
            bool moveLine = Plugin.ShowMoveLine.Value && Plugin.MoveLinePreview.Value;
            // The gizmo stays up while move-line preview is on, even if rotation is inactive or
            // ShowGizmo is off.
            if (ghost == null || !ghost.activeInHierarchy
                || (!moveLine && !(Plugin.ShowGizmo.Value && RotState.Active)))
            {
                GizmoVisual.Hide();
                return;
            }
            GizmoVisual.Show(ghost);
        }
    }

    // Builds and positions the axis gizmo (three rings of dashes and arrows) around the ghost.
    internal static class GizmoVisual
    {
        private static GameObject _root;
        private static Transform[] _rings;      // X, Y, Z
        private static Material[] _mats;
        private static GameObject[] _moveLines; // one per axis
        private static Material _moveMat;       // one translucent MoveLine material is shared
        private static Mesh _moveMesh;          // one mesh for the three MoveLine objects
        private static int _moveSignature;      // valid only while the move-line settings are unchanged
        private static float _radius = 1.5f;
        private static int _ghostId;
        private static GameObject _ghost;       // gizmo target, used again right before each camera renders
        private static bool _hooked;
        // Blend between the ghost's centre and the aim point as the gizmo's pivot.
        private static float _pivotBlend;

        private static Vector3 PivotPosition(GameObject ghost)
        {
            // The pivot follows the offset-aware ghost centre, not the ghost's transform origin.
            var origin = OffsetState.CenterWorld(ghost);
            if (_pivotBlend <= 0.0001f) return origin;
            return Vector3.Lerp(origin, OffsetState.AimFor(ghost), _pivotBlend);
        }

        // Eases the pivot blend toward its target over about 70 ms.
        private static void UpdatePivotBlend()
        {
            float target = Plugin.GlobalPivotAtCursor.Value && !RotState.Local ? 1f : 0f;
            // Snapping once within 0.002 of the target lets the blend reach exactly 0 or 1.
            // PivotPosition then takes its early return at 0.
            if (Mathf.Abs(target - _pivotBlend) < 0.002f) { _pivotBlend = target; return; }
            // This is a frame-rate independent exponential approach with a 70 ms time constant.
            // For example, at 16 ms per frame each step covers about 20% of the remaining
            // distance.
            _pivotBlend += (target - _pivotBlend) * (1f - Mathf.Exp(-Time.deltaTime / 0.07f));
        }

        // Camera.onPreCull runs immediately before a camera renders. Repositioning here keeps the
        // gizmo on the ghost even if the ghost is moved after Show ran this frame.
        private static void OnPreCull(Camera cam)
        {
            // The root is positioned from the stored ghost even after that ghost has been
            // replaced. The null check covers a ghost that Unity has destroyed.
            if (_root == null || !_root.activeSelf || _ghost == null) return;
            _root.transform.position = PivotPosition(_ghost);
        }

        private static int _meshSignature;
        // Ring mesh; rebuilt by RefreshMesh when the arrow settings change.
        private static Mesh _mesh;

        // Set by PlayIntro; the intro animation starts on the next Show.
        private static bool _introPending;
        public static void PlayIntro() => _introPending = true;
        /// <summary>
        /// Cancelling drops a queued intro as well as one that is running.
        /// </summary>
        public static void CancelIntro() { _introPending = false; EndIntro(); }

        private static float _introTime = float.MaxValue;
        private static float _introAlpha = 1f;   // multiplies the emission as well; a bright core would otherwise linger after the color has faded
        private static float _introScale = 1f;

        private static void EndIntro()
        {
            _introTime = float.MaxValue;
            _introAlpha = 1f;
            _introScale = 1f;
            RotState.IntroX = RotState.IntroY = RotState.IntroZ = 0f;
        }

        private static void UpdateIntro()
        {
            if (_introPending)
            {
                _introPending = false;
                if (Plugin.GizmoIntro.Value) _introTime = 0f;
            }
            // float.MaxValue means no intro is running.
            if (_introTime == float.MaxValue) return;

            _introTime += Time.deltaTime;
            // The floor keeps the decay finite if GizmoIntroSeconds is set to zero.
            float tau = Mathf.Max(0.02f, Plugin.GizmoIntroSeconds.Value);
            float e = Mathf.Exp(-_introTime / tau);
            // Once the exponential is below 0.003, about 5.8 time constants, the intro ends and
            // every intro value resets. The early return keeps the last tiny spin from being
            // written.
            if (e < 0.003f) { EndIntro(); return; }

            float spin = Plugin.GizmoIntroSpin.Value * e;
            // Counter-rotating axes, so the combined spin never cancels out.
            RotState.IntroX = spin;
            RotState.IntroY = -spin;
            RotState.IntroZ = spin;

            _introScale = Mathf.Lerp(1f, Plugin.GizmoIntroScale.Value, e);
            // Alpha rises from 0 to 1 as e falls from 1 toward 0, so the gizmo fades in while the
            // scale settles from GizmoIntroScale to 1.
            _introAlpha = 1f - e;
        }

        private static int _lastFocus = -1;

        private static Quaternion _frame = Quaternion.identity;

        private static int MeshSignature() => HashCode.Combine(
            Plugin.GizmoLineThickness.Value, Plugin.ArrowLengthDegrees.Value, Plugin.ArrowHeadSize.Value,
            Plugin.ArrowShaftThickness.Value, Plugin.DashLengthDegrees.Value, Plugin.DashThickness.Value,
            Plugin.ArrowHeadLength.Value);

        // Rebuilds the ring mesh when the arrow or dash settings have changed.
        private static void RefreshMesh()
        {
            int sig = MeshSignature();
            // A mesh is rebuilt only when one of the settings feeding MeshSignature changes. Any
            // setting read by BuildArrowRing must stay in that hash, or changing it will not
            // rebuild the mesh.
            if (_mesh != null && sig == _meshSignature) return;
            Mesh old = _mesh;
            _mesh = BuildArrowRing(Plugin.GizmoLineThickness.Value);
            _meshSignature = sig;
            // All three rings share one mesh, so the swap must reach each of them.
            foreach (var ring in _rings) ring.GetComponent<MeshFilter>().sharedMesh = _mesh;
            // The old mesh is destroyed only after every ring has been pointed at the new one.
            if (old != null) UnityEngine.Object.Destroy(old);
        }

        public static void Hide()
        {
            if (_root != null && _root.activeSelf) _root.SetActive(false);
            // Hiding the gizmo also ends a running intro.
            if (_introTime != float.MaxValue) EndIntro();
        }

        public static void Show(GameObject ghost)
        {
            if (_root == null) Build();
            // Build returns without creating _root when no shader is found, so Show stays a no-op
            // from then on.
            if (_root == null) return;
            RefreshMesh();

            int id = ghost.GetInstanceID();
            // The radius is measured once per ghost instance rather than every frame.
            if (id != _ghostId)
            {
                _ghostId = id;
                _radius = ComputeRadius(ghost);
            }

            _root.SetActive(true);
            UpdatePivotBlend();
            _root.transform.position = PivotPosition(ghost);
            _ghost = ghost;
            // The handler is added once and never removed, so it keeps running while the gizmo is
            // hidden. OnPreCull returns early unless the root is active.
            if (!_hooked) { Camera.onPreCull += OnPreCull; _hooked = true; }

            UpdateIntro();
            // The size scales with the ghost: for example, a radius of 1.5 with multiplier 1 and
            // no intro gives scale 1.5.
            _root.transform.localScale = Vector3.one * (_radius * Plugin.GizmoSizeMultiplier.Value * _introScale);

            // The move lines replace the rings while a move is in progress or previewed.
            if (_moveLines != null)
            {
                // The moving axis counts only while rotation is active and no UI is taking input;
                // otherwise it is -1.
                int movingAxis = Plugin.ShowMoveLine.Value && Plugin.MoveEnabled.Value
                    && RotState.Active && !Patches.UiBlocksInput()
                    ? OffsetState.ActiveMoveAxis() : -1;
                bool previewing = Plugin.ShowMoveLine.Value && Plugin.MoveLinePreview.Value;
                if (movingAxis >= 0 || previewing)
                {
                    ShowMoveLine(ghost, movingAxis);
                    return;
                }
                HideMoveLines();
            }

            // Reached only when no move line is shown. Hide also ends any intro that is running.
            if (!Plugin.ShowGizmo.Value || !RotState.Active) { Hide(); return; }

            // Focused axis: a held axis other than Y, or else the last rotated axis for a short
            // while (held longer after a Y wheel step).
            int held = Patches.ActiveAxis();
            int focus = -1;
            // A held X or Z focuses that axis outright. While Y is held, focus falls back to the
            // axis that was last rotated, for as long as its hold time lasts.
            if (held != RotState.AxisY) focus = held;
            else if (Time.time - RotState.LastRotateTime < (RotState.LastAxis == RotState.AxisY ? Plugin.WheelFocusHold.Value : Plugin.AxisFocusSeconds.Value))
                focus = RotState.LastAxis;
            // Only X or Z can be highlighted, because a held Y axis is never highlighted.
            int highlight = held != RotState.AxisY ? held : -1;
            if (Plugin.DebugLog.Value && focus != _lastFocus)
                Plugin.Log.LogInfo($"[axes] f={Time.frameCount} focus {_lastFocus} -> {focus} held={held}");
            _lastFocus = focus;

            // All rings show when no axis is focused.
            bool hideOthers = Plugin.HideUnselectedAxes.Value && focus != RotState.AxisNone;
            for (int i = 0; i < 3; i++)
                _rings[i].gameObject.SetActive(!hideOthers || focus == i);

            // Without a focused axis the spin decays; the gizmo frame eases toward the axes frame.
            if (focus == RotState.AxisNone) RotState.DecaySpin(Time.deltaTime);
            // This uses the same frame-rate independent easing as the pivot, with a 60 ms time
            // constant.
            _frame = Quaternion.Slerp(_frame, RotState.AxesFrame, 1f - Mathf.Exp(-Time.deltaTime / 0.06f));

            RotState.RingRotations(_frame, out Quaternion qx, out Quaternion qy, out Quaternion qz);
            _rings[0].rotation = qx;
            _rings[1].rotation = qy;
            _rings[2].rotation = qz;

            Paint(0, Plugin.XGizmoColor.Value, Plugin.EmissionFactorX.Value, highlight == RotState.AxisX);
            Paint(1, Plugin.YGizmoColor.Value, Plugin.EmissionFactorY.Value, highlight == RotState.AxisY);
            Paint(2, Plugin.ZGizmoColor.Value, Plugin.EmissionFactorZ.Value, highlight == RotState.AxisZ);
        }

        private static void Paint(int i, Color c, float emission, bool active)
        {
            c.a = Plugin.GizmoOpacity.Value;
            // The highlighted axis gets 60% more opacity, capped at 1.
            if (active) c.a = Mathf.Min(1f, c.a * 1.6f);
            c.a *= _introAlpha;
            // Emission is multiplied by the intro alpha too; otherwise a faded ring would still
            // glow.
            emission *= _introAlpha;

            var mat = _mats[i];
            mat.color = c;
            mat.SetColor("_EmissionColor", new Color(c.r, c.g, c.b, 1f) * emission);
        }

        // Half the diagonal of the ghost renderers' combined bounds, clamped.
        private static float ComputeRadius(GameObject ghost)
        {
            var renderers = ghost.GetComponentsInChildren<Renderer>();
            // A ghost with no renderers gets the default radius of 1.5.
            if (renderers.Length == 0) return 1.5f;
            var bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
            // The extents are half the box's size, so their magnitude is half the diagonal. For
            // example, a 2 × 2 × 1 box gives 1.5. The clamp keeps the result between 0.75 and 6.
            return Mathf.Clamp(bounds.extents.magnitude, 0.75f, 6f);
        }

        private static void Build()
        {
            Shader shader = Shader.Find("Standard") ?? Shader.Find("Sprites/Default");
            if (shader == null)
            {
                Plugin.Log.LogWarning("No shader found for the gizmo circles; disabling them.");
                // Turning the setting off keeps the gizmo from trying to build again on later
                // frames.
                Plugin.ShowGizmo.Value = false;
                return;
            }

            _root = new GameObject("LanreDor");
            // Keeping the root across scene loads lets the cached rings, materials and hook stay
            // valid.
            UnityEngine.Object.DontDestroyOnLoad(_root);
            _root.layer = 2; // Ignore Raycast

            _rings = new Transform[3];
            _mats = new Material[3];
            _mesh = BuildArrowRing(Plugin.GizmoLineThickness.Value);
            _meshSignature = MeshSignature();

            for (int i = 0; i < 3; i++)
            {
                var go = new GameObject("Ring" + "XYZ"[i]);
                go.layer = 2;
                go.transform.SetParent(_root.transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = _mesh;
                var mr = go.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;

                var mat = new Material(shader);
                mat.SetFloat("_Mode", 2f); // Fade: predictable alpha blending
                mat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                mat.SetInt("_ZWrite", 0);
                mat.DisableKeyword("_ALPHATEST_ON");
                mat.EnableKeyword("_ALPHABLEND_ON");
                mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                mat.EnableKeyword("_EMISSION");
                mat.renderQueue = 3000; // transparent: drawn after the pieces
                mr.sharedMaterial = mat;

                _rings[i] = go.transform;
                _mats[i] = mat;
            }

            // The three move lines share one material; their mesh is set when first shown.
            _moveMat = new Material(shader);
            _moveMat.SetFloat("_Mode", 2f);
            _moveMat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            _moveMat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            _moveMat.SetInt("_ZWrite", 0);
            _moveMat.DisableKeyword("_ALPHATEST_ON");
            _moveMat.EnableKeyword("_ALPHABLEND_ON");
            _moveMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            _moveMat.EnableKeyword("_EMISSION");
            _moveMat.renderQueue = 3000;

            _moveLines = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                var go = new GameObject("MoveLine" + i);
                go.layer = 2; // Ignore Raycast
                go.transform.SetParent(_root.transform, false);
                go.AddComponent<MeshFilter>();
                var mr = go.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                mr.sharedMaterial = _moveMat;
                go.SetActive(false);
                _moveLines[i] = go;
            }
        }

        private static void HideMoveLines()
        {
            for (int i = 0; i < 3; i++) if (_moveLines[i].activeSelf) _moveLines[i].SetActive(false);
        }

        // Move-line shape settings from the config.
        private static MoveLineGeometry.Settings MoveSettings() => new MoveLineGeometry.Settings
        {
            Length = Plugin.MoveLineLength.Value,
            Thickness = Plugin.MoveLineThickness.Value,
            HeadSize = Plugin.MoveLineHeadSize.Value,
            HeadLength = Plugin.MoveLineHeadLength.Value,
            HeadWidth = Plugin.MoveLineHeadWidth.Value,
            HeadOffset = Plugin.MoveLineHeadOffset.Value,
            StemSize = Plugin.MoveLineStemSize.Value,
            StemLength = Plugin.MoveLineStemLength.Value,
            StemWidth = Plugin.MoveLineStemWidth.Value,
            Dashes = Plugin.MoveLineDashes.Value,
            DashFill = Plugin.MoveLineDashFill.Value,
            DashWidth = Plugin.MoveLineDashWidth.Value,
        };

        // The mesh depends only on the shape settings; position, direction, color and
        // visibility are applied every frame.
        private static int MoveSignature()
        {
            var s = MoveSettings();
            var h = new HashCode();
            h.Add(s.Length); h.Add(s.Thickness); h.Add(s.HeadSize); h.Add(s.HeadLength);
            h.Add(s.HeadWidth); h.Add(s.HeadOffset); h.Add(s.StemSize); h.Add(s.StemLength);
            h.Add(s.StemWidth); h.Add(s.Dashes); h.Add(s.DashFill); h.Add(s.DashWidth);
            return h.ToHashCode();
        }

        // Shows the move line of the moving axis, or of the configured preview axis (all three
        // when none is chosen), turned with the ghost and offset from its centre.
        private static void ShowMoveLine(GameObject ghost, int movingAxis)
        {
            for (int i = 0; i < 3; i++) _rings[i].gameObject.SetActive(false);

            int sig = MoveSignature();
            if (_moveMesh == null || sig != _moveSignature)
            {
                Mesh old = _moveMesh;
                _moveMesh = BuildMoveLine();
                _moveSignature = sig;
                for (int i = 0; i < 3; i++) _moveLines[i].GetComponent<MeshFilter>().sharedMesh = _moveMesh;
                // Every line is pointed at the new mesh before the old one is destroyed.
                if (old != null) UnityEngine.Object.Destroy(old);
            }

            int shown = movingAxis >= 0
                ? movingAxis
                : Array.IndexOf(Plugin.PreviewAxisNames, Plugin.MoveLinePreviewAxis.Value) is var preview && preview > 0 ? preview - 1 : 3;
            Quaternion rot = ghost.transform.rotation;
            Vector3 offset = new Vector3(Plugin.MoveLineOffsetX.Value, Plugin.MoveLineOffsetY.Value, Plugin.MoveLineOffsetZ.Value);
            // Undo the gizmo's scale so the lines don't inherit it.
            float scale = Mathf.Max(0.0001f, _root.transform.localScale.x);
            // The lines are children of the scaled root, so the world-space difference is divided
            // by the root's scale to get a local position. For example, a 0.3 m offset at scale 2
            // becomes 0.15 locally. The floor on scale keeps a zero scale from dividing by zero.
            Vector3 center = (OffsetState.CenterWorld(ghost) - _root.transform.position + rot * offset) / scale;

            for (int i = 0; i < 3; i++)
            {
                var line = _moveLines[i];
                bool active = shown == 3 || shown == i;
                if (line.activeSelf != active) line.SetActive(active);
                if (!active) continue;
                // Line 0 runs along forward, line 1 along right and line 2 along up, each turned
                // by the ghost's rotation.
                Vector3 dir = i == 1 ? Vector3.right
                    : i == 2 ? Vector3.up : Vector3.forward;
                // The mesh is built along +X; rotate it to the axis.
                line.transform.rotation = rot * Quaternion.FromToRotation(Vector3.right, dir);
                line.transform.localScale = Vector3.one / scale;
                line.transform.localPosition = center;
            }

            Color c = Plugin.MoveLineColor.Value;
            _moveMat.color = c;
            _moveMat.SetColor("_EmissionColor", new Color(c.r, c.g, c.b, 1f) * Plugin.MoveLineBrightness.Value);
        }

        private static Mesh BuildMoveLine()
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            MoveLineGeometry.Build(MoveSettings(), verts, norms, tris);
            // Both windings, so both sides render.
            int front = tris.Count;
            // Each triangle is added a second time with its last two indices swapped, which flips
            // the winding. The mesh then shows from both sides without a two-sided shader. The
            // normals still point outward.
            for (int i = 0; i < front; i += 3) { tris.Add(tris[i]); tris.Add(tris[i + 2]); tris.Add(tris[i + 1]); }
            var mesh = new Mesh { name = "MivorioGizmoMoveLine" };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        // One ring on the unit circle in the local XZ plane: four evenly spaced curved arrows
        // with four short dashes in each gap; each axis gets its own rotated copy.
        private static Mesh BuildArrowRing(float thickness)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();

            float shaft = 0.010f * thickness * Plugin.ArrowShaftThickness.Value;
            float headScale = Plugin.ArrowHeadSize.Value;
            float headHalf = (0.02f + 0.015f * thickness) * headScale;
            // Half the arrow's arc length in radians.
            float halfArrow = Plugin.ArrowLengthDegrees.Value * 0.5f * Mathf.Deg2Rad;
            float headLength = 0.06f * headScale * Plugin.ArrowHeadLength.Value;
            // The cap of 80% of the half arc keeps the shaft range lo..hi from inverting. Without
            // it the two heads could cross.
            headLength = Mathf.Min(headLength, halfArrow * 0.8f); // the two heads can't overlap

            float quarter = Mathf.PI * 0.5f;
            // Four arrows take up 2·halfArrow each per quarter turn. A length above 90° makes the
            // gap negative, and the dashes then fall over the arrows.
            float gap = quarter - 2f * halfArrow;
            float dashHalf = Plugin.DashLengthDegrees.Value * 0.5f * Mathf.Deg2Rad; // half a dash's length
            float dashThickness = 0.006f * thickness * Plugin.DashThickness.Value;
            // Margin between an arrow and the first and last dash of its gap.
            float edge = Mathf.Min(quarter * 0.1f, gap * 0.2f);

            for (int i = 0; i < 4; i++)
            {
                // Arrows are centred at 45°, 135°, 225° and 315°.
                float center = 0.25f * Mathf.PI + i * quarter;
                AddCurvedArrow(verts, norms, tris, center, halfArrow, shaft, headHalf, headLength);
                float start = center + halfArrow;
                for (int j = 0; j < 4; j++)
                {
                    // Four dashes per gap are spread evenly from the start margin to the end
                    // margin. With edge e, their centres sit at e, e + (gap − 2e)/3, and so on up
                    // to gap − e past the arrow's end.
                    float c = start + edge + j * (gap - 2f * edge) / 3f;
                    AddCapsuleArc(verts, norms, tris, c - dashHalf, c + dashHalf, dashThickness);
                }
            }

            // Both windings, so both sides render.
            int n = tris.Count;
            for (int i = 0; i < n; i += 3) { tris.Add(tris[i]); tris.Add(tris[i + 2]); tris.Add(tris[i + 1]); }

            var mesh = new Mesh { name = "MivorioGizmoArrowRing" };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        // Curve parameter u → point on a unit ring in the local XZ plane.
        private static Vector3 RingPoint(float u) => new(Mathf.Cos(u), 0f, Mathf.Sin(u));

        // A curved square shaft along the ring, shortened by headLength at both ends, with a
        // pyramid head at each end pointing along the ring's tangent.
        private static void AddCurvedArrow(List<Vector3> verts, List<Vector3> norms, List<int> tris,
            float c, float halfArrow, float shaftHalf, float headHalf, float headLength)
        {
            float lo = c - halfArrow + headLength;
            float hi = c + halfArrow - headLength;

            AddSquareArc(verts, norms, tris, lo, hi, shaftHalf);

            Vector3 tipTangent = new(-Mathf.Sin(hi), 0f, Mathf.Cos(hi));
            Vector3 backTangent = new(-Mathf.Sin(lo), 0f, Mathf.Cos(lo));
            AddPyramid(verts, norms, tris, RingPoint(hi), RingPoint(hi) + tipTangent * headLength, tipTangent, headHalf);
            // The back head points against the tangent, so the two heads point in opposite
            // directions.
            AddPyramid(verts, norms, tris, RingPoint(lo), RingPoint(lo) - backTangent * headLength, backTangent, headHalf);
        }

        // Side axes for a direction: world up, and the horizontal perpendicular to the direction.
        private static void SideAxes(Vector3 dir, out Vector3 side, out Vector3 up)
        {
            up = Vector3.up;
            // The cross product is zero when dir is vertical. On this ring the tangents are always
            // horizontal, so that case does not arise.
            side = Vector3.Cross(dir, up).normalized;
        }

        // A square tube along the ring from u0 to u1, in segments of about 4 degrees.
        private static void AddSquareArc(List<Vector3> verts, List<Vector3> norms, List<int> tris,
            float u0, float u1, float half)
        {
            // 4° in radians works out to π/45.
            const float chord = 4f * 0.25f * Mathf.PI / 45f; // segment length in radians
            // At least two segments are always made, even for a very short arc.
            int steps = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(u1 - u0) / chord));
            Vector3 side = Vector3.up; // the ring stays horizontal
            Vector3[] prev = null;
            Vector3 prevCenter = Vector3.zero;
            for (int i = 0; i <= steps; i++)
            {
                Vector3 center = RingPoint(Mathf.Lerp(u0, u1, i / (float)steps));
                // The ring's centre point, being a unit radial vector, serves as the section's
                // side axis, and world up serves as its other axis.
                Vector3[] cur = Section(center, center, side, half);
                if (prev != null)
                {
                    Vector3 mid = (prevCenter + center) * 0.5f;
                    for (int k = 0; k < 4; k++)
                    {
                        int k1 = (k + 1) % 4;
                        AddFlatTriangle(verts, norms, tris, prev[k], prev[k1], cur[k1], mid);
                        AddFlatTriangle(verts, norms, tris, prev[k], cur[k1], cur[k], mid);
                    }
                }
                prev = cur;
                prevCenter = center;
            }
        }

        // A square-based pyramid: base of half-size half around baseCenter, facing dir, tip at apex.
        private static void AddPyramid(List<Vector3> verts, List<Vector3> norms, List<int> tris,
            Vector3 baseCenter, Vector3 apex, Vector3 dir, float half)
        {
            SideAxes(dir, out Vector3 side, out Vector3 up);
            Vector3[] baseCorners = Section(baseCenter, side, up, half);
            Vector3 inside = baseCenter + (apex - baseCenter) * 0.25f;
            for (int k = 0; k < 4; k++)
                AddFlatTriangle(verts, norms, tris, apex, baseCorners[k], baseCorners[(k + 1) % 4], inside);
            AddFlatTriangle(verts, norms, tris, baseCorners[0], baseCorners[1], baseCorners[2], inside);
            AddFlatTriangle(verts, norms, tris, baseCorners[0], baseCorners[2], baseCorners[3], inside);
        }

        // The four corners of a square around center, spanned by side and up.
        private static Vector3[] Section(Vector3 center, Vector3 side, Vector3 up, float half) => new[]
        {
            center + side * half + up * half,
            center - side * half + up * half,
            center - side * half - up * half,
            center + side * half - up * half,
        };

        // One flat-shaded triangle; unit normal pointing away from 'inside'.
        private static void AddFlatTriangle(List<Vector3> verts, List<Vector3> norms, List<int> tris,
            Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Vector3 n = Vector3.Cross(b - a, c - a).normalized;
            // The normal is flipped when it faces the interior reference point. This way it points
            // outward whatever order the vertices come in.
            if (Vector3.Dot(n, (a + b + c) / 3f - inside) < 0f) n = -n;
            int i = verts.Count;
            verts.Add(a); verts.Add(b); verts.Add(c);
            norms.Add(n); norms.Add(n); norms.Add(n);
            tris.Add(i); tris.Add(i + 1); tris.Add(i + 2);
        }

        // A rounded bar from u0 to u1 along the ring, with rounded caps at both ends.
        private static void AddCapsuleArc(List<Vector3> verts, List<Vector3> norms, List<int> tris,
            float u0, float u1, float r)
        {
            const int seg = 8; // sides around the bar's axis
            const float chord = 4f * 0.25f * Mathf.PI / 45f; // segment length in radians
            // At least one segment is always made, so a dash of zero length still gets a body
            // between its caps.
            int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(u1 - u0) / chord));

            float dir = u1 >= u0 ? 1f : -1f;
            Vector3 up = Vector3.up;
            var rowVerts = new List<Vector3[]>();
            var rowNorms = new List<Vector3[]>();
            Action<float, float, Vector3> addRow = (u, phi, outward) =>
            {
                Vector3 center = RingPoint(u);
                var p = new Vector3[seg];
                var nm = new Vector3[seg];
                for (int j = 0; j < seg; j++)
                {
                    float theta = j / (float)seg * Mathf.PI * 2f;
                    // For a point on the unit ring, center is also its outward radial direction.
                    // Together with up it spans the plane the bar's cross-section lies in.
                    Vector3 s = center * Mathf.Cos(theta) + up * Mathf.Sin(theta);
                    Vector3 o = outward * Mathf.Cos(phi) + s * Mathf.Sin(phi);
                    p[j] = center + o * r;
                    nm[j] = o;
                }
                rowVerts.Add(p);
                rowNorms.Add(nm);
            };

            Vector3 back = dir * new Vector3(-Mathf.Sin(u0), 0f, Mathf.Cos(u0));
            Vector3 front = dir * new Vector3(-Mathf.Sin(u1), 0f, Mathf.Cos(u1));
            // The three cap rows at each end narrow from the full radius (phi = 90°) to a point
            // (phi = 0) along the tangent. This rounds off the end.
            for (int i = 3; i >= 1; i--) addRow(u0, Mathf.PI * 0.5f * (1f - i / 3f), -back);
            for (int i = 0; i <= steps; i++) addRow(Mathf.Lerp(u0, u1, i / (float)steps), Mathf.PI * 0.5f, Vector3.zero);
            for (int i = 1; i <= 3; i++) addRow(u1, Mathf.PI * 0.5f * (1f - i / 3f), front);

            int baseIndex = verts.Count;
            for (int r0 = 0; r0 < rowVerts.Count; r0++)
            {
                verts.AddRange(rowVerts[r0]);
                norms.AddRange(rowNorms[r0]);
            }
            // Each pair of rows is joined by a band of quads. The rows were appended in order from
            // the back cap through the body to the front cap.
            for (int r0 = 0; r0 < rowVerts.Count - 1; r0++)
                for (int j = 0; j < seg; j++)
                {
                    int j1 = (j + 1) % seg;
                    int a = baseIndex + r0 * seg + j, b = baseIndex + r0 * seg + j1;
                    int c = baseIndex + (r0 + 1) * seg + j, d = baseIndex + (r0 + 1) * seg + j1;
                    tris.Add(a); tris.Add(b); tris.Add(c);
                    tris.Add(b); tris.Add(d); tris.Add(c);
                }
        }
    }
}
