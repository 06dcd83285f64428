// Stand-in for the controller's I/O and device layer: system paths, options and I/O units, read
// from the SimulatedController. Not the maker's SDK.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.Dcl
{
  public class DclBase : IDisposable
  {
    public virtual void Dispose() { }
  }

  public class Controller : DclBase
  {
    public void GetSystemPath(ref string systemPath, ref string releasePath)
    {
      systemPath = SimulatedController.SystemPath;
      releasePath = SimulatedController.ReleasePath;
    }

    public bool IsOptionPresent(string option)
    {
      return SimulatedController.Options.Contains(option);
    }
  }

  public static class ExceptionHelp
  {
    public static void TraceHandledSystemExceptions(object source, string method, Exception exception)
    {
      System.Diagnostics.Trace.WriteLine(source + ":" + method + ": " + exception.Message);
    }
  }
}

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
  public enum IOUnitPhysicalState { Stopped, Started }

  public enum UnitSearchMethod { Name, Type }

  public class IODataInfo
  {
    public string Name { get; internal set; }
  }

  public class IOUnit : IODataInfo
  {
    public string Type { get; internal set; }
    public IOUnitPhysicalState PhysicalState { get; internal set; }

    internal IOUnit(string name, string type, IOUnitPhysicalState state)
    {
      Name = name;
      Type = type;
      PhysicalState = state;
    }
  }

  public class IODataInfoCollection : ReadOnlyCollection<IODataInfo>
  {
    internal IODataInfoCollection(IList<IODataInfo> units) : base(units) { }
  }

  public class IOSUnitChangeEventArgs : EventArgs
  {
    public readonly IOUnit NewIOUnitState;

    internal IOSUnitChangeEventArgs(IOUnit newState) { NewIOUnitState = newState; }
  }

  public delegate void IOUnitChangeHandler(object sender, IOSUnitChangeEventArgs e);

  public class IOSystem : DclBase
  {
    private readonly List<KeyValuePair<string, IOUnitChangeHandler>> _subscriptions = new List<KeyValuePair<string, IOUnitChangeHandler>>();

    public IOSystem()
    {
      SimulatedController.IOUnitChanged += RaiseUnitChanged;
    }

    public IODataInfoCollection IOUnits
    {
      get { return new IODataInfoCollection(SimulatedController.IOUnits.Cast<IODataInfo>().ToList()); }
    }

    /// <summary>
    /// Finds the units with the given name or type; the stand-in has one network and searches
    /// every unit, so the network and the two flags are not read.
    /// </summary>
    public void SearchUnits(UnitSearchMethod method, string name, string type, string network, bool flag1, bool flag2, out IOUnit[] units)
    {
      units = SimulatedController.IOUnits.Where(u => method == UnitSearchMethod.Name ? u.Name == name : u.Type == type)
        .Select(u => new IOUnit(u.Name, u.Type, u.PhysicalState)).ToArray();
    }

    public void SubscribeIOUnit(IODataInfo unit, IOUnitChangeHandler handler)
    {
      _subscriptions.Add(new KeyValuePair<string, IOUnitChangeHandler>(unit.Name, handler));
    }

    public void UnSubscribeIOUnit(IODataInfo unit, IOUnitChangeHandler handler)
    {
      _subscriptions.RemoveAll(s => s.Key == unit.Name && s.Value == handler);
    }

    private void RaiseUnitChanged(IOUnit unit)
    {
      foreach (var s in _subscriptions.Where(s => s.Key == unit.Name).ToList())
        s.Value(this, new IOSUnitChangeEventArgs(new IOUnit(unit.Name, unit.Type, unit.PhysicalState)));
    }

    public override void Dispose()
    {
      SimulatedController.IOUnitChanged -= RaiseUnitChanged;
      _subscriptions.Clear();
    }
  }
}
