using System;
using System.Reflection;

namespace ObjectPresentation {
    /// <summary>
    /// Represents an instance view model of a <see cref="T:System.Reflection.PropertyInfo"/> structure.
    /// </summary>

    
    public class PropertyInputValueViewModel : InputValueViewModel {
        private PropertyInfo _propertyInformation;
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyInputValueViewModel"/> class.
        /// </summary>
        /// <param name="pi">The information about property to be shown.</param>
        public PropertyInputValueViewModel(PropertyInfo pi)
            : this(pi, 0) {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyInputValueViewModel"/> class.
        /// </summary>
        /// <param name="pi">The information about property to be shown.</param>
        /// <param name="valueLevel">
        /// The level of depth that has been reached in the presentation process (for example,
        /// a value of 2 means, that this view model's property and the property of its parent model
        /// have already been generated)
        /// </param>
        public PropertyInputValueViewModel(PropertyInfo pi, int valueLevel) {
            // ValueLevel is assigned first because setting PropertyInformation runs the virtual
            // OnPropertyInformationChanged, so an override already sees the level.
            ValueLevel = valueLevel;
            PropertyInformation = pi;
        }

        /// <summary>
        /// Gets or sets the information about the property that is described in this view model.
        /// </summary>

        public PropertyInfo PropertyInformation {
            protected get { return _propertyInformation; }
            set {
                // Assigning the same PropertyInfo again does not call the change hook, so Name and
                // ValueType are refreshed only for a different value.
                if(_propertyInformation != value) {
                    PropertyInfo oldValue = _propertyInformation;
                    _propertyInformation = value;
                    OnPropertyInformationChanged(oldValue, _propertyInformation);
                }
            }
        }

        /// <summary>
        /// Updates information stored in this view model about a property that is represented here.
        /// </summary>
        /// <param name="oldValue">Old <see cref="T:System.Reflection.PropertyInfo"/> object that represents the property information</param>
        /// <param name="newValue">New <see cref="T:System.Reflection.PropertyInfo"/> object that represents the property information</param>

        protected virtual void OnPropertyInformationChanged(PropertyInfo oldValue, PropertyInfo newValue) {
            // Setting null keeps the previous Name and ValueType instead of clearing them.
            if(newValue == null) {
                return;
            }
            Name = newValue.Name;
            ValueType = newValue.PropertyType;
        }

        /// <inheritDoc />
        protected override void SetObjectFieldValue(object o) {
            if(o == null) {
                return;
            }
            var type = o.GetType();
            // The property is looked up by Name on the runtime type of o, not on the declaring
            // type of PropertyInformation, so a same-named property on a derived type is the one
            // that gets set.
            var prop = type.GetProperty(Name);
            try {
                prop.SetValue(o, GetValue(), null);
            }
            catch(Exception) {
            }
        }
    }
}
