using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;
using System.Collections.ObjectModel;

namespace ObjectPresentation {
    /// <summary>
    /// Represents a <see cref="T:System.Windows.Controls.Control"/> control that allows working with
    /// methods of an interface and an instance of a class to these methods can be applied.
    /// </summary>
    public class InterfacePresenter : Control {
        public static readonly DependencyProperty InterfaceTypeProperty;
        public static readonly DependencyProperty ObjectInstanceProperty;

        private ObservableCollection<MethodInfo> _interfaceMethods;
        public static readonly DependencyProperty CurrentMethodResultProperty;

        public static readonly DependencyProperty StoreMethodResultsProperty;
        public static readonly DependencyProperty KnownTypesProperty;
        public static readonly DependencyProperty AutoGenerateCompatibleTypesProperty;
        public static readonly DependencyProperty DataTemplatesProperty;

        public static readonly RoutedEvent CurrentMethodResultChangedEvent;

        public InterfacePresenter() {
            // Results from both the invoke and show events of MethodPresenter elements routed
            // through this control end up in CurrentMethodResult. The most recent event wins.
            AddHandler(MethodPresenter.MethodInvokedEvent, new MethodInvokedRoutedEventHandler(OnMethodInvoked));
            AddHandler(MethodPresenter.MethodResultShownEvent, new MethodResultShownRoutedEventHandler(OnMethodResultShown));
        }

        private void OnMethodInvoked(object sender, MethodInvokedRoutedEventArgs e) {
            CurrentMethodResult = e.MethodResult;
        }

        private void OnMethodResultShown(object sender, MethodResultShownRoutedEventArgs e) {
            CurrentMethodResult = e.MethodResult;
        }

        /// <summary>
        /// Gets or sets the interface object type, that represents an interface object.
        /// </summary>
        /// <returns>
        /// The interface type of the object to load <see cref="T:System.Type"/>.  
        /// This value should always have an actual type that represents an interface.
        /// </returns>
        public Type InterfaceType {
            get {
                return (Type)GetValue(InterfaceTypeProperty);
            }
            set {
                SetValue(InterfaceTypeProperty, value);
            }
        }

        private static void OnInterfaceTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            InterfacePresenter ip = sender as InterfacePresenter;
            if(ip == null) {
                return;
            }
            // The list is cleared first so that methods of the previous interface never remain. A
            // null type leaves it empty.
            ip.InterfaceMethods.Clear();
            var newType = ip.InterfaceType;
            if(newType != null) {
                var interfaceMethods = GetInterfaceMethods(newType);
                interfaceMethods.ForEach(mi => ip.InterfaceMethods.Add(mi));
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
            // Any other value makes WPF reject the assignment with an ArgumentException before the
            // property changes.
            if(interfaceType != null && interfaceType.IsInterface) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Obtains all the method information about the specified Interface
        /// </summary>
        /// <param name="interfaceType">
        /// A <see cref="T:System.Type"/> object that represents an Interface
        /// </param>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.List"/> of <see cref="T:System.Reflection.MethodInfo"/> objects
        /// containing information about methods in an interface
        /// </returns>

        private static List<MethodInfo> GetInterfaceMethods(Type interfaceType) {
            List<MethodInfo> methodInfos = new List<MethodInfo>();
            AddInterfaceMethods(interfaceType, methodInfos);
            return methodInfos;
        }

        /// <summary>
        /// Adds information about Interface's methods to a list.
        /// If the Interface, in which they are search of, is the inheritor of another Interface,
        /// then the information is collected recursively.
        /// </summary>
        /// <param name="interfaceType">
        /// A <see cref="T:System.Type"/> object that represents an Interface
        /// </param>
        /// <param name="methodInfos">
        /// A <see cref="T:System.Collections.Generic.List"/> of <see cref="T:System.Reflection.MethodInfo"/> objects
        /// to which information to be added
        /// </param>

        private static void AddInterfaceMethods(Type interfaceType, List<MethodInfo> methodInfos) {
            foreach(var mi in interfaceType.GetMethods()) {
                if(!methodInfos.Contains(mi)) { /// GetInterfaces returns every ancestor, so a shared one is reached more than once
                    methodInfos.Add(mi);
                }
            }
            // On an interface, Type.GetMethods omits members of the interfaces it extends, so each
            // base is walked as well. The type's own methods come first.
            foreach(var nextInterface in interfaceType.GetInterfaces()) {
                AddInterfaceMethods(nextInterface, methodInfos);
            }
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
        /// Gets a collection containing information (represented as <see cref="T:System.Reflection.MethodInfo"/> objects) about methods of an interface
        /// </summary>
        public ObservableCollection<MethodInfo> InterfaceMethods {
            get {
                // The collection is created once and never replaced, so bindings keep the same
                // instance while the contents change.
                return _interfaceMethods ?? (_interfaceMethods = new ObservableCollection<MethodInfo>());
            }
        }

        public MethodResultViewModel CurrentMethodResult {
            get {
                return (MethodResultViewModel)GetValue(CurrentMethodResultProperty);
            }
            set {
                SetValue(CurrentMethodResultProperty, value);
            }
        }

        private static void OnCurrentMethodResultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            InterfacePresenter ip = sender as InterfacePresenter;
            if(ip == null) {
                return;
            }
            // The event carries no data, so handlers read CurrentMethodResult from the sender.
            // Assigning the same result again raises nothing, because WPF skips the callback when
            // the value is unchanged.
            ip.RaiseEvent(new RoutedEventArgs(CurrentMethodResultChangedEvent));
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

        public event RoutedEventHandler CurrentMethodResultChanged {
            add {
                AddHandler(CurrentMethodResultChangedEvent, value);
            }
            remove {
                RemoveHandler(CurrentMethodResultChangedEvent, value);
            }
        }

        /// <summary>
        /// Registration runs once, before the first instance exists, so the property fields are
        /// never null when instances use them.
        /// </summary>
        static InterfacePresenter() {

            InterfaceTypeProperty = DependencyProperty.Register("InterfaceType", typeof(Type),
                typeof(InterfacePresenter), new UIPropertyMetadata(null, OnInterfaceTypeChanged), ValidateInterfaceTypeValue);

            ObjectInstanceProperty = DependencyProperty.Register("ObjectInstance", typeof(object),
                typeof(InterfacePresenter), new UIPropertyMetadata(null));

            CurrentMethodResultProperty = DependencyProperty.Register("CurrentMethodResult",
                typeof(MethodResultViewModel), typeof(InterfacePresenter), new UIPropertyMetadata(null, OnCurrentMethodResultChanged));

            // Results are stored by default, and compatible types are generated by default.
            StoreMethodResultsProperty = DependencyProperty.Register("StoreMethodResults", typeof(bool), typeof(InterfacePresenter),
                new UIPropertyMetadata(true));

            KnownTypesProperty = DependencyProperty.Register("KnownTypes", typeof(IEnumerable<Type>), typeof(InterfacePresenter),
                new UIPropertyMetadata(null));

            AutoGenerateCompatibleTypesProperty = DependencyProperty.Register("AutoGenerateCompatibleTypes", typeof(bool), typeof(InterfacePresenter),
                new UIPropertyMetadata(true));

            DataTemplatesProperty = DependencyProperty.Register("DataTemplates", typeof(IEnumerable<TypeDataTemplate>),
                typeof(InterfacePresenter), new UIPropertyMetadata(null));

            // The event bubbles from this control up through its ancestors.
            CurrentMethodResultChangedEvent = EventManager.RegisterRoutedEvent("CurrentMethodResultChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InterfacePresenter));

            // WPF looks up the control template by this type as the style key. Without a matching
            // theme style, the control has no template to render.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InterfacePresenter),
                new FrameworkPropertyMetadata(typeof(InterfacePresenter)));
        }
    }
}
