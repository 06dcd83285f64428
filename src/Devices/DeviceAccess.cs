/*
 * Wraps a controller device-driver stream, opened for both reading and writing, on the device
 * named by DeviceName. Open must succeed before Read or Write do anything. Each stream call and
 * the open flag are guarded by one lock object, so calls from different threads run one at a time.
 * Exceptions are logged through the diagnostics writer and returned as false. Dispose or the
 * finalizer closes any stream still held.
 */
using System;
using Controllers = DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.AW.Devices
{
  /// <summary>
  /// Device access through a controller device driver stream.
  /// </summary>
  internal class DeviceAccess : IDeviceAccess, IDisposable
  {
    #region Members
    private Controllers.DeviceDriverStream _stream;
    private string _deviceName;
    private bool _opened;
    private bool _disposed;

    #endregion Members

    #region Properties

    public string DeviceName
    {
      get
      {
        return _deviceName;
      }
      set
      {
        // The open state is saved first because Close clears _opened; without it a renamed device
        // would stay closed. Open's result is not checked, so a failed reopen leaves the object
        // closed.
        bool wasOpen = _opened;
        if (_opened)
        {
          Close();
        }
        _deviceName = value;
        if (wasOpen)
        {
          Open();
        }
      }
    }
    #endregion Properties


    private object _streamLock = new object();

    public DeviceAccess()
    {
      _stream = null;
      _deviceName = "";
      _opened = false;
    }

    ~DeviceAccess()
    {
      Dispose(false);
    }


    public bool Open()
    {
      try
      {
        lock (_streamLock)
        {
          if (_opened)
            return false;

          // If the stream constructor throws, _opened stays false and the catch below returns
          // false.
          _stream = new Controllers.DeviceDriverStream(_deviceName, Controllers.DeviceAccess.InOut);
          _opened = true;
        }
        return true;
      }
      catch (Exception ex)
      {
        AW.Diagnostics.Debug.WriteLine(ex, this, "Open", "Device:" + _deviceName);
        return false;
      }
    }

    public bool Close()
    {
      try
      {
        lock (_streamLock)
        {
          if (!_opened)
            return false;

          _stream.Close();
          _stream = null;
          _opened = false;
        }
        return true;
      }
      catch (Exception ex)
      {
        AW.Diagnostics.Debug.WriteLine(ex, this, "Close", "Device:" + _deviceName);
        return false;
      }
    }

    /// <summary>
    /// Read from device.
    /// </summary>
    /// <param name="bytesToRead">Number of bytes to read</param>
    /// <param name="readData">Data read</param>
    public bool Read(int bytesToRead, out byte[] readData)
    {
      int bytesRead;
      byte[] tmpReadData;
      try
      {
        lock (_streamLock)
        {
          if (!_opened)
          {
            readData = null;
            return false;
          }

          // The stream may return fewer bytes than asked for, so data lands in a scratch buffer
          // and only the bytesRead prefix is copied out; asking for 64 and getting 10 yields a
          // 10-byte array. A negative count throws inside the try and returns false.
          tmpReadData = new byte[bytesToRead];
          bytesRead = _stream.Read(tmpReadData, 0, bytesToRead);
        }
        readData = new byte[bytesRead];
        Array.Copy(tmpReadData, 0, readData, 0, bytesRead);
        return true;
      }
      catch (Exception ex)
      {
        AW.Diagnostics.Debug.WriteLine(ex, this, "Read", "Device:" + _deviceName);
        readData = null;
        return false;
      }
    }

    public bool Write(byte[] data)
    {
      try
      {
        lock (_streamLock)
        {
          if (!_opened)
            return false;

          // A null array throws on data.Length, which the catch turns into false.
          _stream.Write(data, 0, data.Length);
        }
        return true;
      }
      catch (Exception ex)
      {
        AW.Diagnostics.Debug.WriteLine(ex, this, "Write", "Device:" + _deviceName);
        return false;
      }
    }

    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        lock (this._streamLock)
        {
          if (_stream != null)
          {
            _stream.Close();
            _stream = null;
          }
          _opened = false;
        }
        _disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }



  }
}
