using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace ObjectPresentation {
    /// <summary>
    /// Represents <see cref="T:System.Windows.Controls.Button"/> issueing <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/> after the specified <see cref="SuspendTime"/> timeout.
    /// </summary>
    public class SuspendedButton : Button {
        /// <summary>
        /// Gets or sets time after which <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/> raised.
        /// </summary>
        /// <returns>An instance of <see cref="T:System.TimeSpan"/> object.</returns>
        public TimeSpan SuspendTime {
            get {
                return (TimeSpan)GetValue(SuspendTimeProperty);
            }
            set {
                SetValue(SuspendTimeProperty, value);
            }
        }

        /// <summary>
        /// Invokes the <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/>
        /// after a <see cref="SuspendTime"/> timeout and raises <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/> event.
        /// </summary>
        protected override void OnClick() {
            // BeforeClick is raised at once on the UI thread; Click follows only after
            // SuspendTime.
            RaiseEvent(new RoutedEventArgs(BeforeClickEvent));
            // The dependency property is read here on the UI thread, because the worker thread may
            // not touch the button.
            var time = SuspendTime;
            // The wait runs on a pool thread so the UI stays responsive. Each click queues its own
            // delayed Click, so two quick clicks raise Click twice.
            ThreadPool.QueueUserWorkItem(o => {
                Thread.Sleep(time);
                // Click has to be raised on the dispatcher thread that owns the button.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() => {
                        base.OnClick();
                    }
                ));
            });
        }
        /// <summary>
        /// Identifies <see cref="P:ObjectPresentation.SuspendedButton.SuspendTime"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SuspendTimeProperty =
            DependencyProperty.Register("SuspendTime", typeof(TimeSpan), typeof(SuspendedButton), new UIPropertyMetadata(TimeSpan.Zero));
        
        /// <summary>
        /// Identifies BeforeClick routed event.
        /// </summary>
        public static readonly RoutedEvent BeforeClickEvent = EventManager.RegisterRoutedEvent("BeforeClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SuspendedButton));

        /// <summary>
        /// Handlers are held by the routed event system, not in a field, so BeforeClick bubbles
        /// like other routed events.
        /// </summary>
        public event RoutedEventHandler BeforeClick {
            add {
                AddHandler(BeforeClickEvent, value);
            }
            remove {
                RemoveHandler(BeforeClickEvent, value);
            }
        }
    }
}
