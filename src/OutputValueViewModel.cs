using System;

namespace ObjectPresentation
{
    /// <summary>
    /// Presents a value read-only: a method's return value, a thrown exception or an object's members.
    /// </summary>
    public class OutputValueViewModel : InputValueViewModel
    {
        /// <summary>
        /// Generates an output value for an object; an exception is presented through <see cref="ExceptionData"/>.
        /// </summary>
        /// <param name="value">The object to be presented.</param>
        public OutputValueViewModel(object value)
            : this(value is Exception ? new ExceptionData((Exception)value) : value, null)
        {
        }

        /// <summary>
        /// Generates an output value for an object.
        /// </summary>
        /// <param name="value">The object to be presented.</param>
        /// <param name="valueType">The type presented when the value is null.</param>
        protected OutputValueViewModel(object value, Type valueType)
        {
            // Output values are read-only, so editing is switched off before the type and value
            // are set.
            IsEditable = false;
            // the type goes first, so that a Boolean's default value doesn't replace the value
            ValueType = value != null ? value.GetType() : valueType;
            // When value is null, the value keeps the type given by valueType, which the public
            // constructor leaves null.
            Value = value;
        }
    }
}
