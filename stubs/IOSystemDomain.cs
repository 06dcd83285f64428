// Stand-in for the robot controller SDK's I/O system domain: the signals configured on the
// SimulatedController. Not the maker's SDK.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
  /// <summary>A signal's kind; a filter matches the signals that have all of its flags.</summary>
  [Flags]
  public enum IOFilterTypes { All = 0, Digital = 1, Analog = 2, Group = 4, Input = 8, Output = 16 }

  public class Signal : IDisposable
  {
    public readonly string Name;

    internal Signal(string name) { Name = name; }

    public void Dispose() { }
  }

  public class SignalCollection : ReadOnlyCollection<Signal>
  {
    internal SignalCollection(IList<Signal> signals) : base(signals) { }
  }

  public class IOSystem : IDisposable
  {
    internal IOSystem() { }

    public SignalCollection GetSignals(IOFilterTypes filter)
    {
      return new SignalCollection(SimulatedController.Signals.Where(s => (s.Value & filter) == filter).Select(s => new Signal(s.Key)).ToList());
    }

    public void Dispose() { }
  }
}
