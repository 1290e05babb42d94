using System.Reflection;
using System.Windows;

namespace ObjectPresentation
{
    /// <summary>
    /// Holds the data of the MethodInvokeRequested routed event: the method about to be invoked and its parameters.
    /// </summary>
    public class MethodInvokeRequestedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes the event data for a routed event.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        public MethodInvokeRequestedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        /// <summary>
        /// The method about to be invoked.
        /// </summary>
        public MethodInfo MethodInformation { get; set; }

        /// <summary>
        /// The parameter values the method is invoked with.
        /// </summary>
        public object[] Parameters { get; set; }
    }
}
