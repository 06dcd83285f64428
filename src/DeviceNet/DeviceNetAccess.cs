using System;
using System.Text;
using DRAVEVIO.Robotics.AW.Devices;
using DRAVEVIO.Robotics.AW.Diagnostics;

namespace DRAVEVIO.Robotics.AW.DeviceNet
{
  /// <summary>
  /// DeviceNetAccess provides a set of simple functions which handles the transfer of data to and from the FieldBus.
  /// Properties UnitName and BigEndian can be used to configure this instance of the class.
  /// </summary>
  public class DeviceNetAccess : IDisposable
  {
    /// <summary>Size of Buffer for sending and receiving data from DeviceNet</summary>
    private const int DeviceNetBufferSize = 1024;

    /// <summary>Base path for the Device Net Unit</summary>
    public const string DeviceNetUnitPath = "/FCI1:/";

    /// <summary>IDeviceAccess Object</summary>
    private IDeviceAccess _deviceAccess;

    /// <summary>Property for the Device Access Unit</summary>
    public string UnitName { get { return _deviceAccess.DeviceName; } set {_deviceAccess.DeviceName = value; }}

    /// <summary>Internal member for BigEndian support</summary>
    private bool _bigEndian;

    /// <summary>Property for the BigEndian support</summary>
    public bool BigEndian { get { return _bigEndian; } set { _bigEndian = value; } }

    /// <summary>Dispose</summary>
    private bool _isDisposed;

    #region DeviceNet service code

    /// <summary>
    /// Service code definitions for use with the DeviceNetAccess class.
    /// </summary>
    public enum ServiceCode : byte
    {
      /// <summary>
      /// Request the value of an entire attribute
      /// </summary>
      GetAttributeAll = 0x01,
      /// <summary>
      /// Set the value of an entire attribute
      /// </summary>
      SetAttributeAll = 0x02,
      /// <summary>
      /// Deletes a DUP_MAC_ID_CHECK object
      /// </summary>
      Delete = 0x09,
      /// <summary>
      /// Request the value of a specified attribute
      /// </summary>
      GetAttributeSingle = 0x0E,
      /// <summary>
      /// Set the value of a specified attribute
      /// </summary>
      SetAttributeSingle = 0x10,
      /// <summary>
      /// Set all attribute values for a specified class/instance to the default values
      /// </summary>
      Restore = 0x15,
      /// <summary>
      /// Save the current values of nonvolatile attribues of object class/instance in an object specific location
      /// </summary>
      Save = 0x16
    }

    /// <summary>
    /// DeviceNet Objects definitions for use with the DeviceNetAccess class.
    /// </summary>
    public enum DeviceNetObjects : byte
    {
      /// <summary>
      /// Identity Object
      /// </summary>
      IdentityObject = 1,
      /// <summary>
      /// Message Router Object
      /// </summary>
      MessageRouter,
      /// <summary>
      /// DeviceNet Object
      /// </summary>
      DeviceNetObject,
      /// <summary>
      /// Assembly Object
      /// </summary>
      AssemblyObject,
      /// <summary>
      /// Connection Object
      /// </summary>
      ConnectionObject,
      /// <summary>
      /// Acknowledge Handler Object
      /// </summary>
      AcknowledgeHandlerObject = 0x2B
    }

    /// <summary>
    /// DeviceNet IdentityObjects definitions for use with the DeviceNetAccess class.
    /// <br>Default objects commonly used for advanced polling in drive products are:</br>
    /// <br>Status</br>
    /// <br>ProductName</br>
    /// </summary>
    public enum IdentityObjects : byte
    {
      VendorId = 1,
      DeviceType,
      ProductCode,
      Revision,
      Status,
      SerialNumber,
      ProductName
    }
    #endregion

    #region Constructor and Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    public DeviceNetAccess()
    {
      _deviceAccess         = new DeviceAccess();
      _bigEndian            = false;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DeviceNetAccess(IDeviceAccess deviceAccessObject)
    {
      _deviceAccess         = deviceAccessObject;
      
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~DeviceNetAccess()
    {
      Dispose(false);
    }
    #endregion

    #region DeviceNet Calls

    #region DeviceNet IO
    /// <summary>
    /// Pack the DeviceNet data relevant to DeviceNet Unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <param name="data"></param>
    /// <param name="rawData"></param>
    public static void PackDNHeader(byte serviceCode, string path, byte[] data, out byte[] rawData)
    {
      // Packet layout: [0] message length fixed at 1, [1] service code, [2] path length, then the
      // path at one byte per character, then the data. Example: a 23-character path with 2 data
      // bytes gives 23 + 3 + 2 = 28 bytes.
      byte messageLength = 1;
      int dataLength = path.Length;
      int arrayLength = 0;
      // Data may be null; it then adds no payload bytes and the packet is only header and path.
      if (data != null)
        arrayLength = data.Length;
      // The path is trimmed before its length is taken, so surrounding spaces never reach the
      // packet.
      path = path.Trim();
      // define the data length
      byte pathlength = (byte)path.Length;
      // prepare data
      int packetLength = pathlength + 3 + arrayLength;

      // The path must stay under 256 characters, because its length is stored in a single byte.
      rawData = new byte[packetLength];
      rawData[0] = messageLength;
      rawData[1] = serviceCode;
      rawData[2] = pathlength;

      // convert path string to ASCII
      // copy converted path string to data
      char[] tmp = path.ToCharArray();
      // Casting each char to byte keeps only its low 8 bits, so the path is expected to be ASCII.
      // The loop ends with i equal to pathlength, so the data starts right after the path at
      // offset pathlength + 3.
      int i = 0;
      for (; i < pathlength; i++)
        rawData[i + 3] = (byte)tmp[i];

      // copy data after path string
      if (arrayLength > 0)
        System.Array.Copy(data,0,rawData,i+3,arrayLength);
    }

    /// <summary>
    /// Transfer a class ID, instance ID and attribute ID into a complete path in str format
    /// </summary>
    /// <param name="classID"></param>
    /// <param name="instanceID"></param>
    /// <param name="attributeID"></param>
    /// <returns></returns>
    public static string CreateStringPath(byte classID, byte instanceID, byte attributeID)
    {
      // Convert class ID information into str format without 0x prefix
      string hexClassID = String.Empty;
      // A zero ID counts as absent and its segment is left out, so ID 0 cannot be addressed
      // through this overload.
      if (classID != 0)
        hexClassID = classID.ToString("x2");

      // Convert instance Id information into str format without 0x prefix
      string hexInstanceID = String.Empty;
      if (instanceID != 0)
        hexInstanceID = instanceID.ToString("x2");

      //Convert attribute Id information into str format without 0x prefix
      string hexAttributeId = String.Empty;
      if (attributeID != 0)
        hexAttributeId = attributeID.ToString("x2");

      // Example: (1, 1, 7) gives "6,20 01 24 01 30 07,2,2".
      return CreateStringPath(hexClassID, hexInstanceID, hexAttributeId);
    }

    /// <summary>
    /// Transfer a class ID, instance ID and attribute ID into a complete path in str format
    /// </summary>
    /// <param name="hexClassID"></param>
    /// <param name="hexInstanceID"></param>
    /// <param name="hexAttributeID"></param>
    /// <returns></returns>
    public static string CreateStringPath(string hexClassID, string hexInstanceID, string hexAttributeID)
    {
      // Builds "<count>,<segments>,2,2". Each present segment is a type byte (20 class, 24
      // instance, 30 attribute) followed by its hex ID. Segments are always in class, instance,
      // attribute order, and count adds 2 per segment.
      StringBuilder messagePath = new StringBuilder();
      int nInnerLength = 0;

      messagePath.Append(',');

      // Class first
      if (hexClassID != string.Empty)
      {
        messagePath.Append("20 ");
        messagePath.Append(hexClassID);
        messagePath.Append(' ');
        nInnerLength += 2;
      }
      // instance next
      if (hexInstanceID != string.Empty)
      {
        messagePath.Append("24 ");
        messagePath.Append(hexInstanceID);
        messagePath.Append(' ');
        nInnerLength += 2;
      }
      //Attribute last
      if (hexAttributeID != string.Empty)
      {
        messagePath.Append("30 ");
        messagePath.Append(hexAttributeID);
        messagePath.Append(' ');
        nInnerLength += 2;
      }

      // Drops the trailing space of the last segment. When no segment was added, the last
      // character is the comma and nothing is removed, which gives "0,,2,2".
      if (messagePath[messagePath.Length - 1] == ' ')
        messagePath.Remove(messagePath.Length - 1, 1);

      messagePath.Append(",2,2");
      // The count can only be prefixed once all segments are known.
      messagePath.Insert(0, nInnerLength.ToString());
      return messagePath.ToString();
    }
    #endregion

    #region Parse DeviceNet data
    /// <summary>
    /// Parse short string
    /// </summary>
    /// <param name="buffer"></param>
    /// <returns></returns>
    public string ParseShortString(byte[] buffer)
    {
      try
      {
        // The first byte is the character count, so the buffer must hold at least count + 1 bytes
        // or Array.Copy throws.
        int length = buffer[0];
        byte[] data = new byte[length];
        System.Array.Copy(buffer,1,data,0,length);
        return ParseBytesToString(data);
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ParseShortString");
        throw e;
      }
    }

    /// <summary>
    /// Convert the received bytes to string
    /// </summary>
    /// <param name="buffer"></param>
    /// <returns></returns>
    public string ParseBytesToString(byte[] buffer)
    {
      try
      {
        StringBuilder returnString = new StringBuilder(buffer.Length);
        // Each byte becomes the char with the same code (0 to 255), with no text decoding.
        for (int i = 0; i < buffer.Length; i++)
          returnString.Append((char)buffer[i]);
        return returnString.ToString();
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ParseBytesToString");
        throw e;
      }
    }

    /// <summary>
    /// Convert the received bytes to unsigned int
    /// Caller is assumed to target the correct receive buffer
    /// </summary>
    /// <param name="arrayBuffer"></param>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public void ParseToUInt(byte[] arrayBuffer, int startIndex,int count,out ushort[] data)
    {
      try
      {
        byte[] DataBuffer = new byte[2];
        data = new ushort[count];
        // Reads count 2-byte values starting at startIndex, so the buffer needs startIndex + 2 *
        // count bytes.
        for(int i=0;i<count;i++)
        {
          Array.Copy(arrayBuffer, startIndex + (i * 2), DataBuffer, 0, 2);
          // Example: bytes 0x12 0x34 give 0x3412 on a little-endian host and 0x1234 with BigEndian
          // set.
          if (_bigEndian)
            Array.Reverse(DataBuffer, 0, DataBuffer.Length);
          data[i] = BitConverter.ToUInt16(DataBuffer, 0);
        }
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ParseToUInt");
        throw e;
      }
    }

    /// <summary>
    /// Convert the received bytes to int
    /// Caller is assumed to target the correct receive buffer
    /// </summary>
    /// <param name="arrayBuffer"></param>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public void ParseToInt(byte[] arrayBuffer, int startIndex,int count,out short[] data)
    {
      try
      {
        byte[] DataBuffer = new byte[2];
        data = new short[count];
        // Same layout as ParseToUInt but signed; bytes 0xFF 0xFF give -1 in either byte order.
        for(int i=0;i<count;i++)
        {
          Array.Copy(arrayBuffer, startIndex+(i*2), DataBuffer, 0, 2);
          if (_bigEndian)
            Array.Reverse(DataBuffer, 0, DataBuffer.Length);
          data[i] = BitConverter.ToInt16(DataBuffer, 0);
        }
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ParseToInt");
        throw e;
      }
    }

    /// <summary>
    /// Convert the received bytes to unsigned dInt
    /// Caller is assumed to target the correct receive buffer
    /// </summary>
    /// <param name="arrayBuffer"></param>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public void ParseToUDInt(byte[] arrayBuffer, int startIndex,int count,out uint[] data)
    {
      try
      {
        byte[] DataBuffer = new byte[4];
        data = new uint[count];
        // 4-byte values, so the buffer needs startIndex + 4 * count bytes.
        for(int i=0;i<count;i++)
        {
          Array.Copy(arrayBuffer, startIndex+(i*4), DataBuffer, 0,4);
          if (_bigEndian)
            Array.Reverse(DataBuffer, 0, DataBuffer.Length);
          data[i] = BitConverter.ToUInt32(DataBuffer, 0);
        }
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ParseToUDInt");
        throw e;
      }
    }

    /// <summary>
    /// Convert the received bytes to dInt
    /// Caller is assumed to target the correct receive buffer
    /// </summary>
    /// <param name="arrayBuffer"></param>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public void ParseToDInt(byte[] arrayBuffer, int startIndex,int count,out int[] data)
    {
      try
      {
        byte[] DataBuffer = new byte[4];
        data = new int[count];
        for(int i=0;i<count;i++)
        {
          Array.Copy(arrayBuffer, startIndex+(i*4), DataBuffer, 0,4);
          if (_bigEndian)
            Array.Reverse(DataBuffer, 0, DataBuffer.Length);
          data[i] = BitConverter.ToInt32(DataBuffer, 0);
        }
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ParseToDInt");
        throw e;
      }
    }

    /// <summary>
    /// Convert an unsigned int to be sent to the FieldBus
    /// </summary>
    /// <param name="data"></param>
    /// <param name="buffer"></param>
    public void ConvertUIntToBuffer(ushort data, out byte[] buffer)
    {
      try
      {
        // BitConverter yields host byte order; with BigEndian set the bytes are reversed so the
        // most significant byte is sent first.
        buffer = BitConverter.GetBytes(data);
        if (_bigEndian)
          Array.Reverse(buffer, 0, buffer.Length);
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ConvertUIntToBuffer");
        throw e;
      }
    }

    /// <summary>
    /// Convert an int to be sent to the FieldBus
    /// </summary>
    /// <param name="data"></param>
    /// <param name="buffer"></param>
    public void ConvertIntToBuffer(short data, out byte[] buffer)
    {
      try
      {
        buffer = BitConverter.GetBytes(data);
        if (_bigEndian)
          Array.Reverse(buffer, 0, buffer.Length);
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ConvertIntToBuffer");
        throw e;
      }
    }

    /// <summary>
    /// Convert an unsigneddInt to be sent to the FieldBus
    /// </summary>
    /// <param name="data"></param>
    /// <param name="buffer"></param>
    public void ConvertUDIntToBuffer(uint data, out byte[] buffer)
    {
      try
      {
        buffer = BitConverter.GetBytes(data);
        if (_bigEndian)
          Array.Reverse(buffer, 0, buffer.Length);
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ConvertUDIntToBuffer");
        throw e;
      }
    }

    /// <summary>
    /// Convert an dInt to be sent to the FieldBus
    /// </summary>
    /// <param name="data"></param>
    /// <param name="buffer"></param>
    public void ConvertDIntToBuffer(int data, out byte[] buffer)
    {
      try
      {
        buffer = BitConverter.GetBytes(data);
        if (_bigEndian)
          Array.Reverse(buffer, 0, buffer.Length);
      }
      catch(System.Exception e)
      {
        Debug.WriteLine(e, this, "ConvertDIntToBuffer");
        throw e;
      }
    }
    #endregion

    #region GetData functions
    /// <summary>
    /// A bytesToRead of zero or less skips the reply length check.
    /// </summary>
    public byte[] GetData(byte serviceCode, string path, int bytesToRead)
    {
      return GetData(serviceCode, path, null, bytesToRead);
    }

    /// <summary>
    /// Sends one request and returns the reply without its first byte.
    /// </summary>
    public byte[] GetData(byte serviceCode, string path, byte[] data, int bytesToRead)
    {
      try
      {
        byte[] sendBuffer, receiveBuffer;
        PackDNHeader(serviceCode,path, data,out sendBuffer);
        SendAndReceive(sendBuffer,out receiveBuffer);
        
        // In 6.5 the MessageInfo is always in the first position of the byte array
        int length = receiveBuffer.Length-1;
        // Example: a 3-byte reply yields 2 payload bytes, which passes a bytesToRead of 2.
        byte[] receivedData = new byte[length];
        Array.Copy(receiveBuffer,1,receivedData,0,length);
        
        // A positive bytesToRead must match the payload exactly; any other length is rejected as
        // an unknown format.
        if ((receivedData.Length != bytesToRead)&&(bytesToRead > 0))
          throw new GeneralException("Unknown data format", "DeviceNetAccess::GetData", "", null);
        return receivedData;
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "GetData");
        throw e;
      }
    }

    /// <summary>
    /// Get a short string from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public string GetShortString(byte serviceCode, string path)
    {
      // -1 disables the length check, because the string length is only known once the reply
      // arrives.
      byte[] buffer = GetData(serviceCode, path, -1);
      string s = ParseShortString(buffer);
      return s;
    }

    /// <summary>
    /// Get a string from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public string GetString(byte serviceCode, string path)
    {
      byte[] buffer = GetData(serviceCode, path, -1);
      string s = ParseBytesToString(buffer);
      return s;
    }

    /// <summary>
    /// Get a bool from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public bool GetBool(byte serviceCode, string path)
    {
      // Any nonzero byte counts as true.
      int i = (int)GetUSInt(serviceCode, path);
      if (i != 0)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Get an usInt from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public byte GetUSInt(byte serviceCode, string path)
    {
      // The reply payload must be exactly one byte.
      byte[] buffer = GetData(serviceCode, path, 1);
      return buffer[0];
    }

    /// <summary>
    /// Get an uint from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public ushort GetUInt(byte serviceCode, string path)
    {
      byte[] buffer = GetData(serviceCode, path, 2);
      ushort[] i;
      ParseToUInt(buffer, 0, 1, out i);
      return i[0];
    }

    /// <summary>
    /// Get an int from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public Int16 GetInt(byte serviceCode, string path)
    {
      byte[] buffer = GetData(serviceCode, path, 2);
      short[] i;
      ParseToInt(buffer, 0, 1, out i);
      return i[0];
    }

    /// <summary>
    /// Get an unsigned dInt from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public uint GetUDInt(byte serviceCode, string path)
    {
      byte[] buffer = GetData(serviceCode, path, 4);
      uint[] i;
      ParseToUDInt(buffer, 0, 1, out i);
      return i[0];
    }

    /// <summary>
    /// Get a dInt from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public int GetDInt(byte serviceCode, string path)
    {
      byte[] buffer = GetData(serviceCode, path, 4);
      int[] i;
      ParseToDInt(buffer, 0, 1, out i);
      return i[0];
    }

    /// <summary>
    /// Get an unsigned int array from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public ushort[] GetUIntArray(byte serviceCode, string path, int count)
    {
      // Expects exactly 2 * count bytes. A count of 0 skips the check, since it only applies to
      // positive sizes, and returns an empty array.
      byte[] buffer = GetData(serviceCode, path, 2 * count);
      ushort[] i;
      ParseToUInt(buffer, 0, count, out i);
      return i;
    }

    /// <summary>
    /// Get an int array from unit
    /// </summary>
    /// <param name="serviceCode"></param>
    /// <param name="path"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public Int16[] GetIntArray(byte serviceCode, string path, int count)
    {
      byte[] buffer = GetData(serviceCode, path, 2 * count);
      short[] i;
      ParseToInt(buffer, 0, count, out i);
      return i;
    }
    #endregion

    #region SetData functions
    /// <summary>
    /// The reply is read to complete the exchange but is then discarded.
    /// </summary>
    public void SetData(byte serviceCode, string path, byte[] data)
    {
      try
      {
        byte[] sendBuffer, receiveBuffer;
        PackDNHeader(serviceCode,path, data,out sendBuffer);
        SendAndReceive(sendBuffer, out receiveBuffer);
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "SetData");
        throw e;
      }
    }

    public void SetUSInt(byte serviceCode, string path, byte data)
    {
      byte[] buffer;
      buffer = new byte[] { data };
      SetData(serviceCode, path, buffer);
    }

    /// <summary>
    /// Unlike SetUSInt without receiveBuffer, this returns the reply payload (first byte removed)
    /// with no length check. The other Set overloads with receiveBuffer behave the same way.
    /// </summary>
    public void SetUSInt(byte serviceCode, string path, byte data, out byte[] receiveBuffer)
    {
      byte[] buffer;
      buffer = new byte[] { data };
      receiveBuffer = GetData(serviceCode, path, buffer, -1);
    }

    public void SetUInt(byte serviceCode, string path, ushort data)
    {
      byte[] buffer;
      ConvertUIntToBuffer(data, out buffer);
      SetData(serviceCode, path, buffer);
    }

    public void SetUInt(byte serviceCode, string path, ushort data, out byte[] receiveBuffer)
    {
      byte[] buffer;
      ConvertUIntToBuffer(data, out buffer);
      receiveBuffer = GetData(serviceCode, path, buffer, -1);
    }

    public void SetInt(byte serviceCode, string path, Int16 data)
    {
      byte[] buffer;
      ConvertIntToBuffer(data, out buffer);
      SetData(serviceCode, path, buffer);
    }

    public void SetInt(byte serviceCode, string path, Int16 data, out byte[] receiveBuffer)
    {
      byte[] buffer;
      ConvertIntToBuffer(data, out buffer);
      receiveBuffer = GetData(serviceCode, path, buffer, -1);
    }

    public void SetDInt(byte serviceCode, string path, int data)
    {
      byte[] buffer;
      ConvertDIntToBuffer(data, out buffer);
      SetData(serviceCode, path, buffer);
    }

    public void SetDInt(byte serviceCode, string path, int data, out byte[] receiveBuffer)
    {
      byte[] buffer;
      ConvertDIntToBuffer(data, out buffer);
      receiveBuffer = GetData(serviceCode, path, buffer, -1);
    }

    public void SetUDInt(byte serviceCode, string path, uint data)
    {
      byte[] buffer;
      ConvertUDIntToBuffer(data, out buffer);
      SetData(serviceCode, path, buffer);
    }

    public void SetUDInt(byte serviceCode, string path, uint data, out byte[] receiveBuffer)
    {
      byte[] buffer;
      ConvertUDIntToBuffer(data, out buffer);
      receiveBuffer = GetData(serviceCode, path, buffer, -1);
    }
    #endregion

    #region Identity Object
    /// <summary>
    /// VendorID
    /// </summary>
    public ushort VendorId
    {
      get
      {
        // All identity properties read instance 1 with GetAttributeSingle, and each access is a
        // separate bus exchange.
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.VendorId);
        return GetUInt(serviceCode,path);
      }
    }
    /// <summary>
    /// Device Type
    /// </summary>
    public ushort DeviceType
    {
      get
      {
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.DeviceType);
        return GetUInt(serviceCode,path);
      }
    }
    /// <summary>
    /// Product Code
    /// </summary>
    public ushort ProductCode
    {
      get
      {
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.ProductCode);
        return GetUInt(serviceCode,path);
      }
    }

    /// <summary>
    /// Revision
    /// </summary>
    public byte[] Revision
    {
      get
      {
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.Revision);
        // Returned as raw bytes, so the BigEndian setting does not apply.
        return GetData(serviceCode,path,2);
      }
    }

    /// <summary>
    /// Status
    /// </summary>
    public byte[] Status
    {
      get
      {
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.Status);
        return GetData(serviceCode,path,2);
      }
    }

    /// <summary>
    /// Serial Number
    /// </summary>
    public uint SerialNumber
    {
      get
      {
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.SerialNumber);
        return GetUDInt(serviceCode,path);
      }
    }

    /// <summary>
    /// Product Name
    /// </summary>
    public string ProductName
    {
      get
      {
        byte serviceCode = (byte)ServiceCode.GetAttributeSingle;
        string path = CreateStringPath((byte)DeviceNetObjects.IdentityObject,1,(byte)IdentityObjects.ProductName);
        // Read as a short string: one length byte followed by the characters.
        return GetShortString(serviceCode,path);
      }
    }
    #endregion

    /// <summary>
    /// Sends a byte array via DeviceNet, returns a byte array as reply
    /// </summary>
    /// <param name="send"></param>
    /// <param name="receive"></param>
    private bool SendAndReceive(byte[] send, out byte[] receive)
    {
      // Stays null if any step fails before the read.
      receive = null;

      // Every call opens, writes, reads and closes the device, so no connection is held between
      // calls.
      try
      {
        // Open
        if (_deviceAccess.Open()==false)
          throw new System.ApplicationException("Open failed");

        // Write
        if (_deviceAccess.Write(send)==false)
          throw new System.ApplicationException("Write failed");

        // Read
        if(_deviceAccess.Read(DeviceNetBufferSize,out receive)==false)
          throw new System.ApplicationException("Read failed");
      }
      catch(System.Exception ex)
      {
        // Closes before rethrowing so a failed exchange does not leave the device open. Close's
        // result is ignored here, so the original error is what propagates.
        Debug.WriteLine(ex, this, "SendAndReceive");
        _deviceAccess.Close();
        throw ex;
      }
      // A Close failure after a successful read still fails the call, and the reply is lost.
      if (_deviceAccess.Close()==false)
        throw new System.ApplicationException("Close failed");

      // Only ever returns true; failures surface as exceptions.
      return true;
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Disposing this instance
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    /// <param name="disposing"></param>
    private void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        // Unique (non-static) data
        if (_deviceAccess != null)
        {
          // After disposal _deviceAccess is null, so any further call on this instance, including
          // UnitName, throws NullReferenceException.
          _deviceAccess.Dispose();
          _deviceAccess = null;
        }
      }
      _isDisposed = true;
    }
    #endregion
  }
}
