/*
 * Two attached properties for check boxes: a Suffix string defaulting to null and a ShowSuffix
 * flag defaulting to false. Neither has a change callback, so they only store values for styles or
 * templates that bind to them.
 */
using System.Windows;

namespace CYTEREN.UI.Helper.Properties
{
    public static class CheckBoxProperties
    {
        #region Suffix

        /// <summary>
        /// The metadata has no Inherits flag, so a value set on one element does not flow down to
        /// its children.
        /// </summary>
        public static readonly DependencyProperty SuffixProperty = DependencyProperty.RegisterAttached
        (
            "Suffix", typeof(string), typeof(CheckBoxProperties), new FrameworkPropertyMetadata(null)
        );

        public static string GetSuffix(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(SuffixProperty);
        }

        public static void SetSuffix(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(SuffixProperty, value);
        }

        #endregion // Suffix

        #region ShowSuffix

        public static readonly DependencyProperty ShowSuffixProperty = DependencyProperty.RegisterAttached
        (
            "ShowSuffix", typeof(bool), typeof(CheckBoxProperties), new FrameworkPropertyMetadata(false)
        );

        public static bool GetShowSuffix(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(ShowSuffixProperty);
        }

        public static void SetShowSuffix(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(ShowSuffixProperty, value);
        }

        #endregion // ShowSuffix
    }
}
