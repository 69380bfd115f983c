/*
 * Three WPF binding converters: two turn a bool into a Visibility and differ only in the value
 * used for false, and one negates a bool. Each method throws NotSupportedException for any target
 * type other than the one it produces, so a binding must target exactly Visibility or bool. For
 * the visibility converters, ConvertBack maps only Visible to true, so a Hidden or Collapsed value
 * comes back as false.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Talrotro.GtkDocumentReader {

    /// <summary>
    /// Converts a boolean to a Visibility: true gives Visible, false gives Collapsed.
    /// </summary>
    [ValueConversion (typeof (bool), typeof (Visibility))]
    public class BooleanToVisibilityCollapseConverter : IValueConverter {
        /// <summary>
        /// The target type is checked before the value is unboxed, so a wrong target fails with
        /// NotSupportedException even when the value is a valid bool.
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture) {
            if (targetType != typeof (Visibility))
                throw new NotSupportedException (string.Format ("Target type {0} is not supported.", targetType.FullName));
            // Unboxing a null or non-bool value throws (NullReferenceException or
            // InvalidCastException), so the bound source must supply a real bool.
            bool par = (bool)value;
            return (par ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Only Visible maps back to true; Collapsed and Hidden both give false.
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture) {
            if (targetType != typeof (bool))
                throw new NotSupportedException (string.Format ("Target type {0} is not supported.", targetType.FullName));
            Visibility par = (Visibility)value;
            return par == Visibility.Visible;
        }
    }

    /// <summary>
    /// Converts a boolean to a Visibility: true gives Visible, false gives Hidden.
    /// </summary>
    [ValueConversion (typeof (bool), typeof (Visibility))]
    public class BooleanToVisibilityHiddenConverter : IValueConverter {
        /// <summary>
        /// Unlike the collapse variant, false gives Hidden, which keeps the element's layout space
        /// reserved while it is not drawn.
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture) {
            if (targetType != typeof (Visibility))
                throw new NotSupportedException (string.Format ("Target type {0} is not supported.", targetType.FullName));
            bool par = (bool)value;
            return (par ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Mirrors the collapse variant: Hidden and Collapsed both give false.
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture) {
            if (targetType != typeof (bool))
                throw new NotSupportedException (string.Format ("Target type {0} is not supported.", targetType.FullName));
            Visibility par = (Visibility)value;
            return par == Visibility.Visible;
        }
    }

    /// <summary>
    /// Negation is its own inverse, so Convert and ConvertBack use the same expression, and both
    /// accept only bool as the target type.
    /// </summary>
    [ValueConversion (typeof (bool), typeof (bool))]
    public class InvertBooleanConverter : IValueConverter {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture) {
            //We can only convert into bool
            if (targetType != typeof (bool))
                throw new NotSupportedException (string.Format ("Target type {0} is not supported.", targetType.FullName));

            return !((bool)value);
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture) {
            //We can only convert into bool
            if (targetType != typeof (bool))
                throw new NotSupportedException (string.Format ("Target type {0} is not supported.", targetType.FullName));

            return !((bool)value);
        }
    }


}
