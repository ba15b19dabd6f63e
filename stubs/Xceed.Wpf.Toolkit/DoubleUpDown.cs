/*
 * Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which NuGet does not serve here.
 * Written from the program's own use of it: DoubleUpDown is a numeric entry box whose Value follows
 * the typed number and raises ValueChanged; DecimalUpDown and SpinEventArgs exist only so that the
 * lines naming them compile.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(DoubleUpDown),
            new PropertyMetadata(null, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DoubleUpDown));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double typed;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed))
                Value = typed;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown upDown = (DoubleUpDown)d;
            double? value = (double?)e.NewValue;
            double shown;
            // Text is only rewritten when it does not already say this number, so typing is not
            // interrupted by its own echo.
            if (!(value.HasValue && double.TryParse(upDown.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out shown) && shown == value.Value))
                upDown.Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    public class DecimalUpDown : Control
    {
    }

    public class SpinEventArgs : RoutedEventArgs
    {
    }
}
