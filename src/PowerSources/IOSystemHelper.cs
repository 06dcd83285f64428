/*
 * Wraps a controller connection and an I/O system object so callers can query I/O units by name or
 * by type and watch whether a unit is started. IOUnitSubscription registers a handler for one unit
 * in its constructor and removes it on Dispose or finalization, turning each unit change into a
 * single bool raised through IOUnitStateChanged. IOSystemHelper owns the controller, the
 * controller's I/O system facade and the I/O system object, and creates subscriptions from its
 * unit list. Every subscription it creates shares the helper's I/O system object, which the helper
 * itself disposes in Dispose.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using Diag = DRAVEVIO.Robotics.AW.Diagnostics;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    #region IOUnitSubscription

    /// <summary>
    /// Holds one unit-change subscription, live from construction until Dispose or finalization.
    /// </summary>
    public class IOUnitSubscription : IDisposable
    {
        #region fields
        private IOSystem _dclIO = null;
        private IODataInfo _unitInfo = null;
        /// <summary>
        /// The same handler instance is passed to both SubscribeIOUnit and UnSubscribeIOUnit.
        /// </summary>
        private IOUnitChangeHandler _unitChangeHandler;
        private bool _isDisposed = false;
        #endregion

        #region events
        /// <summary>
        /// Raised with true when the unit's new physical state is Started, and with false for every
        /// other state.
        /// </summary>
        public event IOUnitStateChangeDelegate IOUnitStateChanged;
        #endregion

        #region properties
        /// <summary>
        /// Null only when the subscription was built with no unit info.
        /// </summary>
        public string UnitName
        {
            get
            {
                if (_unitInfo == null)
                {
                    return null;
                }
                return _unitInfo.Name;
            }
        }
        #endregion

        #region constructors/destructors
        /// <summary>
        /// Subscribes at once, so a unit change that arrives before a caller attaches to
        /// IOUnitStateChanged is dropped by the null check in UnitChanged.
        /// </summary>
        internal IOUnitSubscription(IOSystem dclIO, IODataInfo unitInfo)
        {
            _dclIO = dclIO;
            _unitInfo = unitInfo;
            _unitChangeHandler = new IOUnitChangeHandler(UnitChanged);
            _dclIO.SubscribeIOUnit(_unitInfo, _unitChangeHandler);
        }

        /// <summary>
        ///  Destructor
        /// </summary>
        ~IOUnitSubscription()
        {
            // The finalizer path passes false, but Dispose(bool) does not use the flag and
            // unsubscribes on both paths.
            Dispose(false);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// You can call Dispose from the application to clean up resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The first call unsubscribes and clears _dclIO, so a second Dispose or the finalizer
            // does nothing.
            if (!this._isDisposed)
            {
                if (_dclIO != null)
                {
                    _dclIO.UnSubscribeIOUnit(_unitInfo, _unitChangeHandler);
                    _dclIO = null;
                }
            }
            this._isDisposed = true;
        }
        #endregion
                
        #region IPC events
        private void UnitChanged(object sender, IOSUnitChangeEventArgs e)
        {
            // The check skips the call when no handler is attached.
            if (IOUnitStateChanged != null)
                IOUnitStateChanged(e.NewIOUnitState.PhysicalState == IOUnitPhysicalState.Started);
        }
        #endregion
    }
    #endregion

    #region IOSystemHelper

    /// <summary>
    /// Owns a controller, its I/O system facade and an I/O system object for the lifetime of the
    /// helper.
    /// </summary>
    public class IOSystemHelper : IDisposable
    {
        #region Private fields

        private Controller _controller;
        DRAVEVIO.Robotics.Controllers.IOSystemDomain.IOSystem _ioSystemFacade;
        private IOSystem _dclIO;
        
        bool _isDisposed = false;

        #endregion

        #region Constructors/Destructors

        public IOSystemHelper()
        {
            try
            {
                // The facade is read from this controller, so the controller must exist first.
                _controller = new Controller();

                _ioSystemFacade = _controller.IOSystem;

                _dclIO = new IOSystem();
                
            }
            catch (Exception ex)
            {
                // Logs and rethrows; fields created before the failure are still released by the
                // finalizer, which disposes only the non-null ones.
                Diag.Debug.WriteLine(ex, this, "ctor()");
                throw ex;
            }
        }

        ~IOSystemHelper()
        {
            Dispose(false);
        }

        #endregion
        /// <summary>
        /// Checks whether an Input/Output (I/O) unit is started.
        /// </summary>
        /// <param name="unitName">The name of the Input/Output (I/O) unit.</param>
        /// <returns>A bool value indicating if the unit was found and is started</returns>
        
        public bool IsIOUnitRunning(string unitName)
        {
            // A null or empty name returns false without searching.
            if (string.IsNullOrEmpty(unitName))
                return false;

            IOUnit[] ioUnits;
            // Searches by name; only the first unit found is checked.
            _dclIO.SearchUnits(UnitSearchMethod.Name, unitName, "", "", true, false, out ioUnits);

            // A unit that is found but not Started gives false, the same as no match.
            if (ioUnits.Length > 0)
                return (ioUnits[0].PhysicalState == IOUnitPhysicalState.Started);

            return false;
        }

        /// <summary>
        /// Searches by type name and returns the unit names in search order, or an empty list when
        /// none match.
        /// </summary>
        public List<string> FindIOUnitNames(string typeName)
        {
            List<string> names = new List<string>();
            IOUnit[] units;
            _dclIO.SearchUnits(UnitSearchMethod.Type, "", typeName, "", true, false, out units);

            foreach (IOUnit unit in units)
            {
                names.Add(unit.Name);
            }
            
            return names;
        }

        public IOUnitSubscription GetIOUnitSubscription(string unitName)
        {
            IODataInfo unitInfo = null;
            IODataInfoCollection ioUnits = _dclIO.IOUnits;
            // Linear scan with an exact, case-sensitive string comparison; the first unit with
            // that name is used.
            for (int i=0; i<ioUnits.Count; i++)
            {
                IODataInfo ioUnitInfo = ioUnits[i];
                if (ioUnitInfo.Name == unitName)
                {
                    unitInfo = ioUnitInfo;
                    break;
                }
            }

            if (unitInfo != null)
            {
                return new IOUnitSubscription(_dclIO, unitInfo);
            }

            // Null when no unit has that name, so callers must check before attaching to
            // IOUnitStateChanged.
            return null;
        }

        #region IDisposable Members

        /// <summary>
        /// You can call Dispose from the application to clean up resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the I/O system object, then the facade, then the controller, clearing each
        /// field so a repeat call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (_dclIO != null)
                {
                    _dclIO.Dispose();
                    _dclIO = null;
                }

                if (_ioSystemFacade != null)
                {
                    _ioSystemFacade.Dispose();
                    _ioSystemFacade = null;
                }

                if (_controller != null)
                {
                    _controller.Dispose();
                    _controller = null;
                }

            }
            this._isDisposed = true;
        }

        #endregion
    }
    #endregion
}
