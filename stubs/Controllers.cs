// Stand-in for the robot controller SDK's controller handle and device driver stream. Every
// handle reads the one SimulatedController. Not the maker's SDK.
using System;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers
{
  public enum ControllerOperatingMode { Auto, Manual, ManualNotVerified }

  public class OperatingModeChangedEventArgs : EventArgs
  {
    public readonly ControllerOperatingMode NewMode;
    public readonly DateTime Time;

    public OperatingModeChangedEventArgs(ControllerOperatingMode newMode, DateTime time)
    {
      NewMode = newMode;
      Time = time;
    }
  }

  public class Controller : IDisposable
  {
    private IOSystemDomain.IOSystem _ioSystem;
    private ConfigurationDatabase _configuration;
    private Rapid _rapid;
    private MotionSystem _motionSystem;
    private FileSystem _fileSystem;

    public event EventHandler<OperatingModeChangedEventArgs> OperatingModeChanged;

    public Controller()
    {
      SimulatedController.OperatingModeChanged += RaiseOperatingModeChanged;
    }

    public IOSystemDomain.IOSystem IOSystem { get { return _ioSystem ?? (_ioSystem = new IOSystemDomain.IOSystem()); } }
    public ConfigurationDatabase Configuration { get { return _configuration ?? (_configuration = new ConfigurationDatabase()); } }
    public Rapid Rapid { get { return _rapid ?? (_rapid = new Rapid()); } }
    public MotionSystem MotionSystem { get { return _motionSystem ?? (_motionSystem = new MotionSystem()); } }
    public FileSystem FileSystem { get { return _fileSystem ?? (_fileSystem = new FileSystem()); } }
    public ControllerOperatingMode OperatingMode { get { return SimulatedController.OperatingMode; } }

    private void RaiseOperatingModeChanged()
    {
      OperatingModeChanged?.Invoke(this, new OperatingModeChangedEventArgs(SimulatedController.OperatingMode, DateTime.Now));
    }

    public void Dispose()
    {
      SimulatedController.OperatingModeChanged -= RaiseOperatingModeChanged;
      if (_rapid != null) _rapid.Dispose();
    }
  }

  public enum DeviceAccess { InOut }

  /// <summary>
  /// A stream to a device registered on the simulated controller: a write hands the request to
  /// the device, and the next read returns its reply.
  /// </summary>
  public class DeviceDriverStream
  {
    private readonly string _name;
    private readonly Func<byte[], byte[]> _device;
    private byte[] _reply;
    private bool _open;

    public DeviceDriverStream(string name, DeviceAccess access)
    {
      if (!SimulatedController.Devices.TryGetValue(name, out _device))
        throw new GeneralException("No device named " + name, "DeviceDriverStream");
      _name = name;
      _open = true;
      SimulatedController.OpenDevices[name] = SimulatedController.OpenStreams(name) + 1;
    }

    public void Write(byte[] buffer, int offset, int count)
    {
      byte[] request = new byte[count];
      Array.Copy(buffer, offset, request, 0, count);
      _reply = _device(request);
    }

    public int Read(byte[] buffer, int offset, int count)
    {
      int length = Math.Min(count, _reply.Length);
      Array.Copy(_reply, 0, buffer, offset, length);
      _reply = null;
      return length;
    }

    public void Close()
    {
      if (_open)
        SimulatedController.OpenDevices[_name]--;
      _open = false;
    }
  }
}
