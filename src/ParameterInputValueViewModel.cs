using System.Reflection;

namespace ObjectPresentation
{
    /// <summary>
    /// Generates an input value for a specified method parameter.
    /// </summary>
    public class ParameterInputValueViewModel : InputValueViewModel
    {
        /// <summary>
        /// Generates an input value for a method parameter.
        /// </summary>
        /// <param name="pi">Parameter information.</param>
        public ParameterInputValueViewModel(ParameterInfo pi)
        {
            Name = pi.Name;
            // A ref or out parameter has a by-ref type, which the ValueType setter unwraps to its
            // element type while setting IsByRef.
            ValueType = pi.ParameterType;
        }
    }
}
