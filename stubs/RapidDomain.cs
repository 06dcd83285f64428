// Stand-in for the robot controller SDK's program (RAPID) domain: data, tasks and execution
// status, read from the SimulatedController. Not the maker's SDK.
using System;
using System.Globalization;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
  public interface IRapidData { }

  /// <summary>A plain value; a string shows with its quotes, as the controller gives it.</summary>
  public class RapidValue : IRapidData
  {
    private readonly object _value;

    private RapidValue(object value) { _value = value; }

    internal static IRapidData Of(object value)
    {
      if (value is IRapidData) return (IRapidData)value;
      if (value is Array) return new ArrayData((Array)value);
      return new RapidValue(value);
    }

    public override string ToString()
    {
      return _value is string ? "\"" + _value + "\"" : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }
  }

  /// <summary>An array whose indexes start at 1.</summary>
  public class ArrayData : IRapidData
  {
    private readonly Array _items;

    internal ArrayData(Array items) { _items = items; }

    public IRapidData this[int index1, int index2] { get { return RapidValue.Of(_items.GetValue(index1 - 1, index2 - 1)); } }

    internal IRapidData ItemAt(int index) { return RapidValue.Of(_items.GetValue(index - 1)); }
  }

  public class DataValueChangedEventArgs : EventArgs { }

  public delegate void DataValueChangedEventHandler(object sender, DataValueChangedEventArgs e);

  public class RapidData : IDisposable
  {
    private readonly string _name;

    public event DataValueChangedEventHandler ValueChanged;

    internal RapidData(string name)
    {
      _name = name;
      SimulatedController.DataChanged += RaiseValueChanged;
    }

    public IRapidData Value { get { return SimulatedController.ReadData(_name); } }

    public object ReadItem(int index)
    {
      return ((ArrayData)Value).ItemAt(index);
    }

    private void RaiseValueChanged(string name)
    {
      if (name == _name)
        ValueChanged?.Invoke(this, new DataValueChangedEventArgs());
    }

    public void Dispose()
    {
      SimulatedController.DataChanged -= RaiseValueChanged;
    }
  }

  public enum ExecutionState { Stopped, Running }

  public enum ExecutionStatus { Stopped, Running }

  public class ExecutionStateChangedEventArgs : EventArgs
  {
    public readonly ExecutionState NewState;

    public ExecutionStateChangedEventArgs(ExecutionState newState) { NewState = newState; }
  }

  public class ExecutionStatusChangedEventArgs : EventArgs
  {
    public readonly ExecutionStatus NewStatus;

    public ExecutionStatusChangedEventArgs(ExecutionStatus newStatus) { NewStatus = newStatus; }
  }

  public delegate void ExecutionStatusChangedEventHandler(object sender, ExecutionStatusChangedEventArgs e);

  public class Task : IDisposable
  {
    public readonly string Name;

    public event EventHandler<ExecutionStateChangedEventArgs> ExecutionStateChanged;

    internal Task(string name)
    {
      if (!SimulatedController.Tasks.ContainsKey(name))
        throw new GeneralException("No task named " + name, "Rapid");
      Name = name;
      SimulatedController.TaskChanged += RaiseExecutionStateChanged;
    }

    public ExecutionState ExecutionState { get { return SimulatedController.Tasks[Name]; } }

    private void RaiseExecutionStateChanged(string name)
    {
      if (name == Name)
        ExecutionStateChanged?.Invoke(this, new ExecutionStateChangedEventArgs(ExecutionState));
    }

    public void Dispose()
    {
      SimulatedController.TaskChanged -= RaiseExecutionStateChanged;
    }
  }

  public class Rapid : IDisposable
  {
    public event ExecutionStatusChangedEventHandler ExecutionStatusChanged;

    internal Rapid()
    {
      SimulatedController.ExecutionStatusChanged += RaiseExecutionStatusChanged;
    }

    public RapidData GetRapidData(string name) { return new RapidData(name); }

    public Task GetTask(string name) { return new Task(name); }

    private void RaiseExecutionStatusChanged(ExecutionStatus status)
    {
      ExecutionStatusChanged?.Invoke(this, new ExecutionStatusChangedEventArgs(status));
    }

    public void Dispose()
    {
      SimulatedController.ExecutionStatusChanged -= RaiseExecutionStatusChanged;
    }
  }
}
