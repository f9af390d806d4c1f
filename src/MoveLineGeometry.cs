/*
 * Generates mesh data for a double-headed dashed arrow lying along the local X axis and centred on
 * the origin. The arrow has a pyramid head at each end, a capsule stem running inward from each
 * head, and evenly spaced capsule dashes between the stems. Build sizes every part from the
 * Settings multipliers and the Base constants, then calls AddPyramid and AddCapsule. These append
 * vertices, normals and triangle indices to the caller's lists, with indices offset by the list
 * counts on entry, so existing data stays valid. Pyramids use flat faces with unshared vertices;
 * capsules use smooth rings of shared vertices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanreDor
{
    internal static class MoveLineGeometry
    {
        /// <summary>
        /// These are the head and stem sizes at multipliers of 1. BaseRadius is the radius of stem
        /// and dash capsules at multipliers of 1.
        /// </summary>
        public const float BaseHeadLength = 0.07f;
        public const float BaseHeadHalfWidth = 0.04f;
        public const float BaseStemLength = 0.2f;
        public const float BaseRadius = 0.006f;

        public static void Build(Settings s, List<Vector3> verts, List<Vector3> norms, List<int> tris)
        {
            float headLength = BaseHeadLength * s.HeadSize * s.HeadLength;
            float headHalfWidth = BaseHeadHalfWidth * s.HeadSize * s.HeadWidth;
            // A StemSize of zero or less, including the zero of a default Settings value, counts
            // as 1.
            float stemSize = s.StemSize > 0f ? s.StemSize : 1f;
            float stemRadius = BaseRadius * s.Thickness * s.StemWidth * stemSize;
            float dashRadius = BaseRadius * s.Thickness * s.DashWidth;
            // Each tip sits Length + HeadOffset from the origin on both sides, at least 0.1. The
            // head is then capped at 60% of that distance, so headBase stays at least 40% of tip
            // and never crosses the origin. Example: Length 1, HeadOffset 0 and unit head
            // multipliers give tip 1, headLength 0.07 and headBase 0.93.
            float tip = Mathf.Max(0.1f, s.Length + s.HeadOffset);
            headLength = Mathf.Min(headLength, tip * 0.6f);
            float headBase = tip - headLength;

            // The right head points to +X and the left one mirrors it to -X; both use
            // headHalfWidth for their square base.
            AddPyramid(verts, norms, tris, new Vector3(headBase, 0f, 0f), new Vector3(tip, 0f, 0f), Vector3.right, headHalfWidth);
            AddPyramid(verts, norms, tris, new Vector3(-headBase, 0f, 0f), new Vector3(-tip, 0f, 0f), Vector3.left, headHalfWidth);

            // The stem is capped at 80% of headBase so the dashes always keep some room.
            // Continuing the example, StemLength 1 gives a stem 0.2 long against a cap of 0.744.
            float stemLength = Mathf.Clamp(BaseStemLength * s.StemLength * stemSize, 0f, headBase * 0.8f);
            if (stemLength > 0.001f)
            {
                // A capsule's rounded ends reach stemRadius past each end point, so the inner
                // point is pulled back by that radius. The rounded inner end then stops exactly
                // stemLength from the head base, while the outer end overlaps the head.
                float stemSpan = Mathf.Max(0f, stemLength - stemRadius);
                AddCapsule(verts, norms, tris, new Vector3(headBase, 0f, 0f), new Vector3(headBase - stemSpan, 0f, 0f), stemRadius);
                AddCapsule(verts, norms, tris, new Vector3(-headBase, 0f, 0f), new Vector3(-headBase + stemSpan, 0f, 0f), stemRadius);
            }

            // The space between the inner stem ends holds n dashes and n + 1 equal gaps, one of
            // them at each end. DashFill is the dash share of each dash-plus-gap, and gapRatio is
            // gap length over dash length.
            int dashes = Mathf.Max(1, s.Dashes);
            float fill = Mathf.Clamp(s.DashFill, 0.1f, 0.95f);
            float gapRatio = (1f - fill) / fill;
            float span = 2f * (headBase - stemLength);
            if (span <= 0.001f)
            {
                return;
            }
            // Example: span 2 × (0.93 − 0.2) = 1.46, with 3 dashes and DashFill 0.5, gives
            // gapRatio 1 and dashLength 1.46 / 7 ≈ 0.209, the same as the gap. The first dash
            // starts at −0.73 + 0.209 ≈ −0.521, and the last ends near 0.521, leaving the final
            // gap up to 0.73.
            float dashLength = span / (dashes + (dashes + 1) * gapRatio);
            float gap = dashLength * gapRatio;
            float start = -(headBase - stemLength) + gap;
            for (int i = 0; i < dashes; i++)
            {
                float dashStart = start + i * (dashLength + gap);
                // The rounded ends again add dashRadius at both ends, so the straight core shrinks
                // by two radii to keep each dash's total length equal to dashLength. A dash
                // shorter than two radii becomes a sphere of dashRadius centred in its slot.
                float core = Mathf.Max(0f, dashLength - 2f * dashRadius);
                float from = dashStart + Mathf.Min(dashRadius, dashLength * 0.5f);
                AddCapsule(verts, norms, tris, new Vector3(from, 0f, 0f), new Vector3(from + core, 0f, 0f), dashRadius);
            }
        }

        /// <summary>
        /// Builds the frame from a fixed world up, so dir must not be vertical. Build passes only
        /// right and left, giving side = forward for right and back for left.
        /// </summary>
        private static void SideAxes(Vector3 dir, out Vector3 side, out Vector3 up)
        {
            up = Vector3.up;
            side = Vector3.Cross(dir, up).normalized;
        }

        /// <summary>
        /// The corners of a square with half-side `half` around center are listed in order around
        /// the square, so consecutive corners share an edge.
        /// </summary>
        private static Vector3[] Section(Vector3 center, Vector3 side, Vector3 up, float half)
        {
            return new Vector3[]
            {
                center + side * half + up * half,
                center - side * half + up * half,
                center - side * half - up * half,
                center + side * half - up * half
            };
        }

        /// <summary>
        /// Three unshared vertices all carry the face normal, which gives flat shading. The normal
        /// is flipped when it points toward `inside`, so it faces outward whatever order a, b and c
        /// come in. The index order itself is left unchanged.
        /// </summary>
        private static void AddFlatTriangle(List<Vector3> verts, List<Vector3> norms, List<int> tris, Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
            if (Vector3.Dot(normal, (a + b + c) / 3f - inside) < 0f)
            {
                normal = -normal;
            }
            int first = verts.Count;
            verts.Add(a);
            verts.Add(b);
            verts.Add(c);
            norms.Add(normal);
            norms.Add(normal);
            norms.Add(normal);
            tris.Add(first);
            tris.Add(first + 1);
            tris.Add(first + 2);
        }

        private static void AddPyramid(List<Vector3> verts, List<Vector3> norms, List<int> tris, Vector3 baseCenter, Vector3 apex, Vector3 dir, float half)
        {
            Vector3 side, up;
            SideAxes(dir, out side, out up);
            Vector3[] corners = Section(baseCenter, side, up, half);
            // A point a quarter of the way from base to apex lies inside the pyramid and serves as
            // the reference for turning every face normal outward.
            Vector3 inside = baseCenter + (apex - baseCenter) * 0.25f;
            // Four sides join the apex to consecutive base corners, then two triangles close the
            // square base: 6 triangles and 18 vertices per head.
            for (int i = 0; i < 4; i++)
            {
                AddFlatTriangle(verts, norms, tris, apex, corners[i], corners[(i + 1) % 4], inside);
            }
            AddFlatTriangle(verts, norms, tris, corners[0], corners[1], corners[2], inside);
            AddFlatTriangle(verts, norms, tris, corners[0], corners[2], corners[3], inside);
        }

        private static void AddCapsule(List<Vector3> verts, List<Vector3> norms, List<int> tris, Vector3 p0, Vector3 p1, float r)
        {
            Vector3 delta = p1 - p0;
            // A zero-length segment falls back to the X axis so the ring frame stays defined.
            Vector3 dir = delta.sqrMagnitude > 1e-10f ? delta.normalized : Vector3.right;
            Vector3 s1 = Vector3.Cross(dir, Vector3.up);
            // When dir is parallel to world up the cross product vanishes, so forward is used
            // instead. Either way, s1 and s2 end up as unit vectors at right angles to dir and to
            // each other.
            if (s1.sqrMagnitude < 1e-06f)
            {
                s1 = Vector3.Cross(dir, Vector3.forward);
            }
            s1.Normalize();
            Vector3 s2 = Vector3.Cross(dir, s1);
            List<Vector3[]> rowVerts = new List<Vector3[]>();
            List<Vector3[]> rowNorms = new List<Vector3[]>();

            // Adds 8 points at distance r from center, with phi measured from the outward axis.
            // Phi 0 collapses the ring onto the cap's pole, and half pi gives the full equator,
            // where a zero outward vector leaves the normals purely radial.
            void AddRing(Vector3 center, float phi, Vector3 outward)
            {
                Vector3[] ringVerts = new Vector3[8];
                Vector3[] ringNorms = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    float angle = i / 8f * Mathf.PI * 2f;
                    Vector3 radial = s1 * Mathf.Cos(angle) + s2 * Mathf.Sin(angle);
                    Vector3 normal = outward * Mathf.Cos(phi) + radial * Mathf.Sin(phi);
                    ringVerts[i] = center + normal * r;
                    ringNorms[i] = normal;
                }
                rowVerts.Add(ringVerts);
                rowNorms.Add(ringNorms);
            }

            bool degenerate = delta.sqrMagnitude <= 1e-10f;
            const float halfPi = Mathf.PI * 0.5f;
            // Rows run from the p0 pole through phi π/6 and π/3 to the p0 equator, then through
            // the p1 equator and the mirrored cap to the p1 pole. That makes 8 rows, or 7 when p0
            // and p1 coincide and the result is a sphere.
            for (int k = 3; k >= 1; k--)
            {
                AddRing(p0, halfPi * (1f - k / 3f), -dir);
            }
            AddRing(p0, halfPi, Vector3.zero);
            if (!degenerate)
            {
                AddRing(p1, halfPi, Vector3.zero);
            }
            for (int k = 1; k <= 3; k++)
            {
                AddRing(p1, halfPi * (1f - k / 3f), dir);
            }

            int first = verts.Count;
            for (int row = 0; row < rowVerts.Count; row++)
            {
                verts.AddRange(rowVerts[row]);
                norms.AddRange(rowNorms[row]);
            }
            // Each pair of adjacent rows is joined by 8 quads of two triangles. With 8 rows that
            // gives 7 bands, 112 triangles and 64 vertices.
            for (int row = 0; row < rowVerts.Count - 1; row++)
            {
                for (int i = 0; i < 8; i++)
                {
                    int next = (i + 1) % 8;
                    int a = first + row * 8 + i;
                    int b = first + row * 8 + next;
                    int c = first + (row + 1) * 8 + i;
                    int d = first + (row + 1) * 8 + next;
                    tris.Add(a);
                    tris.Add(b);
                    tris.Add(c);
                    tris.Add(b);
                    tris.Add(d);
                    tris.Add(c);
                }
            }
        }

        /// <summary>
        /// Holds the shape inputs read by Build. Length and HeadOffset set the tip distance
        /// directly, and the other floats scale the Base constants. Dashes is the dash count, and
        /// DashFill is the dash share of each dash-plus-gap slot.
        /// </summary>
        internal struct Settings
        {
            public float Length;
            public float Thickness;
            public float HeadSize;
            public float HeadLength;
            public float HeadWidth;
            public float HeadOffset;
            public float StemSize;
            public float StemLength;
            public float StemWidth;
            public int Dashes;
            public float DashFill;
            public float DashWidth;
        }
    }
}
