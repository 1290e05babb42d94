using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ObjectPresentation
{
    /// <summary>
    /// External events.
    /// </summary>
    public delegate void MethodInvokeRequestedRoutedEventHandler(object sender, MethodInvokeRequestedRoutedEventArgs e);
    /// <summary>
    /// Handler types for the routed events registered by MethodPresenter.
    /// </summary>
    public delegate void MethodInvokedRoutedEventHandler(object sender, MethodInvokedRoutedEventArgs e);
    public delegate void MethodResultShownRoutedEventHandler(object sender, MethodResultShownRoutedEventArgs e);

    /// <summary>
    /// Holds the result of one method invocation: its return value, exception and output parameters.
    /// </summary>
    public class MethodResultViewModel : BaseViewModel
    {
        /// <summary>
        /// The name of the invoked method.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// The time the invocation ended.
        /// </summary>
        public DateTime ResultTime { get; set; }

        /// <summary>
        /// The returned value, or null for a void method or a failed invocation.
        /// </summary>
        public OutputValueViewModel MethodReturnValue { get; set; }

        /// <summary>
        /// The thrown exception, or null if the method succeeded.
        /// </summary>
        public OutputValueViewModel MethodException { get; set; }

        /// <summary>
        /// Created on first access. It is filled by the presenter only for out and ref parameters.
        /// </summary>
        private ObservableCollection<OutputValueViewModel> _methodOutputs;

        /// <summary>
        /// The values of the out and ref parameters after the invocation.
        /// </summary>
        public ObservableCollection<OutputValueViewModel> MethodOutputs
        {
            get
            {
                return _methodOutputs ??
                       (_methodOutputs = new ObservableCollection<OutputValueViewModel>());
            }
        }

        #region RemoveCommand

        private ICommand _removeCommand;

        /// <summary>
        /// Returns the command that removes this result.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                // Always executable. The owning presenter decides what removal means by handling
                // Removed.
                return _removeCommand ?? (_removeCommand = new GeneralCommand(o => Raise(Removed), o => true));
            }
        }

        /// <summary>
        /// Raised when the user removes this result.
        /// </summary>
        public event Action<MethodResultViewModel> Removed;

        #endregion

        #region ShowCommand

        private ICommand _showCommand;

        /// <summary>
        /// Returns the command that shows this result again.
        /// </summary>
        public ICommand ShowCommand
        {
            get
            {
                // Always executable. The owning presenter bubbles Shown as a routed event.
                return _showCommand ?? (_showCommand = new GeneralCommand(o => Raise(Shown), o => true));
            }
        }

        /// <summary>
        /// Raised when the user shows this result again.
        /// </summary>
        public event Action<MethodResultViewModel> Shown;

        #endregion

        /// <summary>
        /// Does nothing when there are no subscribers. The event is passed by value, so the null
        /// check and the call use the same delegate.
        /// </summary>
        private void Raise(Action<MethodResultViewModel> handler)
        {
            if (handler != null)
                handler(this);
        }
    }
}
