/*
 * Contract for a named device that is opened, closed, read by byte count and written, each call
 * returning success.
 */
using System;

namespace DRAVEVIO.Robotics.AW.Devices
{
    public interface IDeviceAccess : IDisposable
    {
        string DeviceName { get; set; }

        #region Methods

        bool Open();
        bool Close();
        bool Read(int bytesToRead, out byte[] readData);
        bool Write(byte[] data);

        #endregion Methods
    }
}
