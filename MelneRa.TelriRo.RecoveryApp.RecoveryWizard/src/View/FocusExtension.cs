using System.Windows;
using System.Windows.Controls;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Attached property that lets a binding move keyboard focus to the element it is set on.
    /// </summary>
    public static class FocusExtension
    {
        /// <summary>
        /// When using the IsFocused dependency property, it will attempt
        /// to focus the UIElement whenever the dependency property's value
        /// changes.  The OnPropertyChanged event handler is called, which
        /// validates the dependency object as being a UIElement and then
        /// calls the Focus() method of the UIElement.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached(
                "IsFocused", typeof(bool), typeof(FocusExtension),
                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));


        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Direct cast, so setting the property on a DependencyObject that is not a UIElement
            // throws InvalidCastException.
            var uiElement = (UIElement)d;
            // Focus happens only on a change to true. Setting true again while already true raises
            // no change, so it must go back to false first.
            if ((bool)e.NewValue)
            {
                uiElement.Focus(); // Don't care about false values.
            }
        }
    }
}
