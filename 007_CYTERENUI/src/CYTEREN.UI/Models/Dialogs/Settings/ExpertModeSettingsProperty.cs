/*
 * Represents one property of SettingsManager.Settings for an expert settings editor, reached
 * through its PropertyInfo. Value holds the edited value, OriginValue holds the value passed in at
 * construction, and the caller supplies DefaultValue. SetValue converts Value to the property's
 * type and writes it to the settings object. ResetValue writes DefaultValue instead.
 */
using System;
using System.Reflection;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.Models.Dialogs.Settings
{
    public class ExpertModeSettingsProperty
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly PropertyInfo _propertyInfo;

        public Action<object> Apply { get; set; }
        public ExpertModeCategory Category { get; set; }
        public object DefaultValue { get; set; }
        public object Value { get; set; }
        public object OriginValue { get; }
        public bool IsProtectedValue { get; set; }

        public string Name => _propertyInfo.Name;

        /// <summary>
        /// Looks up a resource whose key is ExpertModeDescription followed by the property name. If
        /// no such resource exists, the result is an empty string.
        /// </summary>
        public string Description => LocalizationResource.ResourceManager.GetString($"ExpertModeDescription{_propertyInfo.Name}", LocalizationResource.Culture) ?? string.Empty;

        /// <summary>
        /// A null Value always counts as Default, even when DefaultValue is not null.
        /// </summary>
        public ExpertModeStatus Status => Value != null && !Value.Equals(DefaultValue) ? ExpertModeStatus.Custom : ExpertModeStatus.Default;

        public Type Type => _propertyInfo.PropertyType;

        public ExpertModeSettingsProperty(PropertyInfo propertyInfo, object propertyValue)
        {
            _propertyInfo = propertyInfo;
            Value = OriginValue = propertyValue;
        }

        public void SetValue()
        {
            try
            {
                if (_propertyInfo.PropertyType.IsEnum)
                {
                    try
                    {
                        // Matches enum names regardless of case and also accepts numeric strings.
                        // A null Value becomes an empty string, which fails to parse, so Value
                        // falls back to DefaultValue.
                        Value = Enum.Parse(_propertyInfo.PropertyType, Value?.ToString() ?? string.Empty, true) as Enum;
                    }
                    catch (Exception)
                    {
                        Value = DefaultValue;
                    }
                }
                else
                {
                    // For example, the string "5" becomes the int 5 for an int property. A failed
                    // conversion throws into the outer catch, which leaves both Value and the
                    // settings unchanged.
                    Value = Convert.ChangeType(Value, Type);
                }

                _propertyInfo.SetValue(SettingsManager.Settings, Value);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public void ResetValue()
        {
            try
            {
                // Only the settings object changes here. Value keeps its edited content, so Status
                // is not affected.
                _propertyInfo.SetValue(SettingsManager.Settings, DefaultValue);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
