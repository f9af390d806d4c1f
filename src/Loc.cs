/*
 * Translates UI strings written in Spanish into English unless the game's selected language is
 * Spanish. The language check is cached once per frame, and strings missing from the table pass
 * through unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanreDor
{
    internal static class Loc
    {
        /// <summary>
        /// Starting at -1 forces a language check on the first read.
        /// </summary>
        private static int _frame = -1;
        private static bool _spanish;

        public static bool Spanish
        {
            get
            {
                // Rechecks at most once per frame, so repeated T calls in one frame share one
                // lookup.
                if (_frame != Time.frameCount)
                {
                    // Before Localization exists, the language comes from the stored preference,
                    // defaulting to English.
                    string lang = Localization.instance != null
                        ? Localization.instance.GetSelectedLanguage()
                        : PlayerPrefs.GetString("language", "English");
                    // Any language name that starts with "Spanish" counts.
                    _spanish = !string.IsNullOrEmpty(lang) && lang.StartsWith("Spanish");
                    _frame = Time.frameCount;
                }
                return _spanish;
            }
        }

        public static string T(string spanish)
        {
            // Null or empty input is returned as is. Example: "Ejes" becomes "Axes" in English,
            // and a string missing from the table is returned unchanged.
            if (string.IsNullOrEmpty(spanish) || Spanish) return spanish;
            return English.TryGetValue(spanish, out string translated) ? translated : spanish;
        }

        /// <summary>
        /// Keys must match the Spanish text exactly, including case and accents, because the
        /// dictionary uses its default comparer.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "CONSTRUCCIÓN AVANZADA", "ADVANCED BUILDING" },
            { "ROTACIÓN DE PIEZAS", "PIECE ROTATION" },
            { "POSICIÓN DE PIEZAS", "PIECE POSITION" },
            { "Construcción Avanzada", "Advanced Building" },
            { "Cámara libre", "Free Camera" },
            { "Congelar Pieza", "Freeze Piece" },
            { "Voltear pieza", "Flip Piece" },
            { "Girar en Y", "Rotate on Y" },
            { "Girar en X", "Rotate on X" },
            { "Girar en Z", "Rotate on Z" },
            { "Ejes", "Axes" },
            { "Local", "Local" },
            { "Global", "Global" },
            { "Reiniciar rotación", "Reset Rotation" },
            { "Copiar rotación", "Copy Rotation" },
            { "Precisión de rotación:", "Rotation Precision:" },
            { "Paso grande:", "Large Step:" },
            { "Paso fino:", "Fine Step:" },
            { "Adelante / Atrás", "Forward / Back" },
            { "Izquierda / Derecha", "Left / Right" },
            { "Subir / Bajar", "Up / Down" },
            { "Reiniciar posición", "Reset Position" },
            { "Salir de construcción avanzada", "Exit Advanced Building" },
            { "Falta un banco de Trabajo", "Workbench Required" },
        };
    }
}
