using System;
using System.Windows;

namespace ObjectPresentation
{
    /// <summary>
    /// Pairs a value type with the data template that presents values of that type.
    /// </summary>
    public class TypeDataTemplate
    {
        /// <summary>
        /// The type of the values the template presents.
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// The data template that presents a value of <see cref="ValueType"/>.
        /// </summary>
        public DataTemplate ValueViewModelDataTemplate { get; set; }
    }
}
