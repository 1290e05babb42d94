using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObjectPresentation
{
    /// <summary>
    /// Shows the methods of a given class information.
    /// </summary>
    public class MethodPresenter : Control
    {
        public MethodPresenter()
        {
        }

        #region Dependency Properties

        /// <summary>
        /// The property that holds method information.
        /// </summary>
        public static readonly DependencyProperty MethodInformationProperty =
            DependencyProperty.Register("MethodInformation", typeof(MethodInfo), typeof(MethodPresenter),
                new UIPropertyMetadata(null, OnMethodInformationChanged));
        
        /// <summary>
        /// The property that holds method information.
        /// </summary>
        public MethodInfo MethodInformation
        {
            get { return (MethodInfo)GetValue(MethodInformationProperty); }
            set { SetValue(MethodInformationProperty, value); }
        }

        /// <summary>
        /// Rebuilds the parameter inputs whenever the method changes. The old inputs are always
        /// discarded, even when the new method is null.
        /// </summary>
        private static void OnMethodInformationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            // generate input models
            mp.MethodParameters.Clear();
            if (mp.MethodInformation != null)
            {
                mp.MethodName = mp.MethodInformation.Name;
                // One view model per parameter, in declaration order. InvokeMethod and the output
                // loop rely on MethodParameters matching GetParameters() position for position.
                // Each model gets a copy of the current settings; later changes reach it through
                // the change callbacks below.
                mp.MethodInformation.GetParameters().ToList().ForEach(pi => mp.MethodParameters.Add(new ParameterInputValueViewModel(pi) {KnownTypes = mp.KnownTypes, AutoGenerateCompatibleTypes = mp.AutoGenerateCompatibleTypes, DataTemplates = mp.DataTemplates}));
            }
            else
            {
                mp.MethodName = null;
            }
        }

        /// <summary>
        /// The property that holds the object instance.
        /// </summary>
        public static readonly DependencyProperty ObjectInstanceProperty =
            DependencyProperty.Register("ObjectInstance", typeof(object), typeof(MethodPresenter),
                new UIPropertyMetadata(null));

        /// <summary>
        /// The property that holds the object instance.
        /// </summary>
        public object ObjectInstance
        {
            get { return GetValue(ObjectInstanceProperty); }
            set { SetValue(ObjectInstanceProperty, value); }
        }

        /// <summary>
        /// The property that holds the name of the method.
        /// </summary>
        public static readonly DependencyProperty MethodNameProperty =
            DependencyProperty.Register("MethodName", typeof(string), typeof(MethodPresenter),
                new UIPropertyMetadata(null));

        /// <summary>
        /// The property that holds the name of the method.
        /// </summary>
        public string MethodName
        {
            get { return (string)GetValue(MethodNameProperty); }
            protected set { SetValue(MethodNameProperty, value); }
        }

        private ObservableCollection<InputValueViewModel> _methodParameters;

        /// <summary>
        /// Returns the list of method's parameters values.
        /// </summary>
        public ObservableCollection<InputValueViewModel> MethodParameters
        {
            get
            {
                // Created on first access, so a freshly constructed control always has a
                // collection to bind to.
                return _methodParameters ??
                       (_methodParameters = new ObservableCollection<InputValueViewModel>());
            }
        }

        private ObservableCollection<MethodResultViewModel> _methodResults;

        /// <summary>
        /// Returns the list of method's invocation results.
        /// </summary>
        public ObservableCollection<MethodResultViewModel> MethodResults
        {
            get
            {
                return _methodResults ??
                       (_methodResults = new ObservableCollection<MethodResultViewModel>());
            }
        }

        /// <summary>
        /// The property that holds the name current method result.
        /// </summary>
        public static readonly DependencyProperty CurrentMethodResultProperty =
            DependencyProperty.Register("CurrentMethodResult", typeof(MethodResultViewModel), typeof(MethodPresenter),
                new UIPropertyMetadata(null));

        /// <summary>
        /// The property that holds the name current method result.
        /// </summary>
        public MethodResultViewModel CurrentMethodResult
        {
            get { return (MethodResultViewModel)GetValue(CurrentMethodResultProperty); }
            set { SetValue(CurrentMethodResultProperty, value); }
        }

        /// <summary>
        /// The property that holds the flag if current instance has invocation results.
        /// </summary>
        public static readonly DependencyProperty HasResultsProperty =
            DependencyProperty.Register("HasResults", typeof(bool), typeof(MethodPresenter),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The property that holds the flag if current instance has invocation results.
        /// </summary>
        public bool HasResults
        {
            get { return (bool)GetValue(HasResultsProperty); }
            protected set { SetValue(HasResultsProperty, value); }
        }

        /// <summary>
        /// The property that holds the flag if the method is being invoked.
        /// </summary>
        public static readonly DependencyProperty IsInvokingProperty =
            DependencyProperty.Register("IsInvoking", typeof(bool), typeof(MethodPresenter),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The property that holds the flag if the method is being invoked.
        /// </summary>
        public bool IsInvoking
        {
            get { return (bool)GetValue(IsInvokingProperty); }
            protected set { SetValue(IsInvokingProperty, value); }
        }

        /// <summary>
        /// The property that holds the flag if the method results should be stored in the list.
        /// </summary>
        public static readonly DependencyProperty StoreMethodResultsProperty =
            DependencyProperty.Register("StoreMethodResults", typeof(bool), typeof(MethodPresenter),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The property that holds the flag if the method results should be stored in the list.
        /// </summary>
        public bool StoreMethodResults
        {
            get { return (bool) GetValue(StoreMethodResultsProperty); }
            set { SetValue(StoreMethodResultsProperty, value); }
        }

        /// <summary>
        /// The property that holds types referenced by parameters.
        /// </summary>
        public static readonly DependencyProperty KnownTypesProperty =
            DependencyProperty.Register("KnownTypes", typeof(IEnumerable<Type>), typeof(MethodPresenter),
                new UIPropertyMetadata(null, OnKnownTypesChanged));

        /// <summary>
        /// The property that holds types referenced by parameters.
        /// </summary>
        public IEnumerable<Type> KnownTypes
        {
            get { return (IEnumerable<Type>) GetValue(KnownTypesProperty); }
            set { SetValue(KnownTypesProperty, value); }
        }

        /// <summary>
        /// Existing parameter view models hold their own copy of the known types, so a change has
        /// to be pushed to each of them.
        /// </summary>
        private static void OnKnownTypesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            foreach (var pm in mp.MethodParameters)
            {
                pm.KnownTypes = mp.KnownTypes;
            }
        }

        /// <summary>
        /// The property that holds the flag if viewmodels for types, like collections, should be automatically generated if model requires it.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateCompatibleTypesProperty =
            DependencyProperty.Register("AutoGenerateCompatibleTypes", typeof(bool), typeof(MethodPresenter),
                new UIPropertyMetadata(true, OnAutoGenerateCompatibleTypesChanged));

        /// <summary>
        /// The property that holds the flag if viewmodels for types, like collections, should be automatically generated if model requires it.
        /// </summary>
        public bool AutoGenerateCompatibleTypes
        {
            get { return (bool) GetValue(AutoGenerateCompatibleTypesProperty); }
            set { SetValue(AutoGenerateCompatibleTypesProperty, value); }
        }

        /// <summary>
        /// Pushes the new flag to every existing parameter view model, as for KnownTypes.
        /// </summary>
        private static void OnAutoGenerateCompatibleTypesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            foreach (var pm in mp.MethodParameters)
            {
                pm.AutoGenerateCompatibleTypes = mp.AutoGenerateCompatibleTypes;
            }
        }

        /// <summary>
        /// The property that holds data templates for various models.
        /// </summary>
        public static readonly DependencyProperty DataTemplatesProperty =
            DependencyProperty.Register("DataTemplates", typeof(IEnumerable<TypeDataTemplate>), typeof(MethodPresenter),
                new UIPropertyMetadata(null, OnDataTemplatesChanged));
        
        /// <summary>
        /// The property that holds data templates for various models.
        /// </summary>
        public IEnumerable<TypeDataTemplate> DataTemplates
        {
            get { return (IEnumerable<TypeDataTemplate>) GetValue(DataTemplatesProperty); }
            set { SetValue(DataTemplatesProperty, value); }
        }

        /// <summary>
        /// Pushes the new templates to every existing parameter view model, as for KnownTypes.
        /// </summary>
        private static void OnDataTemplatesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            foreach (var pm in mp.MethodParameters)
            {
                pm.DataTemplates = mp.DataTemplates;
            }
        }

        #endregion

        #region Routed Events

        /// <summary>
        /// Bubbling lets ancestors such as ObjectPresenter react to invocations from any nested
        /// presenter.
        /// </summary>
        public static readonly RoutedEvent MethodInvokeRequestedEvent =
            EventManager.RegisterRoutedEvent("MethodInvokeRequested", RoutingStrategy.Bubble,
                typeof(MethodInvokeRequestedRoutedEventHandler), typeof(MethodPresenter));

        public event MethodInvokeRequestedRoutedEventHandler MethodInvokeRequested
        {
            add { AddHandler(MethodInvokeRequestedEvent, value); }
            remove { RemoveHandler(MethodInvokeRequestedEvent, value); }
        }

        public static readonly RoutedEvent MethodInvokedEvent =
            EventManager.RegisterRoutedEvent("MethodInvoked", RoutingStrategy.Bubble,
                typeof(MethodInvokedRoutedEventHandler), typeof(MethodPresenter));

        public event MethodInvokedRoutedEventHandler MethodInvoked
        {
            add { AddHandler(MethodInvokedEvent, value); }
            remove { RemoveHandler(MethodInvokedEvent, value); }
        }

        public static readonly RoutedEvent MethodResultShownEvent =
            EventManager.RegisterRoutedEvent("MethodResultShown", RoutingStrategy.Bubble,
                typeof(MethodResultShownRoutedEventHandler), typeof(MethodPresenter));

        public event MethodResultShownRoutedEventHandler MethodResultShown
        {
            add { AddHandler(MethodResultShownEvent, value); }
            remove { RemoveHandler(MethodResultShownEvent, value); }
        }

        #endregion

        #region Commands

        private static RoutedCommand _invokeMethodCommand;
        
        /// <summary>
        /// Returns the command used to invoke the method.
        /// </summary>
        public static RoutedCommand InvokeMethodCommand
        {
            get { return _invokeMethodCommand ??
                (_invokeMethodCommand = new RoutedCommand("InvokeMethod", typeof (MethodPresenter)));
            }
        }

        /// <summary>
        /// Bindings are registered per class, so every instance handles the three commands without
        /// any per-instance binding. The command getters create the commands on first use here.
        /// </summary>
        static MethodPresenter()
        {
            // override metadata
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MethodPresenter), new FrameworkPropertyMetadata(typeof(MethodPresenter)));

            // command binding
            var ib = new CommandBinding(InvokeMethodCommand,
                ExecuteInvokeMethodCommand, CanExecuteInvokeMethodCommand);
            CommandManager.RegisterClassCommandBinding(typeof (MethodPresenter), ib);

            var si = new CommandBinding(StopInvokeMethodCommand, 
                ExecuteStopInvokeMethodCommand, CanExecuteStopInvokeMethodCommand);
            CommandManager.RegisterClassCommandBinding(typeof(MethodPresenter), si);

            var mr = new CommandBinding(ClearMethodResultsCommand, 
                ExecuteClearMethodResultsCommand, CanExecuteClearMethodResultsCommand);
            CommandManager.RegisterClassCommandBinding(typeof(MethodPresenter), mr);
        }

        /// <summary>
        /// Requires both a method and an instance. InvokeMethod checks again because either can
        /// change between the query and execution.
        /// </summary>
        private static void CanExecuteInvokeMethodCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            // command is enabled if method is available
            e.CanExecute = mp.MethodInformation != null && mp.ObjectInstance != null;
        }

        private Thread _invokeMethodThread;

        private static void ExecuteInvokeMethodCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            mp.InvokeMethod();
        }

        /// <summary>
        /// Runs on the UI thread and snapshots the method and instance, so later property changes
        /// do not affect a running invocation. The parameter array is built once: MethodInfo.Invoke
        /// writes ref and out results back into this same array, which the completion callback
        /// reads by position.
        /// </summary>
        private void InvokeMethod()
        {
            var mi = MethodInformation;
            var obj = ObjectInstance;
            if (mi == null || obj == null)
                return;

            IsInvoking = true;

            var parameters = MethodParameters.Select(p => p.Value).ToArray();

            // raise event
            var ea = new MethodInvokeRequestedRoutedEventArgs(MethodInvokeRequestedEvent)
            {
                MethodInformation = mi, Parameters = parameters
            };
            // Raised synchronously on the UI thread before the worker starts. Handlers see the
            // same parameter array the method will receive.
            RaiseEvent(ea);

            // invoke method
            _invokeMethodThread = new Thread(() =>
            {
                // Captured so the completion callback and the CompareExchange can tell this
                // invocation apart from a later one that replaced the field.
                var thread = Thread.CurrentThread;
                var aborted = false;
                OutputValueViewModel methodReturnValue = null;
                OutputValueViewModel methodException = null;
                try
                {
                    // invoke method action
                    var returnValue = mi.Invoke(obj, parameters);
                    // convert to output value model
                    methodReturnValue = mi.ReturnType != typeof(void) ?
                        new OutputValueViewModel(returnValue) : null;
                }
                catch (ThreadAbortException)
                {
                    // aborted by external thread
                    aborted = true;
                }
                catch (TargetInvocationException ex)
                {
                    // Exceptions thrown inside the invoked method arrive wrapped. Unwrapping shows
                    // the method's own exception. Other exceptions, such as argument mismatches,
                    // come from Invoke itself and are shown as they are.
                    methodException = new OutputValueViewModel(ex.InnerException);
                }
                catch (Exception ex)
                {
                    methodException = new OutputValueViewModel(ex);
                }
                finally
                {
                    // The result is built on the dispatcher thread because dependency properties,
                    // the result collection and RaiseEvent belong to it.
                    if (!aborted)
                        // invocation succeeded
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // set data templates
                            if (methodReturnValue != null)
                            {
                                methodReturnValue.DataTemplates = DataTemplates;
                            }
                            if (methodException != null)
                            {
                                methodException.DataTemplates = DataTemplates;
                            }
                                
                            // create method descriptor
                            var r = new MethodResultViewModel
                                    {
                                        MethodName = mi.Name,
                                        ResultTime = DateTime.Now,
                                        MethodReturnValue = methodReturnValue,
                                        MethodException = methodException
                                    };

                            // generate output values
                            var valueIndex = 0;
                            // valueIndex counts every parameter, not only out and ref ones, so it
                            // stays aligned with the parameters array. For (int a, out int b, ref
                            // string c), outputs are read from indices 1 and 2.
                            foreach (var pi in mi.GetParameters())
                            {
                                // Out parameters also have a by-ref type. A ref parameter has
                                // IsOut false, so the IsByRef test is what catches it.
                                if (pi.IsOut || pi.ParameterType.IsByRef)
                                {
                                    // generate output value view model
                                    r.MethodOutputs.Add(new ParameterOutputValueViewModel(pi, parameters[valueIndex])
                                    {
                                        DataTemplates = DataTemplates
                                    });
                                }

                                valueIndex++;
                            }

                            // The result raises these from its own commands. This control removes
                            // it from the list or bubbles MethodResultShown.
                            r.Removed += OnMethodResultRemoved;
                            r.Shown += OnMethodResultShown;

                            // store
                            if (StoreMethodResults)
                            {
                                MethodResults.Add(r);
                                HasResults = true;
                            }

                            // set as current
                            CurrentMethodResult = r;

                            // set state as invoked, unless a later invocation is running
                            if (_invokeMethodThread == null || _invokeMethodThread == thread)
                                IsInvoking = false;

                            // raise event
                            var eaResult = new MethodInvokedRoutedEventArgs(MethodInvokedEvent)
                            {
                                MethodInformation = mi, MethodResult = r
                            };
                            RaiseEvent(eaResult);
                        }));
                }

                // clear only this invocation's thread, not a later one
                Interlocked.CompareExchange(ref _invokeMethodThread, null, thread);
            });

            _invokeMethodThread.Start();
        }

        /// <summary>
        /// Also called for results that were never stored. Remove is then a no-op, and HasResults
        /// is recomputed from the list either way.
        /// </summary>
        private void OnMethodResultRemoved(MethodResultViewModel result)
        {
            if (CurrentMethodResult == result)
            {
                CurrentMethodResult = null;
            }

            // remove from collection
            MethodResults.Remove(result);
            if (MethodResults.Count < 1)
            {
                HasResults = false;
            }
        }

        private void OnMethodResultShown(MethodResultViewModel result)
        {
            // raise event
            var eaResult = new MethodResultShownRoutedEventArgs(MethodResultShownEvent)
            {
                MethodResult = result
            };
            RaiseEvent(eaResult);
        }   

        private static RoutedCommand _stopInvokeMethodCommand;

        /// <summary>
        /// Returns the command used to stop the method.
        /// </summary>
        public static RoutedCommand StopInvokeMethodCommand
        {
            get
            {
                return _stopInvokeMethodCommand ??
                    (_stopInvokeMethodCommand = new RoutedCommand("StopInvokeMethod", typeof(MethodPresenter)));
            }
        }

        /// <summary>
        /// Follows IsInvoking rather than the thread field, so stopping stays available until a
        /// completion or stop resets the flag.
        /// </summary>
        private static void CanExecuteStopInvokeMethodCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            // command is enabled if invocation thread is available
            e.CanExecute = mp.IsInvoking;
        }

        private static void ExecuteStopInvokeMethodCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            mp.StopInvokeMethod();
        }

        /// <summary>
        /// Aborts the running worker, which then posts no result. IsInvoking is reset even when no
        /// thread is running.
        /// </summary>
        private void StopInvokeMethod()
        {
            var thread = _invokeMethodThread;
            if (thread != null)
            {
                thread.Abort();
                _invokeMethodThread = null;
            }

            // change state
            IsInvoking = false;
        }

        private static RoutedCommand _clearMethodResultsCommand;

        /// <summary>
        /// Returns the command used to clear method results.
        /// </summary>
        public static RoutedCommand ClearMethodResultsCommand
        {
            get
            {
                return _clearMethodResultsCommand ??
                    (_clearMethodResultsCommand = new RoutedCommand("ClearMethodResults", typeof(MethodPresenter)));
            }
        }

        private static void CanExecuteClearMethodResultsCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            // command is enabled if there are results present
            e.CanExecute = mp.HasResults;
        }

        private static void ExecuteClearMethodResultsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var mp = sender as MethodPresenter;
            if (mp == null)
                return;

            mp.ClearMethodResults();
        }

        /// <summary>
        /// Leaves CurrentMethodResult unchanged, so the last result can stay displayed after the
        /// list is cleared.
        /// </summary>
        private void ClearMethodResults()
        {
            MethodResults.Clear();
            HasResults = false;
        }

        #endregion
    }
}
