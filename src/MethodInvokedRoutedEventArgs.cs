using System.Reflection;
using System.Windows;

namespace ObjectPresentation
{
    /// <summary>
    /// Holds the data of the MethodInvoked routed event: the invoked method and its result.
    /// </summary>
    public class MethodInvokedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes the event data for a routed event.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        public MethodInvokedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        /// <summary>
        /// The invoked method.
        /// </summary>
        public MethodInfo MethodInformation { get; set; }

        /// <summary>
        /// The result of the invocation.
        /// </summary>
        public MethodResultViewModel MethodResult { get; set; }
    }
}
