using System.Reflection;

namespace ObjectPresentation
{
    /// <summary>
    /// Presents the value of an out or ref parameter after a method invocation.
    /// </summary>
    public class ParameterOutputValueViewModel : OutputValueViewModel
    {
        /// <summary>
        /// Generates an output value for a parameter.
        /// </summary>
        /// <param name="pi">Parameter information.</param>
        /// <param name="value">The parameter's value after the invocation.</param>
        public ParameterOutputValueViewModel(ParameterInfo pi, object value)
            : base(value, pi.ParameterType)
        {
            // The base receives the parameter type, which is used only when the value after the
            // invocation is null.
            Name = pi.Name;
        }
    }
}
