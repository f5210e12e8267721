/*
 * Attached properties that give an element subtree a shared, generated group name. Setting
 * AllowUniqueGroupName to true on an element stores a new GUID string, formatted as 32 hex digits,
 * as its UniqueGroupName. Because that property inherits, descendants without their own value read
 * the same name.
 */
using System;
using System.Windows;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    public class UniqueGroupNameService
    {
        /// <summary>
        /// FrameworkPropertyMetadataOptions.Inherits lets descendants without a local value read
        /// the nearest ancestor's value.
        /// </summary>
        public static readonly DependencyProperty UniqueGroupNameProperty = DependencyProperty.RegisterAttached(
            "UniqueGroupName", typeof(string), typeof(UniqueGroupNameService), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty AllowUniqueGroupNameProperty =
            DependencyProperty.RegisterAttached("AllowUniqueGroupName", typeof(bool), typeof(UniqueGroupNameService), new PropertyMetadata(false, OnAllowUniqueGroupNameChanged));

        public static void SetUniqueGroupName(DependencyObject element, string value)
        {
            element.SetValue(UniqueGroupNameProperty, value);
        }

        public static string GetUniqueGroupName(DependencyObject element)
        {
            return (string)element.GetValue(UniqueGroupNameProperty);
        }

        public static void SetAllowUniqueGroupName(DependencyObject element, bool value)
        {
            element.SetValue(AllowUniqueGroupNameProperty, value);
        }

        public static bool GetAllowUniqueGroupName(DependencyObject element)
        {
            return (bool)element.GetValue(AllowUniqueGroupNameProperty);
        }

        /// <summary>
        /// Runs only when the value actually changes, so setting true twice makes one name. Each
        /// change back to true makes a new name, and changing to false leaves the last name in
        /// place.
        /// </summary>
        private static void OnAllowUniqueGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (Equals(e.NewValue, true) && d != null)
            {
                SetUniqueGroupName(d, Guid.NewGuid().ToString("N"));
            }
        }
    }
}
