using System.Windows;
using System.Windows.Controls;

namespace ObjectPresentation {
    /// <summary>
    /// Represents a <see cref="T:System.Windows.Controls.Control"/> that presents a value read-only through a value view model.
    /// </summary>
    public class ValuePresenter : Control {
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty PresentedValueProperty;

        /// <summary>
        /// Gets or sets the value to be presented.
        /// </summary>
        public object Value {
            get {
                return GetValue(ValueProperty);
            }
            set {
                SetValue(ValueProperty, value);
            }
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            ValuePresenter vp = sender as ValuePresenter;
            if(vp == null) {
                return;
            }
            // Every change of Value builds a new view model. An exception passed as Value is
            // wrapped as ExceptionData by the OutputValueViewModel constructor.
            vp.PresentedValue = new OutputValueViewModel(vp.Value);
        }

        /// <summary>
        /// Gets the view model that presents <see cref="Value"/>; its Value is an object rebuilt from it.
        /// </summary>
        public ValueViewModel PresentedValue {
            get {
                return (ValueViewModel)GetValue(PresentedValueProperty);
            }
            // Only this class and derived classes set this. It is kept in step with Value by
            // OnValueChanged.
            protected set {
                SetValue(PresentedValueProperty, value);
            }
        }

        static ValuePresenter() {
            // The callback runs only when the effective value changes, so assigning the same value
            // keeps the current view model.
            ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValuePresenter),
                new UIPropertyMetadata(null, OnValueChanged));

            PresentedValueProperty = DependencyProperty.Register("PresentedValue", typeof(ValueViewModel), typeof(ValuePresenter),
                new UIPropertyMetadata(null));

            // The default style is looked up by the ValuePresenter key in the generic theme, which
            // ThemeInfo places in this assembly.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ValuePresenter),
                new FrameworkPropertyMetadata(typeof(ValuePresenter)));
        }
    }
}
