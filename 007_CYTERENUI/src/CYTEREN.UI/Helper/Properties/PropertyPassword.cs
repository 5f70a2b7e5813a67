/*
 * Makes PasswordBox.Password bindable through the BoundPassword attached property, with
 * BindPassword switching the sync on. From box to property, the PasswordChanged handler copies the
 * text into BoundPassword while the private UpdatingPassword flag is raised. From property to box,
 * the change callback writes the new value into Password unless that flag shows the change came
 * from the box itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Helper.Properties
{
    public static class PropertyPassword
    {
        public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached
        (
            "BoundPassword",
            typeof(string),
            typeof(PropertyPassword),
            new PropertyMetadata(null, OnBoundPasswordChanged)
        );

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached
        (
            "BindPassword",
            typeof(bool),
            typeof(PropertyPassword),
            new PropertyMetadata(false, OnBindPasswordChanged)
        );

        private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached
        (
            "UpdatingPassword", typeof(bool), typeof(PropertyPassword), new PropertyMetadata(false)
        );

        public static string GetBoundPassword(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(BoundPassword, value);
        }

        /// <summary>
        /// Nothing happens until BindPassword is true, so a BoundPassword value set earlier reaches
        /// the box only on its next change. The handler is detached around the assignment because
        /// setting Password raises PasswordChanged, which would write the value straight back. It
        /// is re-attached afterwards, leaving one subscription.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is not PasswordBox passwordBox)
            {
                return;
            }

            if (!GetBindPassword(dependencyObject))
            {
                return;
            }
            passwordBox.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string)e.NewValue;

            if (!GetUpdatingPassword(passwordBox))
            {
                passwordBox.Password = newPassword;
            }

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        public static void SetBindPassword(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(BindPassword);
        }

        /// <summary>
        /// Attaches or detaches the PasswordChanged handler as the flag flips; targets that are not
        /// a PasswordBox are ignored.
        /// </summary>
        private static void OnBindPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is not PasswordBox passwordBox)
            {
                return;
            }

            var oldPassword = (bool)e.OldValue;
            var newPassword = (bool)e.NewValue;

            if (oldPassword)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if (newPassword)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static bool GetUpdatingPassword(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(UpdatingPassword, value);
        }

        /// <summary>
        /// Raising UpdatingPassword before SetBoundPassword makes the resulting
        /// OnBoundPasswordChanged skip assigning Password back. Lowering it afterwards lets the
        /// next change from the binding through.
        /// </summary>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox)
            {
                return;
            }

            SetUpdatingPassword(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetUpdatingPassword(passwordBox, false);
        }
    }
}
