/*
 * Holds the running program's settings in memory over a table of defaults. ReadSettings replaces
 * the values with those under the current user's registry key, and SaveSettings writes them back,
 * so SetValue changes persist only once SaveSettings runs.
 */
using System.Collections.Generic;

namespace alleNor.CommonBL.Entities
{
    /// <summary>
    /// The running program's settings, kept for the current user under SOFTWARE\alleNor\&lt;program&gt;.
    /// </summary>
    public class ProgSettings
    {
        private readonly IDictionary<string, SettingValue> _defaults;
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public ProgSettings(IDictionary<string, SettingValue> defaults)
        {
            // A null defaults table becomes empty, so lookups in GetValueOrDefault never meet
            // null.
            _defaults = defaults ?? new Dictionary<string, SettingValue>();
        }

        public void ReadSettings()
        {
            // Replaces the whole dictionary, so values set before this call are lost.
            _values = Util.ReadSettingsFromRegistry(Util.GetProgramName(), true);
        }

        public void SaveSettings()
        {
            Util.WriteSettingsToRegistry(_values, Util.GetProgramName(), true);
        }

        /// <summary>
        /// The stored value, else the default value, else default(T).
        /// </summary>
        public T GetValueOrDefault<T>(string key)
        {
            object value;
            // A stored value of the wrong type counts as missing: a stored "de" asked for as int
            // falls back to the default.
            if (!_values.TryGetValue(key, out value) || !(value is T))
            {
                var setting = _defaults.GetValueOrDefault(key);
                value = setting == null ? null : setting.DefaultValue;
            }
            // The default is type-checked too, so an unknown key yields default(T), e.g. 0 for
            // int.
            return value is T ? (T)value : default(T);
        }

        public void SetValue(string key, object value)
        {
            _values[key] = value;
        }
    }
}
