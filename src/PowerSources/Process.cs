/*
 * Tracks which weld system is active on the controller and shares it through a reference-counted
 * Process front. Every Process instance uses one static ProcessInternal, created by the first
 * constructor and disposed when the reference count falls to zero. ProcessInternal reads two RAPID
 * variables, an arc system number and a task name that it maps to a TCP robot unit, looks up the
 * matching definition in the WeldUnitMap, picks the first plugin that is compatible with it, and
 * raises ActiveWeldSystemChanged. Controller change events are subscribed only while at least one
 * handler is attached, and an I/O unit subscription for the active definition's unit moves its
 * IoState between Connected and Disconnected.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using Diag = DRAVEVIO.Robotics.AW.Diagnostics;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    /// <summary>
    /// Pairs a definition with its communication state; as a value type, each copy handed out by
    /// ActiveWeldSystem is a snapshot that later changes do not alter.
    /// </summary>
    public struct WeldSystem
    {
        private WeldSystemDefinition _definition;
        /// <summary>
        /// Power source definition.
        /// </summary>
        public WeldSystemDefinition Definition
        {
          get { return _definition; } 
          // Internal setters keep outside code from changing a snapshot's content.
          internal set { _definition = value; } 
        }
		
        private IOState _ioState;
        /// <summary>
        /// State of power source communication.
        /// </summary>
        public IOState IoState
        {
          get { return _ioState; }
          internal set { _ioState = value; }
        }

        /// <summary>
        /// Constructor for the <c>WeldSystem</c> struct.
        /// </summary>
        /// <param name="weldSystemDefinition"><see cref="WeldSystemDefinition"/> instance to initialize the <c>WeldSystem</c> with.</param>
        /// <param name="ioState"><see cref="DRAVEVIO.Robotics.AW.PowerSources.IOState"/> instance to initialize the <c>WeldSystem</c> with.</param>
        internal WeldSystem(WeldSystemDefinition weldSystemDefinition, IOState ioState)
        {
            _definition = weldSystemDefinition;
            _ioState = ioState;
        }
        
    }

    public class WeldSystemEventArgs : System.EventArgs
    {
        /// <summary>
        /// Carries its own copy of the struct taken when the event was raised.
        /// </summary>
        public WeldSystem WeldSystem;

        /// <summary>
        /// Initializes an instance of the WeldSystemEventArgs class with a specified <see cref="WeldSystem"/>.
        /// </summary>
        /// <param name="weldSystem">The <see cref="WeldSystem"/> of the WeldSystemEventArgs instance being created.</param>
        public WeldSystemEventArgs(WeldSystem weldSystem)
        {
            this.WeldSystem = weldSystem;
        }
    }

    /// <summary>
    /// Shared access to the active weld system.
    /// </summary>
    public class Process : IDisposable
    {
        /// <summary>
        /// The count, the shared instance and the lock are static, so they are common to every
        /// Process instance.
        /// </summary>
        private static int _RefCount = 0;
        private static ProcessInternal _InternalProcess = null;
        private static readonly object _RefCountLock = new object();
        private bool _isDisposed = false;

        /// <summary>
        /// Event for when the active weld system has changed.
        /// </summary>
        public event WeldSystemEventHandler ActiveWeldSystemChanged
        {
            add
            {
                // Removing before adding means a handler added twice is registered only once; both
                // accessors forward to the shared instance.
                _InternalProcess.ActiveWeldSystemChanged -= value;
                _InternalProcess.ActiveWeldSystemChanged += value;
            }
            remove
            {
                _InternalProcess.ActiveWeldSystemChanged -= value;
            }
        }

        /// <summary>
        /// Property for getting the active weld system.
        /// </summary>
        public WeldSystem ActiveWeldSystem
        {
            get
            {
                // Returns a copy read under the shared instance's change lock.
                return _InternalProcess.ActiveWeldSystem;
            }
        }

        /// <summary>
        /// Property for getting the active plugin.
        /// </summary>
        internal IIntegratedPSView ActivePlugin
        {
            get
            {
                return _InternalProcess.ActivePlugin;
            }
        }

        /// <summary>
        /// Method for setting the plugin manager and reinitializing the process to use it.
        /// </summary>
        /// <param name="pluginManager">The plugin manager to use in the process.</param>
        internal void SetPluginManager(IPluginManager pluginManager)
        {
            // Setting the manager at once re-selects the plugin and raises ActiveWeldSystemChanged
            // with the result.
            _InternalProcess.PluginManager = pluginManager;
        }
                
        /// <summary>
        /// Constructor for the Process class.
        /// </summary>
        public Process()
        {
            try
            {
                // Only the first instance connects to the controller; later ones reuse the shared
                // object. If construction throws, the count is not incremented and the instance
                // counts as disposed, so its finalizer gives nothing back.
                lock (_RefCountLock)
                {
                    if (_InternalProcess == null)
                    {
                        _InternalProcess = new ProcessInternal();
                        // Runs only for the first instance; before this call the shared object has
                        // no manager and its plugin is null.
                        SetPluginManager(new PluginManager());
                    }
                    // Incremented only after the shared object exists, so a failed first
                    // construction leaves the count unchanged.
                    _RefCount++;
                }
            }
            catch (Exception ex)
            {
                _isDisposed = true;
                Diag.Debug.WriteLine(ex, this, "ctor()");
                throw ex;
            }
        }

        ~Process()
        {
            // An instance that was never disposed still returns its reference when collected,
            // because Dispose(false) takes the same path.
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the shared process when the last reference is disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the shared process when the last reference is disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                lock (_RefCountLock)
                {
                    // Example: two instances make the count 2; disposing one gives 1 and the
                    // shared object stays; disposing the other gives 0, the shared object is
                    // disposed and nulled, and the next constructor builds a new one.
                    if (--_RefCount <= 0)
                    {
                        if (_InternalProcess != null)
                        {
                            _InternalProcess.Dispose();
                            _InternalProcess = null;
                        }
                    }
                }
                // Set after the decrement so a second Dispose or the finalizer cannot decrement
                // again.
                _isDisposed = true;
            }
        }

        #endregion
    }

    /// <summary>
    /// Internal processing class.
    /// </summary>
    internal class ProcessInternal : IDisposable
    {
        #region Fields

        /// <summary>
        /// The current definition and its IoState; replaced as a whole by UpdateActiveWeldSystem,
        /// and changed in place only by _IOUnitState_Changed.
        /// </summary>
        private WeldSystem _activeWeldSystem;
        private IntegratedPowerSourceConfig _integratedPSConfig;
        private IPluginManager _pluginManager;
        private IIntegratedPSView _activePlugin;
        
        private Controller _controller;
        private DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData _weldSystemRapidData;
        private DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData _weldIRBRapidData;
        /// <summary>
        /// Together with _selectedMechanicalUnit, this is the key passed to GetWeldSystem; the two
        /// start at 0 and "" until the RAPID values are read.
        /// </summary>
        private int _selectedArcSystem;
        private string _selectedMechanicalUnit = "";
        /// <summary>
        /// Maps a RAPID task name to its TCP robot mechanical unit name; filled once in the
        /// constructor.
        /// </summary>
        private Dictionary<string, string> _mechUnitNameFromTask = new Dictionary<string, string>();

        private IOSystemHelper  _ioHelper;
        private IOUnitSubscription _unitSubscription;
        
        private WeldSystemEventHandler _activeWeldSystemChanged;
        /// <summary>
        /// Lock order is the change lock first, then _pluginManagerLock, as taken in
        /// UpdateActiveWeldSystem.
        /// </summary>
        private object _changeActiveWeldSystemLock = new object();
        private object _pluginManagerLock = new object();
        private bool _isDisposed = false;
        #endregion

        #region Properties

        public WeldSystem ActiveWeldSystem
        {
            // The setter takes no lock; its only caller, UpdateActiveWeldSystem, already holds the
            // change lock.
            get { lock (_changeActiveWeldSystemLock) { return _activeWeldSystem; } }
            set { _activeWeldSystem = value; }
        }

        internal IPluginManager PluginManager
        {
            set 
            {
                // Only the assignment is locked; the plugin manager lock is released before the
                // update, which then takes the change lock first and the plugin manager lock
                // second.
                lock (_pluginManagerLock)
                {
                    _pluginManager = value;
                }
                UpdateActiveWeldSystem(false);
            }
        }

        internal IIntegratedPSView ActivePlugin
        {
            get
            {
                // Null until a plugin reports Connected or Disconnected for the active definition.
                return _activePlugin;
            }
        }
        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Constructor for the ProcessInternal class.
        /// </summary>
        public ProcessInternal()
        {
            try
            {
                _controller = new Controller();
                MotionSystem motionSystem = _controller.MotionSystem;
                MechanicalUnitCollection mechanicalUnits = motionSystem.GetMechanicalUnits();
                // Only TcpRobot units are recorded, and each unit is disposed once read; a task
                // name that repeats would make Dictionary.Add throw and fail construction.
                foreach (MechanicalUnit mUnit in mechanicalUnits)
                {
                    using (mUnit)
                    {
                        if (mUnit.Type == MechanicalUnitType.TcpRobot)
                        {
                            _mechUnitNameFromTask.Add(mUnit.Task, mUnit.Name);
                        }
                    }
                }
                // Starts with the empty definition and Unknown state until the first update runs.
                _activeWeldSystem = new WeldSystem(WeldUnitMap.EmptyWeldSystem, IOState.Unknown);

                _ioHelper = new IOSystemHelper();

                _integratedPSConfig = new IntegratedPowerSourceConfig();

                // The RAPID data handles are kept, but their change events are not subscribed
                // until Activate.
                _weldSystemRapidData = _controller.Rapid.GetRapidData("nActWeldSystem");
                _weldIRBRapidData = _controller.Rapid.GetRapidData("ActiveWeldIRB");
            }
            catch (Exception ex)
            {
                // Logs and rethrows; the finalizer later disposes whatever was created before the
                // failure.
                Diag.Debug.WriteLine(ex, this, "ctor()");
                throw ex;
            }
        }

        ~ProcessInternal()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clean up of controller objects and subscriptions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clean up of controller objects and subscriptions.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                // Holding the change lock keeps this from running at the same time as
                // UpdateActiveWeldSystem swapping the I/O subscription.
                lock (_changeActiveWeldSystemLock)
                {
                    if (_unitSubscription != null)
                    {
                        // The handler is removed before the subscription is disposed.
                        _unitSubscription.IOUnitStateChanged -= new IOUnitStateChangeDelegate(_IOUnitState_Changed);
                        _unitSubscription.Dispose();
                    }

                    if (this._weldIRBRapidData != null)
                    {
                        // Unregister IPC event
                        this._weldIRBRapidData.ValueChanged -= new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(this._weldIRBRapidData_ValueChanged);
                        this._weldIRBRapidData.Dispose();
                        this._weldIRBRapidData = null;
                    }

                    if (this._weldSystemRapidData != null)
                    {
                        // Unregister IPC event
                        this._weldSystemRapidData.ValueChanged -= new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(this._weldSystemRapidData_ValueChanged);
                        this._weldSystemRapidData.Dispose();
                        this._weldSystemRapidData = null;
                    }
                                        

                    if (this._integratedPSConfig != null)
                    {
                        this._integratedPSConfig.Dispose();
                        this._integratedPSConfig = null;
                    }

                    // The controller is disposed after the RAPID data objects taken from it.
                    if (this._controller != null)
                    {
                        this._controller.Dispose();
                        this._controller = null;
                    }

                    if (_ioHelper != null)
                    {
                        _ioHelper.Dispose();
                        _ioHelper = null;
                    }

                    
                }
                // Set after cleanup so repeat calls do nothing.
                this._isDisposed = true;
                
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Reads nActWeldSystem as integer text; a change of value updates with newWeldSystem true
        /// so the I/O subscription follows the new definition.
        /// </summary>
        private void _weldSystemRapidData_ValueChanged(object sender, DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventArgs dve)
        {
            try
            {
                DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData value = null;

                // The field is nulled by Dispose, so an event arriving afterwards returns at once.
                if (_weldSystemRapidData == null)
                {
                    //Process is disposed.
                    return;
                }

                value = _weldSystemRapidData.Value;
                // Text that is not an integer makes int.Parse throw; the catch logs it and the
                // selection stays as it was.
                int newSelectedArcSystem = int.Parse(value.ToString());

                bool bNewWeldSystem = false;
                lock (_changeActiveWeldSystemLock)
                {
                    if (_selectedArcSystem != newSelectedArcSystem)
                    {
                        _selectedArcSystem = newSelectedArcSystem;
                        bNewWeldSystem = true;
                    }
                }

                // Called after the lock is released; UpdateActiveWeldSystem takes the lock again
                // itself.
                if (bNewWeldSystem)
                {
                    UpdateActiveWeldSystem(true);
                }
            }
            catch (Exception dveEx)
            {
                Diag.Debug.WriteLine(dveEx, this, "_weldSystemRapidData_ValueChanged");
            }
        }

        /// <summary>
        /// Reads ActiveWeldIRB as a task name, maps it to a mechanical unit and updates with
        /// newWeldSystem true when the unit changes.
        /// </summary>
        private void _weldIRBRapidData_ValueChanged(object sender, DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventArgs dve)
        {
            try
            {
                DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData value = null;

                if (_weldIRBRapidData == null)
                {
                    //Process is disposed.
                    return;
                }

                value = _weldIRBRapidData.Value;
                // Quote characters are stripped, so a value written as "Task1" with its quotes
                // becomes Task1.
                string taskname = value.ToString().Replace("\"", string.Empty);
                string newSelectedMechanicalUnit = "";
                // An empty task name or a task missing from the map both leave the mechanical unit
                // as "".
                if (taskname.Length > 0)
                {
                    if (!_mechUnitNameFromTask.TryGetValue(taskname, out newSelectedMechanicalUnit))
                    {
                        newSelectedMechanicalUnit = "";
                    }
                }

                bool bNewWeldSystem = false;
                lock (_changeActiveWeldSystemLock)
                {
                    if (_selectedMechanicalUnit != newSelectedMechanicalUnit)
                    {
                        _selectedMechanicalUnit = newSelectedMechanicalUnit;
                        bNewWeldSystem = true;
                    }
                }

                if (bNewWeldSystem)
                {
                    UpdateActiveWeldSystem(true);
                }
            }
            catch (Exception dveEx)
            {
                Diag.Debug.WriteLine(dveEx, this, "_weldIRBRapidData_ValueChanged");
            }
        }

        /// <summary>
        /// Applies only when the definition looked up now equals the active one, so an event meant
        /// for an earlier definition changes nothing.
        /// </summary>
        private void _IOUnitState_Changed(bool running)
        {
            try
            {
                WeldSystemDefinition newWeldSystem;
                bool stateChanged = false;

                lock (_changeActiveWeldSystemLock)
                {
                    newWeldSystem = _integratedPSConfig.WeldUnitMap.GetWeldSystem(_selectedMechanicalUnit, _selectedArcSystem);
                    if (ActiveWeldSystem.Definition.Equals(newWeldSystem))
                    {
                        // The flag is true only on a transition: running goes to Connected, stopped
                        // goes to Disconnected. A repeat of the current state does nothing.
                        stateChanged = running ? _activeWeldSystem.IoState != IOState.Connected : _activeWeldSystem.IoState != IOState.Disconnected;
                        if (stateChanged)
                            _activeWeldSystem.IoState = running ? IOState.Connected : IOState.Disconnected;
                    }
                }

                if (stateChanged)
                {
                    // UpdateActiveWeldSystem keeps the I/O subscription, rebuilds the active
                    // system with the state reported by the matching plugin, and raises the event.
                    UpdateActiveWeldSystem(false);
                }
            }
            catch (Exception ex)
            {
                Diag.Debug.WriteLine(ex, this, "_IOUnitState_Changed");
            }
        }
        
        /// <summary>
        /// Subscribes to both RAPID change events, then calls each handler directly to load the
        /// current values; each one updates only if its value differs from the stored one.
        /// </summary>
        private void Activate()
        {
            // Subscribe to PowerSource change event
            this._weldSystemRapidData.ValueChanged += new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(this._weldSystemRapidData_ValueChanged);
            // Subscribe to IRB change event
            this._weldIRBRapidData.ValueChanged += new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(this._weldIRBRapidData_ValueChanged);
            // Initialize the synch settings
            this._weldSystemRapidData_ValueChanged(this, null);
            // Runs after the arc system read, so the lookup inside it already uses the current arc
            // system number.
            this._weldIRBRapidData_ValueChanged(this, null);
        }

        /// <summary>
        /// Removes the handlers added by Activate; values read earlier stay in the selection
        /// fields.
        /// </summary>
        private void Deactivate()
        {
            // Unsubscribe to PowerSource change event
            this._weldSystemRapidData.ValueChanged -= new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(this._weldSystemRapidData_ValueChanged);
            // Unsubscribe to IRB change event
            this._weldIRBRapidData.ValueChanged -= new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(this._weldIRBRapidData_ValueChanged);
        }

        /// <summary>
        /// When newWeldSystem is true, the I/O unit subscription also moves to the new definition's
        /// unit. The first plugin in AppPlugins that reports Connected or Disconnected wins. With no
        /// match, the plugin is null and the state is Unknown.
        /// </summary>
        private void UpdateActiveWeldSystem(bool newWeldSystem)
        {
            try
            {
                WeldSystemDefinition weldSystemDefinition;
                IOState ioState;
                IOState pluginState;
                IIntegratedPSView newPlugin;

                lock (_changeActiveWeldSystemLock)
                {
                    // Looks up the definition for the current (mechanical unit, arc system) pair.
                    weldSystemDefinition = _integratedPSConfig.WeldUnitMap.GetWeldSystem(_selectedMechanicalUnit, _selectedArcSystem);

                    ioState = IOState.Unknown;
                    pluginState = IOState.Unknown;
                    newPlugin = null;

                    lock (_pluginManagerLock)
                    {
                        if (_pluginManager != null)
                        {
                            foreach (IIntegratedPSView plugin in _pluginManager.AppPlugins)
                            {
                                pluginState = plugin.IsCompatible(weldSystemDefinition);
                                // Unknown and any other state skip the plugin, so the order of
                                // AppPlugins decides which compatible plugin is chosen.
                                if (pluginState == IOState.Connected || pluginState == IOState.Disconnected)
                                {
                                    newPlugin = plugin;
                                    ioState = pluginState;
                                    break;
                                }
                            }
                        }
                    }
                    _activePlugin = newPlugin;

                    ActiveWeldSystem = new WeldSystem(weldSystemDefinition, ioState);

                    if (newWeldSystem)
                    {
                        // The old handler is removed and the old subscription disposed before a
                        // new one is made.
                        if (_unitSubscription != null)
                        {
                            _unitSubscription.IOUnitStateChanged -= _IOUnitState_Changed;
                            _unitSubscription.Dispose();
                        }
                        if (weldSystemDefinition.IoUnitName != null && weldSystemDefinition.IoUnitName != "")
                        {
                            // Null when no I/O unit has that name, and then no state changes
                            // arrive for this definition.
                            _unitSubscription = _ioHelper.GetIOUnitSubscription(weldSystemDefinition.IoUnitName);
                            if (_unitSubscription != null)
                                _unitSubscription.IOUnitStateChanged += new IOUnitStateChangeDelegate(_IOUnitState_Changed);
                        }
                    }
                }

                // Raised after the lock is released, on every update, including one that only
                // follows setting the plugin manager.
                OnActiveWeldSystemStateChanged(this, System.EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Diag.Debug.WriteLine(ex, this, "UpdateActiveWeldSystem");
            }
        }

        protected virtual void OnActiveWeldSystemStateChanged(object sender, System.EventArgs ee)
        {
            try
            {
                if (_activeWeldSystemChanged != null)
                {
                    WeldSystem weldSystem;
                    lock (_changeActiveWeldSystemLock)
                    {
                        // A copy is taken under the lock so handlers get a consistent definition
                        // and state.
                        weldSystem = this.ActiveWeldSystem;
                    }
                    _activeWeldSystemChanged(this, new WeldSystemEventArgs(weldSystem));
                }
            }
            catch (Exception ex)
            {
                Diag.Debug.WriteLine(ex, this, "OnActiveWeldSystemStateChanged");
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Event for when the active weld system has changed.
        /// <remarks> Subscription to power source change-of-value events is made on demand.
        /// It starts when the first handler is added and stops when the last handler is removed.</remarks>
        /// </summary>
        public event WeldSystemEventHandler ActiveWeldSystemChanged
        {
            add
            {
                // Activate runs before this handler is added, so the first load of values inside
                // Activate reaches no one and the first handler gets only later changes.
                if (this._activeWeldSystemChanged == null)
                {
                    // Start listening to PowerSource change
                    Activate();
                }
                // Removing before adding keeps a handler from being registered twice.
                _activeWeldSystemChanged -= value;
                _activeWeldSystemChanged += value;
            }
            remove
            {
                _activeWeldSystemChanged -= value;
                // Deactivate runs whenever the list is empty after a removal, including when a
                // handler that was never attached is removed.
                if (this._activeWeldSystemChanged == null)
                {
                    // No one is listening, deactivate.
                    Deactivate();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Event argument class for events when the system has been changed.
    /// </summary>
    public class SystemChangeEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both fields are readonly and set once in the constructor.
        /// </summary>
        public readonly string MechUnit;
        public readonly int System;

        /// <summary>
        /// Initializes a new instance of the SystemChangeEventArgs class.
        /// </summary>
        /// <param name="mechUnit">New mechanical unit.</param>
        /// <param name="system">New weld system.</param>
        public SystemChangeEventArgs(string mechUnit, int system)
        {
            this.MechUnit = mechUnit;
            this.System = system;
        }
    }
}
