// Stands in for ToggleSwitch.HorizontalToggleSwitch (outside WPF control library): a switch whose IsChecked is a plain bool.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToggleSwitch
{
    public class HorizontalToggleSwitch : Control
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool),
            typeof(HorizontalToggleSwitch), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((HorizontalToggleSwitch)d).RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? CheckedEvent : UncheckedEvent))));
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        public HorizontalToggleSwitch() { Width = 50; Height = 22; Focusable = true; }

        public bool IsChecked { get { return (bool)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event RoutedEventHandler Checked { add { AddHandler(CheckedEvent, value); } remove { RemoveHandler(CheckedEvent, value); } }
        public event RoutedEventHandler Unchecked { add { AddHandler(UncheckedEvent, value); } remove { RemoveHandler(UncheckedEvent, value); } }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsEnabled) { IsChecked = !IsChecked; e.Handled = true; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (IsEnabled && e.Key == Key.Space) { IsChecked = !IsChecked; e.Handled = true; }
        }

        /// <summary>
        /// Drawn here as a bare track and knob with no checked or unchecked content, unlike the
        /// library control, which uses a styled template with CheckedContent and UncheckedContent
        /// and a thumb that can be dragged.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            dc.DrawRoundedRectangle(IsChecked ? Brushes.SteelBlue : Brushes.LightGray, new Pen(Brushes.Gray, 1), new Rect(0, 0, w, h), h / 2, h / 2);
            dc.DrawEllipse(Brushes.White, null, new Point(IsChecked ? w - h / 2 : h / 2, h / 2), h / 2 - 2, h / 2 - 2);
        }
    }
}
