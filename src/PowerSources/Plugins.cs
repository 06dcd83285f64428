/*
 * Declares the contracts for integrated power-source views. It provides delegates for weld-system
 * and IO-unit state notifications and the IOState result. It defines a view that reports IO
 * compatibility with a weld system, shows itself inside a Windows Forms control and creates a
 * tuning plugin, plus a manager that exposes the loaded views read-only.
 */
using System;
using System.Collections.ObjectModel;

using System.Windows.Forms;


using DRAVEVIO.Robotics.Processes.Arc;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    #region Delegate
    public delegate void WeldSystemEventHandler(object sender, WeldSystemEventArgs we);
    public delegate IOState IsCompatibleDelegate(WeldSystemDefinition weldSystem);

    // when the system log on or off,  event is raised to handler the state change
    public delegate void IOUnitStateChangeDelegate(bool running);
    #endregion

    #region IntegratedPSView

    public enum IOState
    {
        Connected,
        Disconnected,
        Unknown
    }

    public interface IIntegratedPSView : DRAVEVIO.Robotics.Taf.Base.ITacActivation, IDisposable
    {
        IOState IsCompatible(WeldSystemDefinition weldSystem);
        void ShowMe(Control parent);
        void CloseMe();

        ITune CreateTuningPlugin();
    }

    #endregion

    #region PluginManager

    internal interface IPluginManager
    {
        ReadOnlyCollection<IIntegratedPSView> AppPlugins { get; }
    }

    #endregion
}
