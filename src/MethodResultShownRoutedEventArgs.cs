using System.Windows;

namespace ObjectPresentation
{
    /// <summary>
    /// Holds the data of the MethodResultShown routed event: the result shown again.
    /// </summary>
    public class MethodResultShownRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes the event data for a routed event.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        public MethodResultShownRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        /// <summary>
        /// The result shown again.
        /// </summary>
        public MethodResultViewModel MethodResult { get; set; }
    }
}
