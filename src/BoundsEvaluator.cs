using System;
using UnityEngine;

namespace LanreDor
{
    /// <summary>
    /// Measures the centre of a placement ghost, caching it per ghost instance.
    /// </summary>
    internal static class PieceBounds
    {
        // Cache del centro de la pieza activa, recalculado solo cuando cambia de fantasma (no en cada fotograma). | Cache of the active piece's center, recomputed only when the ghost changes
        private static int _id;
        private static Vector3 _center;

        // El centro de la caja de la pieza, en su cuadro local, mirándola sin girar; devuelve cero si el fantasma no existe.
        // The piece box's center in its local frame, viewed un-rotated; zero if the ghost doesn't exist.
        public static Vector3 LocalCenter(GameObject ghost)
        {
            if (ghost == null) { return Vector3.zero; }
            int id = ghost.GetInstanceID();
            // The cache holds only one id, so alternating between two ghosts recomputes each time.
            // Mesh changes on the same ghost are not picked up.
            if (id != _id) { _id = id; _center = Compute(ghost); }
            return _center;
        }

        // La caja de la pieza (el centro) evaluada ahora mismo a partir de sus mallas, en su cuadro local; el tamaño no se usa. | The piece box's center, live from its meshes, un-rotated; the size is unused.
        private static Vector3 Compute(GameObject ghost)
        {
            Transform raiz = ghost.transform;
            // Undoing the root rotation makes the result independent of how the ghost is turned.
            // Only the centre is kept, so a rotation of the root does not move it.
            Quaternion inversa = Quaternion.Inverse(raiz.rotation);
            bool tomado = false;
            Bounds caja = new Bounds(Vector3.zero, Vector3.zero);

            // Cada malla aporta sus 8 esquinas, en nuestro cuadro y mirado siempre por el mismo lado, para que rotar el fantasma no cambie la caja. | Each mesh contributes its 8 corners, in our frame and viewed the same way, so rotating the ghost doesn't change the box.
            foreach (Renderer renderer in ghost.GetComponentsInChildren<Renderer>())
            {
                // Only mesh and skinned mesh renderers count, so particle, line or sprite
                // renderers never widen the box.
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
                {
                    Bounds caja_local = renderer.localBounds;
                    Vector3 centro_local = caja_local.center;
                    Vector3 extents = caja_local.extents;

                    for (int n = 0; n < 8; n++)
                    {
                        // Bits 0, 1 and 2 of n choose the sign on x, y and z. For example, n=5
                        // (binary 101) gives (+x, −y, +z), and n from 0 to 7 covers all eight
                        // corners.
                        Vector3 esquina = centro_local + new Vector3((n & 1) == 0 ? -extents.x : extents.x, (n & 2) == 0 ? -extents.y : extents.y, (n & 4) == 0 ? -extents.z : extents.z);
                        // Going through world space picks up each child's own position, rotation
                        // and scale relative to the root.
                        Vector3 en_mundo = renderer.transform.TransformPoint(esquina);
                        Vector3 en_nuestro_cuadro = inversa * (en_mundo - raiz.position); // Nuestro cuadro: donde estamos, y sin girar. | Our frame: where we are, un-rotated.

                        // The first corner seeds the box. Starting from the zero box would drag
                        // the centre toward the origin.
                        if (!tomado) { caja = new Bounds(en_nuestro_cuadro, Vector3.zero); tomado = true; }
                        else { caja.Encapsulate(en_nuestro_cuadro); }
                    }
                }
            }
            // With no mesh renderers the result is zero, the same as for a missing ghost.
            return tomado ? caja.center : Vector3.zero;
        }
    }

    // Qué elementos lleva un panel. | Which elements a panel has.
    [Flags]
    internal enum PanelElements
    {
        None = 0,
        Separators = 1 << 0, // Los signos + y / | The + and / signs
        Values = 1 << 1,     // El texto amarillento de los valores | The yellowish value text
        Wheel = 1 << 2,      // El icono de la rueda del raton | The mouse wheel icon
        /// <summary>
        /// No setting in PanelSettings is bound for Toggle.
        /// </summary>
        Toggle = 1 << 3,
        Axis = 1 << 4,       // Los ejes de giro y el angulo al final de la fila | The turn axes and the angle at the row's end
        Icons = 1 << 5,      // Los iconos de la fila, sin angulo al final | The row icons, without the end angle
    }
}
