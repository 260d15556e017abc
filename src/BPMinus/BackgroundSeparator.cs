/*
 * Draws a thin separator line whose stroke brush, endpoints and alignment follow an Orientation
 * dependency property. Changes to that property pass through static WPF callbacks into overridable
 * instance methods, which end in UpdateLineOrientation. The constructor also calls it once, so the
 * default Vertical layout is applied before any change happens.
 */
using System.Windows;
using System.Windows.Controls;

namespace BPMinus {
    public partial class BackgroundSeparator: UserControl {
        public Orientation Orientation {
            get {
                return (Orientation)GetValue(OrientationProperty);
            }
            set {
                SetValue(OrientationProperty, value);
            }
        }

        /// <summary>
        /// WPF calls this static coercion callback from the metadata. It hands the value to the
        /// instance hook when the object is a BackgroundSeparator, and otherwise returns the value
        /// unchanged.
        /// </summary>
        static object OnCoerceOrientation(DependencyObject o, object value) {
            var control = o as BackgroundSeparator;
            return control!=null
                 ? control.OnCoerceOrientation((Orientation)value)
                 : value;
        }

        static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            var control = o as BackgroundSeparator;
            if(control!=null) {
                control.OnOrientationChanged((Orientation)e.OldValue, (Orientation)e.NewValue);
            }
        }

        /// <summary>
        /// Overridable coercion hook; the base version accepts every value as it is.
        /// </summary>
        protected virtual Orientation OnCoerceOrientation(Orientation value) {
            return value;
        }

        protected virtual void OnOrientationChanged(Orientation oldValue, Orientation newValue) {
            UpdateLineOrientation();
        }

        public BackgroundSeparator() {
            InitializeComponent();

            // The changed callback runs only when the value moves away from the default Vertical.
            // Without this call, a control left at the default would never get its stroke or
            // alignment set.
            UpdateLineOrientation();
        }

        /// <summary>
        /// FindResource throws if the brush key cannot be found in the element tree or the
        /// application resources.
        /// </summary>
        void UpdateLineOrientation() {
            switch(Orientation) {
            case Orientation.Horizontal:
                SeparatorLine.Stroke = (System.Windows.Media.Brush)FindResource("HorizontalSeparatorBrush");

                SeparatorLine.X1 = 0;
                SeparatorLine.X2 = 1;
                SeparatorLine.Y1 = 0;
                SeparatorLine.Y1 = 0;

                // A horizontal separator is centred vertically and stretches across the available
                // width.
                VerticalAlignment = System.Windows.VerticalAlignment.Center;
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                break;
            case Orientation.Vertical:
                SeparatorLine.Stroke = (System.Windows.Media.Brush)FindResource("VerticalSeparatorBrush");

                SeparatorLine.X1 = 0;
                SeparatorLine.X2 = 0;
                SeparatorLine.Y1 = 0;
                SeparatorLine.Y1 = 1;

                VerticalAlignment=System.Windows.VerticalAlignment.Stretch;
                HorizontalAlignment=System.Windows.HorizontalAlignment.Center;
                break;
            }
        }

        /// <summary>
        /// The default is Vertical, and the property is registered with both the change and coerce
        /// callbacks.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", 
            typeof(Orientation), typeof(BackgroundSeparator),
            new UIPropertyMetadata(Orientation.Vertical,
                                   new PropertyChangedCallback(OnOrientationChanged),
                                   new CoerceValueCallback(OnCoerceOrientation)));

    }
}
