/*
 * A WPF control that lists an object's public methods through an InterfacePresenter taken from its
 * control template. When InterfaceType is null, it fills that presenter's method list from the
 * runtime type of ObjectInstance. It does this once when the template is applied, and again
 * whenever ObjectInstance changes to a value of a different type or to or from null. Changes made
 * before the template is applied are skipped, because the presenter field is still null, and
 * OnApplyTemplate catches up. After each method invocation routed through the control,
 * ObjectInstance is replaced by the value a fresh ValuePresenter produces for it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObjectPresentation {
    /// <summary>
    /// Represents a <see cref="T:System.Windows.Controls.Control"/> that displays the methods and miscellaneous members of
    /// an instance of a class and allows invoking methods and receiving the return values.
    /// </summary>
    [TemplatePart(Name = "PART_InterfacePresenter", Type = typeof(InterfacePresenter))]
    public class ObjectPresenter : Control {
        public static readonly DependencyProperty InterfaceTypeProperty;
        public static readonly DependencyProperty ObjectInstanceProperty;

        public static readonly DependencyProperty StoreMethodResultsProperty;
        public static readonly DependencyProperty KnownTypesProperty;
        public static readonly DependencyProperty AutoGenerateCompatibleTypesProperty;
        public static readonly DependencyProperty DataTemplatesProperty;

        /// <summary>
        /// Stays null until OnApplyTemplate runs, and also if the template has no part of that name
        /// or the part is not an InterfacePresenter.
        /// </summary>
        private InterfacePresenter _interfacePresenter;

        public ObjectPresenter() {
            // Registered on this control, so MethodInvokedEvent raised by any descendant
            // MethodPresenter that routes through it reaches OnMethodInvoked.
            AddHandler(MethodPresenter.MethodInvokedEvent, new MethodInvokedRoutedEventHandler(OnMethodInvoked));
        }

        private void OnMethodInvoked(object sender, MethodInvokedRoutedEventArgs e) {
            // ObjectInstance is passed through a new ValuePresenter and replaced with
            // vp.PresentedValue.Value.
            ValuePresenter vp = new ValuePresenter();
            vp.Value = ObjectInstance;
            // This assignment fires OnObjectInstanceChanged; if the new value has the same runtime
            // type as the old one, the method list is kept.
            ObjectInstance = vp.PresentedValue.Value;
        }

        public Type InterfaceType {
            get {
                return (Type)GetValue(InterfaceTypeProperty);
            }
            set {
                SetValue(InterfaceTypeProperty, value);
            }
        }

        /// <summary>
        /// Checks if the specified value is a valid type that represents a valid interface.
        /// </summary>
        /// <param name="value">
        /// The value to check.
        /// </param>
        /// <returns><c>true</c> if <paramref name="value"/> is <c>null</c>
        /// or represents interface; otherwise, <c>false</c>.</returns>
        private static bool ValidateInterfaceTypeValue(object value) {
            if(value == null) { /// if we want to represent just an object and all of its members, then 'InterfaceType' can be NULL
                return true;
            }
            Type interfaceType = value as Type;
            if(interfaceType != null && interfaceType.IsInterface) {
                return true;
            }
            return false;
        }

        public object ObjectInstance {
            get {
                return GetValue(ObjectInstanceProperty);
            }
            set {
                SetValue(ObjectInstanceProperty, value);
            }
        }
        /// <summary>
        /// Example: replacing one string with another leaves the list as it is, while replacing a
        /// string with an int, or with null, rebuilds it when InterfaceType is null.
        /// </summary>
        private static void OnObjectInstanceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            ObjectPresenter op = sender as ObjectPresenter;
            if(op == null) {
                return;
            }
            // If either value is null the check fails, so the list is rebuilt.
            if(e.OldValue != null && e.NewValue != null && e.OldValue.GetType() == e.NewValue.GetType()) {
                return; /// values are different objects of the same type
            }
            // With an interface type set, nothing here touches the method list.
            if(op.InterfaceType == null) {
                op.UpdateInterfacePresenterWithObjectInstanceMethods();
            }
        }

        /// <summary>
        /// Updates the <see cref="InterfacePresenter"/> that internally represents methods of an Object to be shown in both cases
        /// when an object implements custom interface or just all methods of an object
        /// </summary>

        private void UpdateInterfacePresenterWithObjectInstanceMethods() {
            // The template has not been applied yet; OnApplyTemplate calls this method again once
            // the part exists.
            if(_interfacePresenter == null) {
                return;
            }
            // Cleared first so methods of a previous type do not remain; a null instance leaves
            // the list empty.
            _interfacePresenter.InterfaceMethods.Clear();
            if(ObjectInstance == null) {
                return;
            }
            // GetMethods returns public instance and static methods, including inherited ones such
            // as ToString from Object.
            foreach(var mi in ObjectInstance.GetType().GetMethods()) {
                // Property accessors and operator methods carry IsSpecialName and are skipped;
                // constructors are not returned by GetMethods at all.
                if(mi.IsSpecialName) { /// skip special methods getters/setters/constructors/etc
                    continue;
                }
                _interfacePresenter.InterfaceMethods.Add(mi);
            }
        }

        public bool StoreMethodResults {
            get {
                return (bool)GetValue(StoreMethodResultsProperty);
            }
            set {
                SetValue(StoreMethodResultsProperty, value);
            }
        }

        public IEnumerable<Type> KnownTypes {
            get {
                return (IEnumerable<Type>)GetValue(KnownTypesProperty);
            }
            set {
                SetValue(KnownTypesProperty, value);
            }
        }

        public bool AutoGenerateCompatibleTypes {
            get {
                return (bool)GetValue(AutoGenerateCompatibleTypesProperty);
            }
            set {
                SetValue(AutoGenerateCompatibleTypesProperty, value);
            }
        }

        public IEnumerable<TypeDataTemplate> DataTemplates {
            get {
                return (IEnumerable<TypeDataTemplate>)GetValue(DataTemplatesProperty);
            }
            set {
                SetValue(DataTemplatesProperty, value);
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The as-cast gives null for a missing or mismatched part, and the update then returns
            // early.
            _interfacePresenter = GetTemplateChild("PART_InterfacePresenter") as InterfacePresenter;
            if(InterfaceType == null) {
                UpdateInterfacePresenterWithObjectInstanceMethods();
            }
        }

        static ObjectPresenter() {
            // The validate callback makes SetValue throw an ArgumentException for any
            // non-interface type. There is no change callback, so setting InterfaceType later does
            // not rebuild the list.
            InterfaceTypeProperty = DependencyProperty.Register("InterfaceType", typeof(Type), typeof(ObjectPresenter),
                new UIPropertyMetadata(null), ValidateInterfaceTypeValue);

            ObjectInstanceProperty = DependencyProperty.Register("ObjectInstance", typeof(object), typeof(ObjectPresenter),
                new UIPropertyMetadata(null, OnObjectInstanceChanged));

            StoreMethodResultsProperty = DependencyProperty.Register("StoreMethodResults", typeof(bool), typeof(ObjectPresenter),
                new UIPropertyMetadata(true));

            KnownTypesProperty = DependencyProperty.Register("KnownTypes", typeof(IEnumerable<Type>), typeof(ObjectPresenter),
                new UIPropertyMetadata(null));

            AutoGenerateCompatibleTypesProperty = DependencyProperty.Register("AutoGenerateCompatibleTypes", typeof(bool), typeof(ObjectPresenter),
                new UIPropertyMetadata(true));

            DataTemplatesProperty = DependencyProperty.Register("DataTemplates", typeof(IEnumerable<TypeDataTemplate>),
                typeof(ObjectPresenter), new UIPropertyMetadata(null));

            // Points the default style lookup at this type, so the theme style for ObjectPresenter
            // supplies the template that contains PART_InterfacePresenter.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectPresenter),
                new FrameworkPropertyMetadata(typeof(ObjectPresenter)));
        }
    }
}
