/*
 * Stand-in for the ToggleSwitch control library, which NuGet does not serve here. Written from the
 * program's own use of it: a clickable on/off switch whose IsChecked is a plain bool, raising
 * Checked or Unchecked whenever the state changes, by a click or by code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToggleSwitch
{
    /// <summary>
    /// Draws a fixed track reading ON or OFF, built in code rather than from the library's
    /// template, so setting Content replaces it. Releasing the left button over it flips IsChecked,
    /// and every change, from code too, repaints the track and raises Checked or Unchecked.
    /// </summary>
    public class HorizontalToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(HorizontalToggleSwitch),
            new PropertyMetadata(false, OnIsCheckedChanged));

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            "Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(
            "Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        private readonly Border track = new Border { Width = 60, Height = 24, CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray };
        private readonly TextBlock label = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.White };

        public HorizontalToggleSwitch()
        {
            track.Child = label;
            Content = track;
            Cursor = Cursors.Hand;
            ShowState();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            IsChecked = !IsChecked;
            e.Handled = true;
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HorizontalToggleSwitch toggle = (HorizontalToggleSwitch)d;
            toggle.ShowState();
            toggle.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? CheckedEvent : UncheckedEvent, toggle));
        }

        private void ShowState()
        {
            label.Text = IsChecked ? "ON" : "OFF";
            track.Background = IsChecked ? Brushes.SeaGreen : Brushes.DimGray;
        }
    }
}
