/*
 * Rasterises six 128×128 gizmo icons in code. Build fills three Shapes sets with capsule segments
 * and triangles in pixel coordinates: axis marks, arrows and a shading overlay. Render tests each
 * pixel against them, first with a cheap grown hit and then with 2×2 supersampling. Coverage
 * counts become alphas that Over stacks as tinted face, axis colour and then a darker glyph
 * colour. Make uploads the pixels into a mipmapped sprite; the Shapes sets are filled once per
 * Render and only read by Hit afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanreDor
{
    /// <summary>
    /// The little arrow icons drawn at the tip of each gizmo handle.
    ///
    /// Coordinates are in Unity UV space: bottom-left origin, +y up.
    ///
    /// Axis icons ({0,1,2}: X left/right, Y up/down, Z towards/away) and move
    /// icons ({3,4,5}: sideways, vertical, depth), the move icons drawn in the
    /// Move colour.
    /// </summary>
    internal static class AxisIcons
    {
        // 2x2 supersampled coverage per pixel.
        private const int Size = 128, Samples = 2;

        public static readonly Color X = new Color(0.95f, 0.36f, 0.27f, 1.0f),
                                     Y = new Color(0.30f, 0.80f, 0.40f, 1.0f),
                                     Z = new Color(0.28f, 0.58f, 1.00f, 1.0f),
                                     Move = new Color(1.00f, 0.78f, 0.20f, 1.0f);
        /// <summary>
        /// Render clamps the axis into 0..MoveDepth, so Count is one past the last valid index.
        /// </summary>
        public const int MoveSideways = 3, MoveVertical = 4, MoveDepth = 5;
        public const int Count = 6;
        /// <summary>
        /// All lengths here are in texture pixels of the 128-pixel icon; thicknesses are full
        /// widths and are halved when turned into capsules.
        /// </summary>
        private const float ArcThickness = 14f, AxisThickness = 8f;
        private const float HeadLength = 28f, HeadHalfWidth = 17f;
        private const float MoveShaft = 6f, MoveHeadLength = 26f, MoveHeadHalfWidth = 24f;
        private const float MoveHeadNotch = 7f, MoveHeadRound = 2f, MoveDashLength = 14f;
        /// <summary>
        /// Peak opacity of the axis line or dot layer, scaled by its sample coverage in Render.
        /// </summary>
        private const float AxisAlpha = 0.72f;
        private static Vector2[] NotchedHeadPoints(
            Vector2 tip, Vector2 direction, float length, float halfWidth, float notch)
        {
            // 4 points: tip, one barb, the notch point pushed forward from the
            // base by the notch depth, the other barb.
            direction.Normalize();
            // Left-hand normal of the direction. Rotation keeps the point order tip, left barb,
            // notch, right barb counter-clockwise, and InsetPolygon relies on that to move corners
            // inward.
            Vector2 perpendicular = new Vector2(-direction.y, direction.x);
            Vector2 head = tip - direction * length;
            Vector2 barbLeft = head + perpendicular * halfWidth;
            // The notch point sits on the axis, notch pixels from the base toward the tip, which
            // makes the outline concave there; length 40 with notch 11 puts it 29 px behind the
            // tip.
            Vector2 notchOut = head + direction * notch;
            Vector2 barbRight = head - perpendicular * halfWidth;
            return new[] { tip, barbLeft, notchOut, barbRight };
        }
        private static void NotchedHeadRightHalf(
            Vector2 tip, Vector2 direction, float length, float halfWidth, float notch,
            out Vector2 mouth, out Vector2 barb, out Vector2 notchOut)
        {
            // Right half: tip, the barb further right, the notch point
            Vector2[] p = NotchedHeadPoints(tip, direction, length, halfWidth, notch);
            mouth = p[0];
            // Takes whichever barb has the larger x, so the result is the screen-right half only
            // for heads pointing up or down, which is how Build uses it.
            barb = p[1].x >= p[3].x ? p[1] : p[3];
            notchOut = p[2];
        }
        private static Vector2[] InsetPolygon(Vector2[] p, float r)
        {
            // Move each corner r px along its two edge normals
            int n = p.Length;
            Vector2[] output = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                // Neighbours wrap around, so corner 0 pairs with the last point.
                Vector2 a = p[(i + n - 1) % n], c = p[i], b = p[(i + 1) % n];
                Vector2 incoming = (c - a).normalized, outgoing = (b - c).normalized;
                Vector2 outward1 = new Vector2(-incoming.y, incoming.x), outward2 = new Vector2(-outgoing.y, outgoing.x);
                // Scaling the summed normals by r/(1+dot) puts the new corner r px from both
                // edges. For a right angle dot is 0 and the offset is r along each normal; for a
                // straight run dot is 1 and the offset is r along the shared normal. For
                // counter-clockwise heads the left normals point inward, so a positive r shrinks
                // the shape.
                output[i] = c + (outward1 + outward2) * (r / (1f + Vector2.Dot(outward1, outward2)));
            }
            return output;
        }
        private static Vector2 Point(Vector2 c, float rx, float ry, float a)
        {
            // Point on an axis-aligned ellipse at an angle in degrees, counter-clockwise from +x
            // in this y-up space.
            float r = a * Mathf.Deg2Rad;
            return new Vector2(c.x + Mathf.Cos(r) * rx, c.y + Mathf.Sin(r) * ry);
        }
        private static Vector2 Tangent(float rx, float ry, float a)
        {
            float r = a * Mathf.Deg2Rad;
            // Derivative of Point with respect to the angle: it points the way increasing angles
            // travel and is not normalised.
            return new Vector2(-Mathf.Sin(r) * rx, Mathf.Cos(r) * ry);
        }
        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len2 = d.sqrMagnitude;
            // Clamped projection parameter. A near-zero-length segment falls back to its start
            // point, which is how Dot becomes a disc.
            float t = len2 < 1e-6f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, d) / len2);
            return Vector2.Distance(p, a + d * t);
        }
        private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y),
                  d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y),
                  d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
            // Inside when the three edge tests never disagree in sign. Zeros count as inside, so
            // points on an edge hit and either winding works.
            bool neg = d1 < 0f || d2 < 0f || d3 < 0f, pos = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(neg && pos);
        }
        /// <summary>
        /// Segments are capsules of radius Half whose boxes are already widened by Half. Triangle
        /// boxes are exact, and Hit adds its grow margin to both.
        /// </summary>
        private struct Segment { public Vector2 A, B; public float Half, MinX, MaxX, MinY, MaxY; }
        private struct Triangle { public Vector2 A, B, C; public float MinX, MaxX, MinY, MaxY; }
        /// <summary>
        /// Vector shape list: drawing calls only append segments and triangles, and Hit reports
        /// whether a point lies within any of them plus a margin.
        /// </summary>
        private sealed class Shapes
        {
            private readonly List<Segment> _segments = new List<Segment>();
            private readonly List<Triangle> _triangles = new List<Triangle>();

            public void Line(Vector2 a, Vector2 b, float thickness)
            {
                float half = thickness * 0.5f;
                _segments.Add(new Segment
                {
                    A = a, B = b, Half = half,
                    MinX = Mathf.Min(a.x, b.x) - half, MaxX = Mathf.Max(a.x, b.x) + half,
                    MinY = Mathf.Min(a.y, b.y) - half, MaxY = Mathf.Max(a.y, b.y) + half
                });
            }

            /// <summary>
            /// A zero-length segment with thickness 2r, i.e. a disc of the given radius.
            /// </summary>
            public void Dot(Vector2 center, float radius) => Line(center, center, radius * 2f);

            public void Dash(Vector2 center, Vector2 direction, float length, float thickness)
            {
                // Centered dash with rounded ends.
                direction.Normalize();
                // Round caps add half the thickness at each end, so the core is shortened by that
                // much: length 14 with thickness 6 gives a core of 8 and a total of 14. When
                // length is below thickness the core is empty and the thickness drops to length,
                // leaving a disc of that diameter.
                float half = Mathf.Max(0f, (length - thickness) * 0.5f);
                Line(center - direction * half, center + direction * half, Mathf.Min(thickness, length));
            }

            public void Arc(Vector2 center, float rx, float ry, float a0, float a1, float thickness)
            {
                // About one step per 3°, never fewer than 12; the 130° Y arc takes 44 chords, each
                // drawn as a capsule so the joints stay round.
                int steps = Mathf.Max(12, Mathf.CeilToInt(Mathf.Abs(a1 - a0) / 3f));
                Vector2 previous = Point(center, rx, ry, a0);
                for (int i = 1; i <= steps; i++)
                {
                    Vector2 next = Point(center, rx, ry, Mathf.Lerp(a0, a1, (float)i / steps));
                    Line(previous, next, thickness);
                    previous = next;
                }
            }

            public void Head(Vector2 tip, Vector2 direction, float length, float width)
            {
                direction.Normalize();
                Vector2 perpendicular = new Vector2(-direction.y, direction.x);
                Vector2 head = tip - direction * length;
                // width is applied on each side of the axis, so it acts as a half-width.
                AddTriangle(tip, head + perpendicular * width, head - perpendicular * width);
            }

            public void NotchedHead(Vector2 tip, Vector2 direction, float length, float halfWidth,
                                    float notch, float round)
            {
                Vector2[] q = NotchedHeadPoints(tip, direction, length, halfWidth, notch);
                // With rounding, the outline is shrunk by round and then re-expanded by edge
                // capsules of radius round, which gives rounded corners at roughly the original
                // size.
                if (round > 0f) q = InsetPolygon(q, round);
                // Split along the tip–notch diagonal, which stays inside the concave quad.
                AddTriangle(q[0], q[1], q[2]);
                AddTriangle(q[0], q[2], q[3]);
                if (round > 0f)
                    for (int k = 0; k < 4; k++)
                        Line(q[k], q[(k + 1) % 4], round * 2f);
            }

            public void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
            {
                AddTriangle(a, b, c);
                AddTriangle(a, c, d);
            }

            public void Tri(Vector2 a, Vector2 b, Vector2 c) => AddTriangle(a, b, c);

            public void DashedDoubleArrow(Vector2 a, Vector2 b, float thickness,
                                          float headLength, float headWidth, float notch,
                                          float round, int dashCount, float dashLength, float edgeGap)
            {
                Vector2 direction = (b - a).normalized;
                NotchedHead(a, -direction, headLength, headWidth, notch, round);
                NotchedHead(b, direction, headLength, headWidth, notch, round);
                // Dashes fill the gap between the two head bases, keeping edgeGap clear at each
                // end.
                Vector2 start = a + direction * (headLength + edgeGap);
                float distance = Vector2.Distance(a, b) - 2f * (headLength + edgeGap);
                // Spacing makes the first dash start at start and the last one end where the gap
                // ends. For the sideways arrow, start x is 34, distance is 60 and spacing is (60 −
                // 42) / 2 = 9, giving centres 41, 64 and 87. With one dash the spacing is 0 and
                // that dash sits at the start.
                float spacing = dashCount > 1
                    ? (distance - dashCount * dashLength) / (dashCount - 1)
                    : 0f;
                for (int i = 0; i < dashCount; i++)
                    Dash(start + direction * (dashLength * 0.5f + i * (dashLength + spacing)),
                         direction, dashLength, thickness);
            }

            public void DoubleArrowArc(Vector2 center, float rx, float ry, float a0, float a1,
                                       float thickness, float headLength, float headWidth)
            {
                Arc(center, rx, ry, a0, a1, thickness);
                // Each head is pushed out by its length along the tangent so its base lands on the
                // arc end. The a0 end uses the reversed tangent so both heads point away from the
                // arc.
                Vector2 outward = Tangent(rx, ry, a1).normalized;
                Head(Point(center, rx, ry, a1) + outward * headLength, outward, headLength, headWidth);
                Vector2 clockwise = -Tangent(rx, ry, a0).normalized;
                Head(Point(center, rx, ry, a0) + clockwise * headLength, clockwise, headLength, headWidth);
            }

            public bool Hit(Vector2 p, float grow)
            {
                for (int i = 0; i < _segments.Count; i++)
                {
                    Segment s = _segments[i];
                    // Box rejection before the exact distance test.
                    if (p.x < s.MinX - grow || p.x > s.MaxX + grow ||
                        p.y < s.MinY - grow || p.y > s.MaxY + grow)
                        continue;
                    if (DistanceToSegment(p, s.A, s.B) <= s.Half + grow)
                        return true;
                }
                for (int i = 0; i < _triangles.Count; i++)
                {
                    Triangle t = _triangles[i];
                    if (p.x < t.MinX - grow || p.x > t.MaxX + grow ||
                        p.y < t.MinY - grow || p.y > t.MaxY + grow)
                        continue;
                    if (InTriangle(p, t.A, t.B, t.C))
                        return true;
                    // With a margin, points just outside the triangle still hit if they lie within
                    // grow of an edge.
                    if (grow > 0f && (DistanceToSegment(p, t.A, t.B) <= grow ||
                                      DistanceToSegment(p, t.B, t.C) <= grow ||
                                      DistanceToSegment(p, t.C, t.A) <= grow))
                        return true;
                }
                return false;
            }

            private void AddTriangle(Vector2 a, Vector2 b, Vector2 c)
            {
                _triangles.Add(new Triangle
                {
                    A = a, B = b, C = c,
                    MinX = Mathf.Min(a.x, Mathf.Min(b.x, c.x)), MaxX = Mathf.Max(a.x, Mathf.Max(b.x, c.x)),
                    MinY = Mathf.Min(a.y, Mathf.Min(b.y, c.y)), MaxY = Mathf.Max(a.y, Mathf.Max(b.y, c.y))
                });
            }
        }

        /// <summary>Returns Size*Size pixels for the given axis (UV, origin bottom-left).</summary>
        public static Color32[] Render(int axis)
        {
            // Out-of-range indices are clamped, so any int yields an icon.
            axis = Mathf.Clamp(axis, 0, MoveDepth);
            // Only indices equal to RotState.AxisX, AxisY or AxisZ take those colours; the move
            // indices take Move.
            Color axisColor = axis == RotState.AxisX ? X : axis == RotState.AxisY ? Y : axis == RotState.AxisZ ? Z : Move;
            Shapes axisShapes = new Shapes(), arrows = new Shapes(), shade = new Shapes();
            Build(axis, axisShapes, arrows, shade);
            // face is white moved 18% toward the icon colour and tints the axis marks; glyph is
            // the colour darkened to 78% for the shaded parts.
            Color face = Color.Lerp(Color.white, axisColor, 0.18f);
            Color glyph = new Color(axisColor.r * 0.78f, axisColor.g * 0.78f, axisColor.b * 0.78f, 1f);
            Color32[] output = new Color32[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                    // Every sample point lies within about 0.35 px of the pixel centre, so a
                    // one-pixel margin cannot miss any coverage. Shade is not tested here because
                    // it only counts where arrows hit.
                    if (!arrows.Hit(p, 1f) && !axisShapes.Hit(p, 1f))
                    {
                        // Empty pixels keep the icon RGB with zero alpha, so filtering and mipmaps
                        // blend edges toward the icon colour rather than black.
                        output[y * Size + x] = new Color32(
                            (byte)Mathf.RoundToInt(axisColor.r * 255f),
                            (byte)Mathf.RoundToInt(axisColor.g * 255f),
                            (byte)Mathf.RoundToInt(axisColor.b * 255f),
                            0);
                        continue;
                    }
                    int inAxis = 0, inArrow = 0, inShade = 0;
                    const float sampleCount = Samples * Samples;
                    for (int subY = 0; subY < Samples; subY++)
                        for (int subX = 0; subX < Samples; subX++)
                        {
                            // Sample positions fall at 0.25 and 0.75 inside the pixel.
                            Vector2 sample = new Vector2(
                                x + (subX + 0.5f) / Samples, y + (subY + 0.5f) / Samples);
                            bool arrow = arrows.Hit(sample, 0f);
                            if (arrow) inArrow++;
                            // Shade only counts where the arrow also covers, which clips the
                            // shading triangles to the arrow outline.
                            if (arrow && shade.Hit(sample, 0f)) inShade++;
                            if (axisShapes.Hit(sample, 0f)) inAxis++;
                        }
                    Color color = axisColor;
                    float alpha = 0f;
                    // Layers stack from bottom to top as axis face, arrow, shade. Full arrow
                    // coverage with no shade gives the axis colour at alpha 1 whatever the axis
                    // mark underneath; zero coverage everywhere leaves alpha 0.
                    Over(ref color, ref alpha, face, inAxis / sampleCount * AxisAlpha);
                    Over(ref color, ref alpha, axisColor, inArrow / sampleCount);
                    Over(ref color, ref alpha, glyph, inShade / sampleCount);
                    output[y * Size + x] = new Color32(
                        (byte)Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f),
                        (byte)Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f),
                        (byte)Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f),
                        (byte)Mathf.RoundToInt(Mathf.Clamp01(alpha) * 255f));
                }
            return output;
        }

        private static void Over(ref Color color, ref float alpha, Color top, float topAlpha)
        {
            if (topAlpha <= 0f) return;
            // Straight-alpha over: with alpha 0 and topAlpha 0.5, outAlpha is 0.5 and the colour
            // becomes exactly top. The early return keeps outAlpha above zero for the division.
            float outAlpha = topAlpha + alpha * (1f - topAlpha);
            color = (new Color(top.r, top.g, top.b) * topAlpha
                     + new Color(color.r, color.g, color.b) * (alpha * (1f - topAlpha)))
                    / outAlpha;
            alpha = outAlpha;
        }

        /// <summary>
        /// Adds the geometry for one icon to the given sets, in 0–128 pixel coordinates with y up.
        /// Any axis not matched below gets the left/right icon.
        /// </summary>
        private static void Build(int axis, Shapes axisShapes, Shapes arrows, Shapes shade)
        {
            if (axis == RotState.AxisY)
            {
                // Up/down: a vertical line with a double arrow arc around it.
                axisShapes.Line(new Vector2(64f, 10f), new Vector2(64f, 118f), AxisThickness);
                // Angles 205°–335° lie below the centre, so this is the lower part of a flat
                // ellipse crossing the line, with a head at each end.
                arrows.DoubleArrowArc(new Vector2(64f, 69f), 40f, 19f, 205f, 335f,
                    ArcThickness, HeadLength, HeadHalfWidth);
                return;
            }
            if (axis == RotState.AxisZ)
            {
                // Towards/away: a dot with a double arrow arcing above it.
                Vector2 dot = new Vector2(64f, 53.7f);
                axisShapes.Dot(dot, 6.5f);
                // Angles 14°–166° run over the top of the dot.
                arrows.DoubleArrowArc(dot, 48f, 32f, 14f, 166f, ArcThickness, HeadLength, HeadHalfWidth);
                return;
            }
            if (axis == MoveSideways)
            {
                // Move sideways: a horizontal dashed double arrow.
                arrows.DashedDoubleArrow(new Vector2(4f, 64f), new Vector2(124f, 64f),
                    MoveShaft, MoveHeadLength, MoveHeadHalfWidth, MoveHeadNotch,
                    MoveHeadRound, 3, MoveDashLength, 4f);
                return;
            }
            if (axis == MoveVertical)
            {
                // Move up/down: the same dashed double arrow, vertical.
                arrows.DashedDoubleArrow(new Vector2(64f, 4f), new Vector2(64f, 124f),
                    MoveShaft, MoveHeadLength, MoveHeadHalfWidth, MoveHeadNotch,
                    MoveHeadRound, 3, MoveDashLength, 4f);
                return;
            }
            if (axis == MoveDepth)
            {
                // Move towards/away: a large near head at the bottom, a small
                // far head at the top and shrinking dashes between them; the
                // right half of each head is shaded.
                Vector2 nearTip = new Vector2(64f, 5f);
                Vector2 farTip = new Vector2(64f, 123f);
                // Head sizes, notches, and dash lengths and thicknesses all shrink from bottom to
                // top.
                arrows.NotchedHead(nearTip, Vector2.down, 40f, 31f, 11f, 2f);
                arrows.NotchedHead(farTip, Vector2.up, 23f, 17.5f, 6f, 1.5f);
                arrows.Dash(new Vector2(64f, 55.5f), Vector2.up, 13f, 7f);
                arrows.Dash(new Vector2(64f, 75f), Vector2.up, 10.5f, 5.5f);
                arrows.Dash(new Vector2(64f, 92f), Vector2.up, 8f, 4.2f);
                Vector2 mouth, barb, notchOut;
                // The shade triangles reuse the head geometry without rounding.
                NotchedHeadRightHalf(nearTip, Vector2.down, 40f, 31f, 11f, out mouth, out barb, out notchOut);
                shade.Tri(mouth, barb, notchOut);
                NotchedHeadRightHalf(farTip, Vector2.up, 23f, 17.5f, 6f, out mouth, out barb, out notchOut);
                shade.Tri(mouth, barb, notchOut);
                return;
            }

            // Left/right: a horizontal line with a double arrow arc around it.
            axisShapes.Line(new Vector2(8f, 64f), new Vector2(120f, 64f), AxisThickness);
            // Angles 130°–230° trace the left side of a tall ellipse.
            arrows.DoubleArrowArc(new Vector2(70f, 64f), 22f, 46f, 130f, 230f,
                ArcThickness, HeadLength, HeadHalfWidth);
        }

        /// <summary>Builds a Unity Sprite (centre pivot) for an axis icon.</summary>
        public static Sprite Make(int axis)
        {
            // Each call creates a new mipmapped RGBA texture and sprite; Apply(true) regenerates
            // the mip levels from the rendered pixels.
            Texture2D tex = new Texture2D(Size, Size, TextureFormat.RGBA32, true);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;   // smooth when scaled
            tex.SetPixels32(Render(axis));
            tex.Apply(true);
            // Centre pivot at 100 pixels per unit makes the sprite 1.28 units across.
            return Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
