/*
 * Persists the panel's property choice in panelsave.ini beside the assembly through the Windows
 * profile-string functions. LoadSettings and SaveSettings both walk SettingsContainer by
 * reflection: each public property of the container becomes an INI section named after it, and
 * each public property of that section's object becomes a key. Values go out through
 * GetPropertyValueString and come back through SetSimpleProperty, so strings are quoted on write
 * and unquoted on read, and numbers use invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

internal static class IniSettings
{
    /// <summary>
    /// Resolved once from the assembly's location, so the file sits in the same folder as the
    /// assembly.
    /// </summary>
    private static readonly string _panelSaveFile = Path.Combine(Path.GetDirectoryName(typeof(IniSettings).Assembly.Location), "panelsave.ini");

    /// <summary>
    /// Its single public property Setting becomes the one INI section, named "Setting".
    /// </summary>
    public class SettingsContainer
    {
        public PropertySetting Setting
        {
            get => _setting;
            set => _setting = value;
        }

        private PropertySetting _setting = new PropertySetting();
        public class PropertySetting
        {
            public string PropertyId
            {
                get => _propertyId;
                set => _propertyId = value;
            }

            public string UserAttributeName
            {
                get => _userAttributeName;
                set => _userAttributeName = value;
            }

            /// <summary>
            /// Defaults that stay in place when the file or a key is missing.
            /// </summary>
            private string _propertyId = @"Length";
            private string _userAttributeName = string.Empty;
        }
    }

    /// <summary>
    /// Starts from defaults and overwrites only keys that exist; a missing file yields the defaults
    /// unchanged, and a malformed number or bool throws from SetSimpleProperty to the caller.
    /// </summary>
    internal static SettingsContainer LoadSettings()
    {
        var result = new SettingsContainer();

        if (File.Exists(_panelSaveFile))
        {
            var iniModel = new IniFile(_panelSaveFile);

            var panelDescriptionProperties = typeof(SettingsContainer).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var panelDescriptionProperty in panelDescriptionProperties)
            {
                // The section object is taken from the fresh container and filled in place, so the
                // container holds the read values without a setter call on it.
                var sectionObject = panelDescriptionProperty.GetValue(result);
                foreach (var propertyData in panelDescriptionProperty.PropertyType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    // A key whose value reads back empty counts as absent, so the default stays.
                    if (iniModel.HasValue(propertyData.Name, panelDescriptionProperty.Name))
                    {
                        SetSimpleProperty(sectionObject, propertyData, iniModel.ReadValue(propertyData.Name, panelDescriptionProperty.Name));
                    }
                }
            }
        }

        return result;
    }
    
    /// <summary>
    /// Saves the panel settings
    /// </summary>
    /// <param name="settings">The settings to save</param>
    internal static void SaveSettings(SettingsContainer settings)
    {
        // Truncating the file first drops keys from earlier saves. Errors while writing are caught
        // here, so a failed save does not reach SwitchProperty.
        try
        {
            File.WriteAllText(_panelSaveFile, string.Empty);

            var iniModel = new IniFile(_panelSaveFile);

            var panelDescriptionProperties = typeof(SettingsContainer).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var panelDescriptionProperty in panelDescriptionProperties)
            {
                var sectionObject = panelDescriptionProperty.GetValue(settings);
                foreach (var propertyData in panelDescriptionProperty.PropertyType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    var toSave = GetPropertyValueString(sectionObject, propertyData);

                    // Types GetPropertyValueString does not handle come back null and are not
                    // written.
                    if (toSave != null)
                    {
                        iniModel.WriteValue(propertyData.Name, toSave, panelDescriptionProperty.Name);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            exception.ToString();
        }
    }

    /// <summary>
    /// Formats the types it knows: ints and doubles in invariant culture, bools as True or False,
    /// and strings wrapped in double quotes, so a PropertyId of X is written as "X". Any other
    /// type, or a null string, returns null.
    /// </summary>
    private static string GetPropertyValueString(object panelDescription, PropertyInfo propertyInfo)
    {
        var propertyValue = propertyInfo.GetValue(panelDescription, null);

        switch (propertyValue)
        {
            case int propertyInt when propertyInfo.PropertyType == typeof(int):
                return propertyInt.ToString(CultureInfo.InvariantCulture);
            case double propertyDouble when propertyInfo.PropertyType == typeof(double):
                return propertyDouble.ToString(CultureInfo.InvariantCulture).Replace(',', '.');
            case bool propertyBool when propertyInfo.PropertyType == typeof(bool):
                return propertyBool.ToString();
            case string propertyString when propertyInfo.PropertyType == typeof(string):
                return "\"" + propertyString + "\"";
            default:
                return null;
        }
    }

    /// <summary>
    /// Reverses GetPropertyValueString: a string property takes the text with one pair of enclosing
    /// quotes removed, so "ABC" becomes ABC, and a lone quote character becomes empty text. Other
    /// types skip blank input; int and double parse with invariant culture and any number style,
    /// and bool uses bool.Parse, each throwing on malformed text.
    /// </summary>
    private static void SetSimpleProperty(object panelDescription, PropertyInfo propertyInfo, string savedString)
    {
        if (propertyInfo.PropertyType == typeof(string) && savedString != null)
        {
            propertyInfo.SetValue(panelDescription, savedString.StartsWith("\"") && savedString.EndsWith("\"")
                ? new string(savedString.Skip(1).Take(savedString.Length - 2).ToArray())
                : savedString);
            return;
        }

        if (string.IsNullOrWhiteSpace(savedString))
        {
            return;
        }
        if (propertyInfo.PropertyType.IsEnum)
        {
            propertyInfo.SetValue(panelDescription, savedString);
            return;
        }
        if (propertyInfo.PropertyType == typeof(int))
        {
            propertyInfo.SetValue(panelDescription, int.Parse(savedString, NumberStyles.Any, CultureInfo.InvariantCulture));
            return;
        }
        if (propertyInfo.PropertyType == typeof(double))
        {
            propertyInfo.SetValue(panelDescription, double.Parse(savedString, NumberStyles.Any, CultureInfo.InvariantCulture));
            return;
        }
        if (propertyInfo.PropertyType == typeof(bool))
        {
            propertyInfo.SetValue(panelDescription, bool.Parse(savedString));
        }
    }

    /// <summary>
    /// Wraps the kernel32 profile-string functions for one file, whose path is resolved to a full
    /// path at construction.
    /// </summary>
    private class IniFile
    {
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnValue, int size, string filePath);

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        private readonly string _path = string.Empty;

        public IniFile(string path)
        {
            _path = new FileInfo(path).FullName;
        }

        /// <summary>
        /// A null value deletes the key, and a null key as well deletes the whole section.
        /// </summary>
        public void DeleteKey(string key, string section)
        {
            WriteValue(key, null, section);
        }

        public void DeleteSection(string section)
        {
            WriteValue(null, null, section);
        }

        public bool HasValue(string key, string section)
        {
            return ReadValue(key, section).Length > 0;
        }

        /// <summary>
        /// Reads into a 255-character buffer, so longer values come back cut short, and a missing
        /// key yields the empty default.
        /// </summary>
        public string ReadValue(string key, string section)
        {
            var returnValue = new StringBuilder(255);
            GetPrivateProfileString(section, key, string.Empty, returnValue, 255, _path);
            return returnValue.ToString();
        }

        public void WriteValue(string key, string value, string section)
        {
            WritePrivateProfileString(section, key, value, _path);
        }
    }
}
