/*
 * Binds the layout, font and text entries of one panel into a single config section, and reads raw
 * orphaned entries back out of a BepInEx ConfigFile. The constructor uses the PanelElements flags
 * to choose, entry by entry, between the real PanelConfig and PanelConfig.Defaults, so settings
 * for elements the panel lacks are still assigned but are bound against the defaults object. Title
 * and title-line entries are bound only when a title text is given, so those fields stay null for
 * untitled panels. Row texts are added afterwards through BindText and read back, localized,
 * through Text. Orphan builds a static lookup once and serves every later call from it.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace LanreDor
{
    internal sealed class PanelSettings
    {
        /// <summary>
        /// Config section name shared by every binding of this panel, including those that BindText
        /// adds after construction.
        /// </summary>
        public readonly string Section;
        /// <summary>
        /// Fields are filled by the constructor. The title fields, HeaderGap, LineOffsetY and
        /// LineThickness remain null when the panel has no title, so callers must check before
        /// reading them.
        /// </summary>
        public Fixed<float> BackgroundOpacity;
        public Fixed<string> TitleText;
        public Fixed<string> TitleFont;
        public Fixed<string> TitleAlignment;
        public Fixed<float> TitleScale;
        public Fixed<float> TitleLetterSpacing;
        public Fixed<float> TitleOffsetX, TitleOffsetY;
        public Fixed<float> TextScale;
        public Fixed<string> LabelFont, SeparatorFont;
        public Fixed<float> ValueTextScale;
        public Fixed<float> ValueOffsetX, ValueOffsetY;
        public Fixed<string> ValueFont;
        public Fixed<float> WheelIconScale;
        public Fixed<float> AxisIconScale, AngleTextScale;
        public Fixed<float> PanelOffsetX, PanelOffsetY;
        public Fixed<float> PaddingX, PaddingY;
        public Fixed<float> RowSpacing, KeyLabelGap;
        public Fixed<float> KeyOffsetX, KeyOffsetY;
        public Fixed<float> LabelOffsetX, LabelOffsetY;
        public Fixed<float> HeaderGap, LineOffsetY;
        public Fixed<float> LineThickness;
        public Fixed<float> AxisIconOffsetX, AxisIconOffsetY;
        public Fixed<float> AngleOffsetX, AngleOffsetY;

        /// <summary>
        /// Static "section|key" to raw value map of orphaned entries, shared by all instances and
        /// built lazily by Orphan.
        /// </summary>
        private static Dictionary<string, string> _allOrphans;
        /// <summary>
        /// Row texts bound by BindText, keyed by the caller's short key rather than the stored
        /// "Texto"-prefixed name.
        /// </summary>
        private readonly Dictionary<string, Fixed<string>> _texts = new Dictionary<string, Fixed<string>>();

        /// <summary>
        /// fontNames becomes the allowed list for every font entry. elements decides which optional
        /// entries go to the real config. A null titleText skips every title-related binding.
        /// </summary>
        public PanelSettings(PanelConfig config, string section, string titleText, string[] fontNames, PanelElements elements)
        {
            Section = section;
            // Cada vínculo lleva un hover que explica qué mueve. | Every binding carries a hover explaining what it moves.
            AcceptableValueList<string> fontList = new AcceptableValueList<string>(fontNames);
            // Shared limits for the entries below: sizes allow 0.3 to 3 (icons) or 0.5 to 3
            // (text), and offsets allow ±200 or ±300 pixels.
            AcceptableValueRange<float> scaleRange = new AcceptableValueRange<float>(0.3f, 3f);
            AcceptableValueRange<float> textScaleRange = new AcceptableValueRange<float>(0.5f, 3f);
            AcceptableValueRange<float> offsetRange = new AcceptableValueRange<float>(-200f, 200f);
            AcceptableValueRange<float> panelOffsetRange = new AcceptableValueRange<float>(-300f, 300f);

            // Opacity is limited to 0..1 and is always bound to the real config, whatever the
            // elements are.
            BackgroundOpacity = config.Bind(section, "BackgroundOpacity", 0.45f,
                new ConfigDescription("Opacidad del velo oscuro de este panel.", new AcceptableValueRange<float>(0f, 1f)));
            // El título solo lo llevan los paneles que reciben un texto de título. | Only panels given a title text use the title.
            bool hasTitle = titleText != null;
            // Each flag is tested on its own, so any combination of PanelElements can be passed.
            // None leaves only the common entries bound to the real config.
            bool hasSeparators = (elements & PanelElements.Separators) != 0;
            bool hasValues = (elements & PanelElements.Values) != 0;
            bool hasWheel = (elements & PanelElements.Wheel) != 0;
            bool hasAxis = (elements & PanelElements.Axis) != 0;
            // hasIcon is true for either Axis or Icons, so an Axis panel also gets the icon size
            // and offset entries, while only Axis adds the angle entries.
            bool hasIcon = hasAxis || (elements & PanelElements.Icons) != 0; // Los ejes y las flechas de mover
            if (hasTitle)
            {
                // The caller's title text becomes the default of an editable entry, so a value
                // already saved in the file wins over it.
                TitleText = config.Bind(section, "TextoTitulo", titleText, "Texto del titulo del panel.");
                TitleFont = config.Bind(section, "TitleFont", "Norsebold", new ConfigDescription("Fuente del titulo.", fontList));
                TitleScale = config.Bind(section, "TitleScale", 1f, new ConfigDescription("Tamano del titulo.", textScaleRange));
                TitleLetterSpacing = config.Bind(section, "TitleLetterSpacing", 3f,
                    new ConfigDescription("Separacion entre las letras del titulo (negativo = juntas, positivo = separadas).", new AcceptableValueRange<float>(-10f, 40f)));
                TitleAlignment = config.Bind(section, "TitleAlignment", "Left",
                    new ConfigDescription("Alineacion del titulo dentro del panel.", new AcceptableValueList<string>("Left", "Center", "Right")));
                // The horizontal title offset uses the wider ±300 range, while the vertical one
                // below uses ±200.
                TitleOffsetX = config.Bind(section, "TitleOffsetX", 0f, new ConfigDescription("Mueve el titulo en horizontal, en pixeles (positivo = a la derecha).", panelOffsetRange));
                TitleOffsetY = config.Bind(section, "TitleOffsetY", 0f, new ConfigDescription("Mueve el titulo en vertical, en pixeles (positivo = hacia arriba).", offsetRange));
            }
            TextScale = config.Bind(section, "TextScale", 1f, new ConfigDescription("Tamano del texto de las etiquetas y de los signos + y /.", textScaleRange));
            LabelFont = config.Bind(section, "LabelFont", "AveriaSerifLibre", new ConfigDescription("Fuente de las etiquetas.", fontList));
            // For sends this entry to the defaults object when the panel has no separators, so the
            // field is always assigned even though the real file never receives it.
            SeparatorFont = For(config, hasSeparators).Bind(section, "SeparatorFont", "AveriaSerifLibre", new ConfigDescription("Fuente de los signos + y / entre los botones.", fontList));
            ValueFont = For(config, hasValues).Bind(section, "ValueFont", "AveriaSerifLibre", new ConfigDescription("Fuente del texto amarillento de los valores.", fontList));
            ValueTextScale = For(config, hasValues).Bind(section, "ValueTextScale", 1f, new ConfigDescription("Tamano del texto amarillento de los valores.", textScaleRange));
            ValueOffsetX = For(config, hasValues).Bind(section, "ValueOffsetX", 0f,
                new ConfigDescription("Mueve el texto de los valores en horizontal, en pixeles (positivo = a la derecha).", offsetRange));
            ValueOffsetY = For(config, hasValues).Bind(section, "ValueOffsetY", 0f,
                new ConfigDescription("Mueve el texto de los valores en vertical, en pixeles (positivo = hacia arriba).", offsetRange));
            WheelIconScale = For(config, hasWheel).Bind(section, "WheelIconScale", 1f, new ConfigDescription("Tamano del icono de la rueda del raton.", scaleRange));
            AxisIconScale = For(config, hasIcon).Bind(section, "AxisIconScale", 1f,
                new ConfigDescription("Tamano de los iconos junto a las opciones de este panel (ejes de giro rojo/verde/azul, o flechas amarillas de mover).", scaleRange));
            // Angle entries need the Axis flag itself, so an Icons-only panel binds them to the
            // defaults object.
            AngleTextScale = For(config, hasAxis).Bind(section, "AngleTextScale", 1f, new ConfigDescription("Tamano del texto del angulo actual que se muestra al final de cada fila de giro.", textScaleRange));
            PanelOffsetX = config.Bind(section, "PanelOffsetX", 0f, new ConfigDescription("Mueve todo el panel en horizontal, en pixeles (positivo = a la derecha).", panelOffsetRange));
            PanelOffsetY = config.Bind(section, "PanelOffsetY", 0f, new ConfigDescription("Mueve todo el panel en vertical, en pixeles (positivo = hacia arriba).", panelOffsetRange));
            PaddingX = config.Bind(section, "PaddingX", 24f, new ConfigDescription("Margen interior izquierdo y derecho del panel, en pixeles.", new AcceptableValueRange<float>(0f, 100f)));
            PaddingY = config.Bind(section, "PaddingY", 24f, new ConfigDescription("Margen interior superior e inferior del panel, en pixeles.", new AcceptableValueRange<float>(0f, 100f)));
            RowSpacing = config.Bind(section, "RowSpacing", 0f, new ConfigDescription("Espacio extra entre las filas, en pixeles (negativo = mas juntas).", new AcceptableValueRange<float>(-20f, 60f)));
            KeyLabelGap = config.Bind(section, "KeyLabelGap", 18f, new ConfigDescription("Separacion entre los botones y el texto de la fila, en pixeles.", new AcceptableValueRange<float>(0f, 100f)));
            KeyOffsetX = config.Bind(section, "KeyOffsetX", 0f, new ConfigDescription("Mueve los botones de las filas en horizontal, en pixeles (positivo = a la derecha).", panelOffsetRange));
            KeyOffsetY = config.Bind(section, "KeyOffsetY", 0f, new ConfigDescription("Mueve los botones de las filas en vertical, en pixeles (positivo = hacia arriba).", panelOffsetRange));
            LabelOffsetX = config.Bind(section, "LabelOffsetX", 0f, new ConfigDescription("Mueve el texto de las filas en horizontal, en pixeles (positivo = a la derecha).", panelOffsetRange));
            LabelOffsetY = config.Bind(section, "LabelOffsetY", 0f, new ConfigDescription("Mueve el texto de las filas en vertical, en pixeles (positivo = hacia arriba).", panelOffsetRange));
            if (hasTitle)
            {
                // Header gap and line settings describe the line under the title, so they share
                // the title condition.
                HeaderGap = config.Bind(section, "HeaderGap", 16f, new ConfigDescription("Espacio entre la linea del titulo y la primera fila, en pixeles.", new AcceptableValueRange<float>(0f, 80f)));
                LineOffsetY = config.Bind(section, "LineOffsetY", 0f, new ConfigDescription("Mueve la linea bajo el titulo en vertical, en pixeles (positivo = hacia arriba).", panelOffsetRange));
                // A thickness of 0 is inside the allowed range.
                LineThickness = config.Bind(section, "LineThickness", 2f, new ConfigDescription("Grosor de la linea bajo el titulo, en pixeles (0 = sin linea).", new AcceptableValueRange<float>(0f, 10f)));
            }
            AxisIconOffsetX = For(config, hasIcon).Bind(section, "AxisIconOffsetX", 0f, new ConfigDescription("Mueve los iconos de la fila en horizontal, en pixeles (positivo = a la derecha).", panelOffsetRange));
            AxisIconOffsetY = For(config, hasIcon).Bind(section, "AxisIconOffsetY", 0f, new ConfigDescription("Mueve los iconos de la fila en vertical, en pixeles (positivo = hacia arriba).", panelOffsetRange));
            AngleOffsetX = For(config, hasAxis).Bind(section, "AngleOffsetX", 0f, new ConfigDescription("Mueve el angulo del final de la fila en horizontal, en pixeles (positivo = a la derecha).", panelOffsetRange));
            AngleOffsetY = For(config, hasAxis).Bind(section, "AngleOffsetY", 0f, new ConfigDescription("Mueve el angulo del final de la fila en vertical, en pixeles (positivo = hacia arriba).", panelOffsetRange));
        }

        // Devuelve el panel real si el elemento está presente, o uno de puros valores por defecto si no.
        // Returns the real panel if the element is present, or a defaults-only one if not.
        private static PanelConfig For(PanelConfig real, bool relevant)
        {
            // Decides only where a binding goes; the same key and default are used either way.
            return relevant ? real : PanelConfig.Defaults;
        }

        /// <summary>
        /// Adds one row text after construction. Calling it again with the same key replaces the
        /// dictionary entry.
        /// </summary>
        public void BindText(PanelConfig config, string key, string defaultText, string description)
        {
            // The stored name gets a "Texto" prefix, so key "Rotar" is saved as "TextoRotar" in
            // this panel's section.
            _texts[key] = config.Bind(Section, "Texto" + key, defaultText, description);
        }

        // Texto traducido del vínculo, o de la propia clave si el vínculo falta o está vacío.
        // The translated text of the binding, or of the key itself if the binding is missing or empty.
        public string Text(string key)
        {
            // A missing key, null value or empty value falls back to the key, so Text("Rotar")
            // without a binding returns Loc.T("Rotar"). Either way the result goes through Loc.T.
            return Loc.T(_texts.TryGetValue(key, out Fixed<string> texto) && !string.IsNullOrEmpty(texto.Value) ? texto.Value : key);
        }

        // Localiza el valor de un vínculo huérfano, buscándolo en la lista del ConfigFile. | Finds an orphan entry's value from ConfigFile's list.
        public static string Orphan(ConfigFile config, string section, string key)
        {
            // The map is built on the first call and never rebuilt, so it reflects the orphans of
            // the first ConfigFile passed at that moment.
            if (_allOrphans == null)
            {
                _allOrphans = new Dictionary<string, string>();
                // OrphanedEntries is read by reflection with public and non-public instance flags,
                // so a property of either visibility is found.
                System.Reflection.PropertyInfo propiedad = typeof(ConfigFile).GetProperty("OrphanedEntries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                // If the property or its value isn't an IDictionary, the map stays empty and every
                // lookup returns null.
                System.Collections.IDictionary lista = propiedad != null ? propiedad.GetValue(config, null) as System.Collections.IDictionary : null;
                if (lista != null)
                {
                    // Each entry key is cast to ConfigDefinition and its value to string, then
                    // joined as "Section|Key", the same format the lookup below builds.
                    foreach (System.Collections.DictionaryEntry entrada in lista) { _allOrphans[((ConfigDefinition)entrada.Key).Section + "|" + ((ConfigDefinition)entrada.Key).Key] = (string)entrada.Value; }
                }
            }
            // Returns null when no orphan matches, and the helpers below treat null as "use the
            // fallback".
            return _allOrphans.TryGetValue(section + "|" + key, out string valor) ? valor : null;
        }

        // Lee un número de un vínculo huérfano; si no existe o no es un número, usa el fallback. | Reads an orphan number, or the fallback.
        public static float OrphanFloat(ConfigFile config, string section, string key, float fallback)
        {
            // Parsing uses the invariant culture with float style, so "1.5" reads as 1.5 whatever
            // the system locale, while "1,5" or "abc" yield the fallback.
            string texto = Orphan(config, section, key);
            return texto != null && float.TryParse(texto, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float valor) ? valor : fallback;
        }

        /// <summary>
        /// Reads an orphaned text entry, falling back when it is absent or blank.
        /// </summary>
        public static string OrphanString(ConfigFile config, string section, string key, string fallback)
        {
            string texto = Orphan(config, section, key);
            // Null, empty or whitespace-only values give the fallback. Anything else is trimmed,
            // so "  Left " returns "Left".
            return string.IsNullOrWhiteSpace(texto) ? fallback : texto.Trim();
        }
    }
}
