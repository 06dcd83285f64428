// Stand-in for the robot controller: the one simulated controller that the stand-in's handles
// read. Tests and the example fill it as a real cell's configuration would be. Not the maker's SDK.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers
{
  public static class SimulatedController
  {
    internal static readonly Dictionary<string, object> Data = new Dictionary<string, object>();
    internal static readonly Dictionary<string, ExecutionState> Tasks = new Dictionary<string, ExecutionState>();
    internal static readonly List<MechanicalUnit> MechanicalUnits = new List<MechanicalUnit>();
    internal static readonly Dictionary<string, string> Configuration = new Dictionary<string, string>();
    internal static readonly Dictionary<string, IOFilterTypes> Signals = new Dictionary<string, IOFilterTypes>();
    internal static readonly List<Dcl.IOSystem.IOUnit> IOUnits = new List<Dcl.IOSystem.IOUnit>();
    internal static readonly HashSet<string> Options = new HashSet<string>();
    internal static readonly Dictionary<string, Func<byte[], byte[]>> Devices = new Dictionary<string, Func<byte[], byte[]>>();
    internal static readonly Dictionary<string, int> OpenDevices = new Dictionary<string, int>();
    private static ControllerOperatingMode _operatingMode;

    internal static event Action<string> DataChanged;
    internal static event Action<string> TaskChanged;
    internal static event Action<ExecutionStatus> ExecutionStatusChanged;
    internal static event Action OperatingModeChanged;
    internal static event Action<Dcl.IOSystem.IOUnit> IOUnitChanged;

    /// <summary>The system folder on this machine's disk; HOME lies below it.</summary>
    public static string SystemPath { get; set; }
    public static string ReleasePath { get; set; }
    /// <summary>The folder that relative paths of the controller's file system start from.</summary>
    public static string RemoteDirectory { get; set; }

    public static ControllerOperatingMode OperatingMode
    {
      get { return _operatingMode; }
      set { _operatingMode = value; OperatingModeChanged?.Invoke(); }
    }

    /// <summary>Empties the controller: no data, tasks, units, configuration, signals, options or devices.</summary>
    public static void Reset()
    {
      Data.Clear(); Tasks.Clear(); MechanicalUnits.Clear(); Configuration.Clear(); Signals.Clear();
      IOUnits.Clear(); Options.Clear(); Devices.Clear(); OpenDevices.Clear();
      _operatingMode = ControllerOperatingMode.Auto;
      SystemPath = ReleasePath = RemoteDirectory = "";
    }

    /// <summary>
    /// Sets program data: a plain value (a string is shown with its quotes), an array read by
    /// ReadItem(i) from 1, or a two-dimensional array indexed [robot, system] from 1.
    /// </summary>
    public static void SetRapidData(string name, object value)
    {
      Data[name] = value;
      DataChanged?.Invoke(name);
    }

    public static void SetTaskState(string task, ExecutionState state)
    {
      Tasks[task] = state;
      TaskChanged?.Invoke(task);
    }

    public static void SetExecutionStatus(ExecutionStatus status)
    {
      ExecutionStatusChanged?.Invoke(status);
    }

    public static void AddMechanicalUnit(string name, MechanicalUnitType type, string task)
    {
      MechanicalUnits.Add(new MechanicalUnit(name, type, task));
    }

    /// <summary>A configuration value by its path, e.g. EIO/EIO_SIGNAL/doWeld/Device.</summary>
    public static void SetConfiguration(string path, string value)
    {
      Configuration[path] = value;
    }

    public static void AddSignal(string name, IOFilterTypes type)
    {
      Signals[name] = type;
    }

    public static void AddIOUnit(string name, string type, bool started)
    {
      IOUnits.Add(new Dcl.IOSystem.IOUnit(name, type, started ? Dcl.IOSystem.IOUnitPhysicalState.Started : Dcl.IOSystem.IOUnitPhysicalState.Stopped));
    }

    public static void SetIOUnitStarted(string name, bool started)
    {
      Dcl.IOSystem.IOUnit unit = IOUnits.Find(u => u.Name == name);
      unit.PhysicalState = started ? Dcl.IOSystem.IOUnitPhysicalState.Started : Dcl.IOSystem.IOUnitPhysicalState.Stopped;
      IOUnitChanged?.Invoke(unit);
    }

    public static void AddOption(string name)
    {
      Options.Add(name);
    }

    /// <summary>
    /// A device behind the controller's field bus: it gets each request's bytes and returns the
    /// reply's bytes.
    /// </summary>
    public static void RegisterDevice(string name, Func<byte[], byte[]> device)
    {
      Devices[name] = device;
    }

    /// <summary>How many streams to the device are open now.</summary>
    public static int OpenStreams(string name)
    {
      int count;
      return OpenDevices.TryGetValue(name, out count) ? count : 0;
    }

    internal static IRapidData ReadData(string name)
    {
      object value;
      if (!Data.TryGetValue(name, out value))
        throw new GeneralException("Data not found: " + name, "Rapid");
      return RapidValue.Of(value);
    }

    static SimulatedController()
    {
      Reset();
    }
  }
}
