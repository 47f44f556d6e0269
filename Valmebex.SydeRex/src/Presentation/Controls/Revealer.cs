/*
 * A content control that shows or hides its content through the "Revealed" and "Hidden" visual
 * states of its template, chosen by ContentShown. The state is applied without animation when the
 * control loads and with transitions on each later change. Changes made before loading only store
 * the value, which Revealer_Loaded then applies.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation.Controls
{
    [TemplateVisualState(Name = "Revealed", GroupName = "RevealStates")]
    [TemplateVisualState(Name = "Hidden", GroupName = "RevealStates")]
    public class Revealer : ContentControl
    {
        public bool ContentShown
        {
            get { return (bool)GetValue(ContentShownProperty); }
            set { SetValue(ContentShownProperty, value); }
        }

        public static readonly DependencyProperty ContentShownProperty;

        static Revealer()
        {
            // Defaults to true, so a Revealer starts revealed unless ContentShown is set.
            ContentShownProperty = DependencyProperty.Register
                (
                    "ContentShown",
                    typeof(bool),
                    typeof(Revealer),
                    new PropertyMetadata
                        (
                            true,
                            OnContentShownChanged
                        )
                );

            // Makes the control look up its default style by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Revealer), new FrameworkPropertyMetadata(typeof(Revealer)));
        }

        private static void OnContentShownChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var revealer = sender as Revealer;
            // Before loading, the template may not be applied yet, so the state is left for
            // Revealer_Loaded to set.
            if(revealer.IsLoaded)
            {
                if (true.Equals(e.NewValue))
                {
                    VisualStateManager.GoToState(revealer, "Revealed", true);
                }
                else
                {
                    VisualStateManager.GoToState(revealer, "Hidden", true);
                }
            }
        }

        public Revealer()
        {
            this.Loaded += new RoutedEventHandler(Revealer_Loaded);
        }

        void Revealer_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ContentShown)
            {
                // Transitions are skipped so the first appearance matches ContentShown without
                // animating.
                VisualStateManager.GoToState(this, "Revealed", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Hidden", false);
            }
        }
    }
}
