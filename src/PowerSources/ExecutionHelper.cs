/*
 * Keeps a single production flag for the controller, true while it is in Auto mode or while the
 * RAPID task of the active weld system is running. Activate subscribes to the controller's
 * operating-mode changes and to the process's active-weld-system changes. Each of these, and each
 * task execution-state change, runs OnProductionModeChanged, which recomputes the flag and raises
 * ProductionModeChanged only when it flips. In the Manual modes the task's execution-state event
 * is attached so that a running program can raise the flag; in Auto it is detached, because Auto
 * alone already makes the flag true. Deactivate detaches the handlers, and Dispose releases the
 * task, controller and process.
 */
using System;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.AW.Diagnostics;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    public class ExecutionHelper : IDisposable, ITacActivation
    {
        /// <summary>
        /// Source of the operating mode and of RAPID tasks; created in the constructor and released
        /// and set to null by Dispose.
        /// </summary>
        private Controller _controller;

        /// <summary>
        /// The RAPID task named by the active weld system's definition, or null when that name is
        /// empty or no lookup has run yet.
        /// </summary>
        private Task _activeTask;

        /// <summary>
        /// Guards every read and replacement of _activeTask, so IsExecuting never sees a task
        /// between its disposal and being set to null.
        /// </summary>
        private readonly object _activeTaskLock = new object();

        private Process _process;

        /// <summary>
        /// Guards _inProduction so the compare-and-set in OnProductionModeChanged and the
        /// InProduction getter work on one consistent value.
        /// </summary>
        private readonly object _inProductionLock = new object();
        /// <summary>
        /// Last computed production state; starts false and is changed only by
        /// OnProductionModeChanged.
        /// </summary>
        private bool _inProduction;
        private bool _isDisposed;

        public event EventHandler ProductionModeChanged;
        public bool InProduction
        {
            get
            {
                lock (_inProductionLock)
                {
                    return _inProduction;
                }
            }
        }

        public bool InAuto
        {
            get
            {
                return _controller.OperatingMode == ControllerOperatingMode.Auto;
            }
        }

        /// <summary>
        /// True only when a task is held and its state is Running; with no task held it is false.
        /// Any failure is logged and then rethrown to the caller.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                try
                {
                    bool execStateRunning = false;

                    lock (_activeTaskLock)
                    {
                        if (_activeTask != null)
                        {
                            execStateRunning = _activeTask.ExecutionState == ExecutionState.Running;
                        }
                    }

                    return execStateRunning;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e, this, "IsExecuting:getter");
                    throw e;
                }
            }
        }

        public ExecutionHelper()
        {
            _controller = new Controller();
            _process = new Process();
        }

        ~ExecutionHelper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its cleanup once, guarded by _isDisposed: it detaches and disposes the task under
        /// its lock, then disposes the controller and the process. Exceptions are logged, not
        /// thrown.
        /// </summary>
        public void Dispose(bool dispose)
        {
            try
            {
                {
                    if (!_isDisposed)
                    {
                        lock (_activeTaskLock)
                        {
                            if (_activeTask != null)
                            {
                                _activeTask.ExecutionStateChanged -= _activeTask_ExecutionStateChanged;

                                // ---> Dispose the object.
                                _activeTask.Dispose();
                                _activeTask = null;
                            }
                        }

                        if (_controller != null)
                        {
                            _controller.Dispose();
                            _controller = null;
                        }

                        if (_process != null)
                        {
                            _process.ActiveWeldSystemChanged -= _process_ActiveWeldSystemChanged;
                            _process.Dispose();
                            _process = null;
                        }

                        _isDisposed = true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "Dispose");
            }
        }

        /// <summary>
        /// Auto detaches the task handler because Auto already makes production true; Manual and
        /// ManualNotVerified attach it so that a running task can set production. Any other mode
        /// value leaves the subscription unchanged. Both branches also refresh which task is held.
        /// </summary>
        private void UpdateTaskExecutionSubscription()
        {
            ControllerOperatingMode operatingMode = _controller.OperatingMode;

            switch (operatingMode)
            {
                case ControllerOperatingMode.Auto:
                    SetTaskExecutionSubscription(false);
                    break;

                case ControllerOperatingMode.Manual:
                case ControllerOperatingMode.ManualNotVerified:
                    SetTaskExecutionSubscription(true);
                    break;
            }
        }

        /// <summary>
        /// Makes _activeTask follow the active weld system's task and then attaches the state
        /// handler, or with false refreshes the task and detaches it.
        /// </summary>
        private void SetTaskExecutionSubscription(bool activate)
        {
            try
            {
                lock (_activeTaskLock)
                {
                    //
                    // Remove existing event handler
                    //
                    bool updateTask = _activeTask == null;

                    if (_activeTask != null)
                    {
                        // A held task whose name no longer matches the active weld system is
                        // detached and disposed, so it stops raising events, and it is marked for
                        // replacement.
                        if (_activeTask.Name != _process.ActiveWeldSystem.Definition.TaskName)
                        {
                            updateTask = true;

                            _activeTask.ExecutionStateChanged -= _activeTask_ExecutionStateChanged;

                            // ---> Dispose the object.
                            _activeTask.Dispose();
                            _activeTask = null;
                        }
                    }

                    if (updateTask)
                    {
                        string taskName = _process.ActiveWeldSystem.Definition.TaskName;
                        // An empty task name leaves _activeTask null, so IsExecuting reports false
                        // and no handler gets attached.
                        if (!string.IsNullOrEmpty(taskName))
                        {
                            _activeTask = _controller.Rapid.GetTask(taskName);
                        }
                    }

                    //
                    // Attach the new
                    //
                    if (activate)
                    {
                        if (_activeTask != null)
                        {
                            // Detaching first keeps the handler attached only once when this runs
                            // again on the same task.
                            _activeTask.ExecutionStateChanged -= _activeTask_ExecutionStateChanged;
                            _activeTask.ExecutionStateChanged += _activeTask_ExecutionStateChanged;
                        }
                    }
                    else if (_activeTask != null)
                    {
                        _activeTask.ExecutionStateChanged -= _activeTask_ExecutionStateChanged;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "SetTaskExecutionSubscription");
            }
        }

        private void _activeTask_ExecutionStateChanged(object sender, ExecutionStateChangedEventArgs se)
        {
            try
            {
                OnProductionModeChanged(sender, se);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "_activeTask_ExecutionStateChanged");
            }
        }

        /// <summary>
        /// The task subscription is refreshed before production is recomputed, so IsExecuting
        /// already reads the task matching the new mode.
        /// </summary>
        private void _controller_OperatingModeChanged(object sender, OperatingModeChangedEventArgs oe)
        {
            try
            {
                UpdateTaskExecutionSubscription();
                OnProductionModeChanged(sender, oe);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "_controller_OperatingModeChanged");
            }
        }

        /// <summary>
        /// The new weld system may name another task, so the task is swapped before production is
        /// recomputed.
        /// </summary>
        private void _process_ActiveWeldSystemChanged(object sender, WeldSystemEventArgs we)
        {
            try
            {
                UpdateTaskExecutionSubscription();
                OnProductionModeChanged(sender, we);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "_process_ActiveWeldSystemChanged");
            }
        }

        /// <summary>
        /// Computes the new value outside the lock, then compares and stores it under
        /// _inProductionLock, and raises the event after leaving the lock. Example: in Manual with
        /// the task Running, InAuto is false and IsExecuting is true, so the result is true; if
        /// _inProduction was false it becomes true and the event fires. A later switch to Auto
        /// keeps the result true, so nothing fires.
        /// </summary>
        protected virtual void OnProductionModeChanged(object sender, EventArgs ee)
        {
            try
            {
                bool productionMode = InAuto || IsExecuting;
                bool hasChanges = false;

                //
                // If in-production is changed, fire the new mode
                //
                lock (_inProductionLock)
                {
                    if (productionMode != _inProduction)
                    {
                        _inProduction = productionMode;
                        hasChanges = true;
                    }
                }

                if (hasChanges && ProductionModeChanged != null)
                {
                    // The sender and arguments are passed on unchanged from whichever event
                    // triggered the check.
                    ProductionModeChanged(sender, ee);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "OnProductionModeChanged");
            }
        }

        #region ITacActivation Members

        /// <summary>
        /// Removing each handler before adding it keeps repeated Activate calls from stacking
        /// subscriptions. Each handler is then called directly with arguments built from the
        /// current state. This brings the task subscription and production flag in line with the
        /// controller at once, instead of waiting for the next change.
        /// </summary>
        public void Activate()
        {
            _controller.OperatingModeChanged -= _controller_OperatingModeChanged;
            _controller.OperatingModeChanged += _controller_OperatingModeChanged;
            _controller_OperatingModeChanged(this, new OperatingModeChangedEventArgs(_controller.OperatingMode, DateTime.Now));

            _process.ActiveWeldSystemChanged -= _process_ActiveWeldSystemChanged;
            _process.ActiveWeldSystemChanged += _process_ActiveWeldSystemChanged;
            _process_ActiveWeldSystemChanged(this, new WeldSystemEventArgs(_process.ActiveWeldSystem));

            UpdateTaskExecutionSubscription();
        }

        /// <summary>
        /// Detaches all three handlers while still refreshing the held task, so InProduction keeps
        /// its last value until Activate runs again.
        /// </summary>
        public void Deactivate()
        {
            _controller.OperatingModeChanged -= _controller_OperatingModeChanged;

            _process.ActiveWeldSystemChanged -= _process_ActiveWeldSystemChanged;

            SetTaskExecutionSubscription(false);
        }

        #endregion
    }
}
