using System;
using System.Reflection;

namespace ObjectPresentation
{
    /// <summary>
    /// Generates an input value for a specified field.
    /// </summary>
    public class FieldInputValueViewModel : InputValueViewModel
    {
        /// <summary>
        /// Generates an input value for a field.
        /// </summary>
        /// <param name="fi">Field information.</param>
        public FieldInputValueViewModel(FieldInfo fi)
            : this(fi, 0)
        {
        }

        /// <summary>
        /// Generates an input value for a field.
        /// </summary>
        /// <param name="fi">Field information.</param>
        /// <param name="valueLevel">Parameter level in dependency graph.</param>
        public FieldInputValueViewModel(FieldInfo fi, int valueLevel)
        {
            ValueLevel = valueLevel;
            FieldInformation = fi;
        }

        #region Reflection Members

        private FieldInfo _fieldInformation;

        /// <summary>
        /// Represents the field information this generator was created for.
        /// </summary>
        public FieldInfo FieldInformation
        {
            protected get { return _fieldInformation; }
            set
            {
                // Assigning the same FieldInfo again skips the change callback, so Name and
                // ValueType are not derived a second time.
                if (_fieldInformation == value)
                    return;

                var oldValue = _fieldInformation;
                _fieldInformation = value;
                OnFieldInformationChanged(oldValue, _fieldInformation);
            }
        }

        /// <summary>
        /// Field information has changed.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnFieldInformationChanged(FieldInfo oldValue, FieldInfo newValue)
        {
            // A null field keeps the previous Name and ValueType.
            if (newValue == null)
                return;
            
            Name = newValue.Name;
            ValueType = newValue.FieldType;
        }
        #endregion

        #region Setters

        protected override void SetObjectFieldValue(object o)
        {
            if (o == null)
                return;

            var type = o.GetType();
            // The field is looked up by Name on the runtime type of o rather than through
            // FieldInformation, and GetField(string) finds only public fields. If none matches, fi
            // is null and the resulting exception is caught below, so o is left unchanged.
            var fi = type.GetField(Name);
            try
            {
                // set value using reflection
                fi.SetValue(o, GetValue());
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
