/*
 * A toggle button whose template is driven by "On" and "Off" visual states, entered with
 * transitions whenever the button is checked or unchecked. Its on label is its Content. It also
 * supplies OffBackground and OffContent properties, which default to a red brush and a resource
 * string, for the template's off look.
 */
using Valmebex.SydeRex.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Valmebex.SydeRex.Presentation.Controls
{
    public class Switch : ToggleButton
    {
        public static readonly DependencyProperty OffBackgroundProperty = DependencyProperty.Register("OffBackground", typeof(Brush), typeof(Switch), new PropertyMetadata(Brushes.Red));
        public Brush OffBackground
        {
            get { return (Brush)GetValue(OffBackgroundProperty); }
            set { SetValue(OffBackgroundProperty, value); }
        }

        public static readonly DependencyProperty OffContentProperty = DependencyProperty.Register("OffContent", typeof(object), typeof(Switch), new PropertyMetadata(Valmebex.SydeRex.Properties.Resources.sOff));
        public object OffContent
        {
            get { return GetValue(OffContentProperty); }
            set { SetValue(OffContentProperty, value); }
        }

        static Switch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Switch), new FrameworkPropertyMetadata(typeof(Switch)));
            // Content defaults to a resource string for this type. The constructor also sets the
            // same string as a local value, which takes precedence over this default until Content
            // is set again.
            ContentProperty.OverrideMetadata(typeof(Switch), new FrameworkPropertyMetadata(Valmebex.SydeRex.Properties.Resources.sOn));
        }

        public Switch()
        {
            this.Checked += new RoutedEventHandler(Switch_Checked);
            this.Unchecked += new RoutedEventHandler(Switch_Unchecked);

            this.Content = Valmebex.SydeRex.Properties.Resources.sOn;
        }

        void Switch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Passing true plays the template's transitions into the new state.
            VisualStateManager.GoToState(this, "Off", true);
        }

        private void Switch_Checked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "On", true);
        }
    }
}
