using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
	/// <summary>
	/// The class ConfigurationDatabaseHelper
	/// </summary>
	public class ConfigurationDatabaseHelper : IDisposable
	{
		#region enum EioTypeName

		/// <summary>
		/// The names of the different eio entities
		/// </summary>
		public enum EioTypeName
		{
			EioUnit = 0,
			EioUnitType = 1,
			EioSignal = 2,
			SysCabTasks = 3,
			SysMechUnitGroup = 4,
		}

		#endregion

		#region enum EquipmentClassSignalTypes

		/// <summary>
		/// The names of the different equipment classes
		/// </summary>
		public enum EquipmentClassSignalTypes
		{
			/// <summary>
			/// The name of the WeldON digital signal equipment
			/// </summary>
			DoWeldOn = 0,
		}

		#endregion

		/// <summary>
		/// Each format takes the instance name, then the property name.
		/// </summary>
		private static String EioUnitPropertyUrlFormat = @"EIO/DEVICENET_DEVICE/{0}/{1}";

		private static String EioUnitTypePropertyUrlFormat = @"EIO/DEVICENET_PREDEFINED_TYPE/{0}/{1}";

		private static String EioSignalPropertyUrlFormat = @"EIO/EIO_SIGNAL/{0}/{1}";

		private static String SysCabTaskPropertyUrlFormat = @"SYS/CAB_TASKS/{0}/{1}";
		
		private static String SysMechUnitGroupPropertyUrlFormat = @"SYS/MECHANICAL_UNIT_GROUP/{0}/{1}";

		/// <summary>
		/// Formatted with the system index first and the robot index second, so index 1 and robot 2
		/// give ARC1_EQUIP_T_ROB2.
		/// </summary>
		private static String EquipPropUrlFormat = @"PROC/ARC_EQUIP_CLASS/ARC{0}_EQUIP_T_ROB{1}/use_arc_equip_prop";

		private static String EquipIODOUrlFormat = @"PROC/AMIG_EQUIP_PROP/{0}/use_arc_equip_io_do";

		private static String EquipWeldOnUrlFormat = @"PROC/AMIG_EQUIP_IO_DO/{0}/WeldOn";

		private DRAVEVIO.Robotics.Controllers.ConfigurationDomain.ConfigurationDatabase _config;
		
		private DRAVEVIO.Robotics.Controllers.Controller _controller;

		private DRAVEVIO.Robotics.Controllers.IOSystemDomain.IOSystem _ioSystem;

		/// <summary>
		/// Dispose flag that is set to true when the instance has been disposed.
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		/// Creates its own controller connection; dispose it to release the controller, I/O system
		/// and configuration objects.
		/// </summary>
		public ConfigurationDatabaseHelper()
		{
			_controller = new DRAVEVIO.Robotics.Controllers.Controller();
			_ioSystem = _controller.IOSystem;
			_config = _controller.Configuration;
		}

		/// <summary>
		/// Finalizes this instance.
		/// </summary>
		~ConfigurationDatabaseHelper()
		{
			Dispose(false);
		}

		/// <summary>
		/// Reads a property of the named instance from the configuration database.
		/// </summary>
		public string ReadProperty(EioTypeName eioTypeName, string name, string propertyName)
		{
			try
			{
				String format;
	
				switch (eioTypeName)
				{
					case EioTypeName.EioUnit:
						format = EioUnitPropertyUrlFormat;
						break;
					case EioTypeName.EioUnitType:
						format = EioUnitTypePropertyUrlFormat;
						break;
					case EioTypeName.EioSignal:
						format = EioSignalPropertyUrlFormat;
						break;
					case EioTypeName.SysCabTasks:
						format = SysCabTaskPropertyUrlFormat;
						break;
					case EioTypeName.SysMechUnitGroup:
						format = SysMechUnitGroupPropertyUrlFormat;
						break;
					default:
						// Any failure, including this one, is wrapped again by the catch below.
						throw new DRAVEVIO.Robotics.GeneralException(String.Format("EioTypeName.{0} is not supported!", eioTypeName), "IntegratedPSUtils::ReadProperty"); 
				}

			

				return _config.Read(new String[] { String.Format(format, name, propertyName) }); 
			}
			catch (Exception ex)
			{
				throw new DRAVEVIO.Robotics.GeneralException(ex, "IntegratedPSUtils::ReadProperty");
			}
		}

		/// <summary>
		/// Finds any EIO signals matches the units and maps provided and returns their
        /// names. The order in the list is the same as the unitsMaps arguments.
		/// If there is no signal match the signal name at the new position is left empty.
		/// </summary>
		/// <param name="unitMaps">Units maps.</param>
		public List<string> GetSignalNames(
			DRAVEVIO.Robotics.Controllers.IOSystemDomain.IOFilterTypes signalType,
			string ioUnitName,
			params string[] unitMaps)
		{
			try
			{
				List<string> signalNames = new List<string>();

				// List copy used only for IndexOf on the device map read from each signal.
				List<string> unitMapList = new List<string>(unitMaps);

				DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalCollection signalArray = _ioSystem.GetSignals(signalType);

				// Create a fix sized array of empty strings
				//
				for (int i = 0; i < unitMaps.Length; i++)
				{
					signalNames.Add(string.Empty);
				}

				// Loop all signals and add them to the correct position in the
				// resulting list
				//
				foreach (DRAVEVIO.Robotics.Controllers.IOSystemDomain.Signal signal in signalArray)
				{
					// Each signal is disposed after it is checked.
					using (signal)
					{
						if (ReadProperty(EioTypeName.EioSignal, signal.Name, "Device") == ioUnitName)
						{
							// When two signals share a map, the later one in the collection wins.
							int index = unitMapList.IndexOf(ReadProperty(EioTypeName.EioSignal, signal.Name, "DeviceMap"));

							if (index >= 0)
							{
								signalNames[index] = signal.Name;
							}
						} // if (ReadProperty(EioTypeName.EioSignal, signal.Name, "Device") == ioUnitName)
					}
				} // foreach (DRAVEVIO.Robotics.Controllers.IOSystemDomain.Signal signal in signalArray)

				return signalNames;
			}
			catch (Exception ex)
			{
				AW.Diagnostics.Debug.WriteLine(ex, this, "GetSignalNames");
				throw ex;
			}
		}

        /// <summary>
        /// Gets the signal name from an equipment class from this configuration database.
        /// </summary>
        public String GetSignalNameFromEqClass(int robotIndex, int systemIndex, EquipmentClassSignalTypes signalType)
		{
			try
			{
				// Three reads are chained: equipment properties name, then I/O output instance,
				// then the WeldOn signal name.
				string propUrl = String.Format(EquipPropUrlFormat, systemIndex, robotIndex);

				String ioDoUrl = string.Format(EquipIODOUrlFormat, _config.Read( new String[] {propUrl}) );

				String ioDoName = _config.Read(new String[] { ioDoUrl });

				String ret;

				switch (signalType)
				{
					case EquipmentClassSignalTypes.DoWeldOn:
						ret = _config.Read(new String[] { String.Format(EquipWeldOnUrlFormat, ioDoName) });
						break;
	
					default:
						throw new ApplicationException("EquipmentClassSignalTypes."+signalType +" is not supported!");
				}

				return ret;
			}
			catch (Exception ex)
			{
                AW.Diagnostics.Debug.WriteLine(ex, this, "GetSignalNameFromEqClass");
                throw ex;
			}
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Handles the dispose pattern.
		/// </summary>
		private void Dispose(bool isDisposing)
		{
			// The finalizer leaves the managed objects to their own finalizers.
			if (!_isDisposed && isDisposing)
			{
				if (_config != null)
				{
					_config.Dispose();
					_config = null;
				}

				if (_ioSystem != null)
				{
					_ioSystem.Dispose();
					_ioSystem = null;
				}
				
				if (_controller != null)
				{
					_controller.Dispose();
					_controller = null;
				}
			}
			// Set outside the check, so repeated calls do nothing further.
			_isDisposed = true;
		}

	
	}
}
