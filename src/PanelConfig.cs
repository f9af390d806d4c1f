/*
 * Resolves settings to fixed values instead of live config entries. The Bind overloads take the
 * same arguments as a ConfigFile binding, ignore the description and return a Fixed holder. Its
 * value comes from PanelValues.Table under "Section|Key" for Real. Defaults, a missing key or a
 * failed parse all fall back to the given default.
 */
using System;
using System.Globalization;
using BepInEx.Configuration;

namespace LanreDor
{
    /// <summary>
    /// Immutable holder whose Value is set once by the constructor.
    /// </summary>
    internal sealed class Fixed<T>
    {
        public readonly T Value;

        public Fixed(T value)
        {
            Value = value;
        }
    }

    internal sealed class PanelConfig
    {
        private readonly bool _useValues;

        private PanelConfig(bool useValues)
        {
            _useValues = useValues;
        }

        public Fixed<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            return new Fixed<T>(Resolve(section, key, defaultValue));
        }

        public Fixed<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return new Fixed<T>(Resolve(section, key, defaultValue));
        }

        /// <summary>
        /// Only string, float, int and bool are parsed; any other T gets the default. Numbers use
        /// the invariant culture, so "0.5" reads as one half on every system locale. bool.Parse
        /// accepts "true" or "False" in any case, and text it cannot read as true or false gives
        /// the default.
        /// </summary>
        private T Resolve<T>(string section, string key, T defaultValue)
        {
            string text;
            if (!_useValues || !PanelValues.Table.TryGetValue(section + "|" + key, out text))
            {
                return defaultValue;
            }
            try
            {
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)text;
                }
                if (typeof(T) == typeof(float))
                {
                    return (T)(object)float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (typeof(T) == typeof(int))
                {
                    return (T)(object)int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                if (typeof(T) == typeof(bool))
                {
                    return (T)(object)bool.Parse(text);
                }
            }
            catch (FormatException)
            {
            }
            return defaultValue;
        }

        public static readonly PanelConfig Real = new PanelConfig(true);
        public static readonly PanelConfig Defaults = new PanelConfig(false);
    }
}
