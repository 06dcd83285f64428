using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.AW.Diagnostics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DclController = DRAVEVIO.Robotics.Dcl.Controller;
using ExceptionHelp = DRAVEVIO.Robotics.Dcl.ExceptionHelp;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
  /// <summary>
  /// Integrated Power Source configuration class
  /// </summary>
  public class IntegratedPowerSourceConfig : IDisposable
  {
    /// <summary>
    /// Ref Count to check how many times it has been invoked.
    /// </summary>
    private static int _RefCount = 0;
    private bool _isDisposed = true;
    /// <summary>
    /// Shared map which holds the information of all weld systems
    /// </summary>
    private static WeldUnitMap _WeldUnitMap = null;
    /// <summary>
    /// Weld Unit Map
    /// </summary>
    public WeldUnitMap WeldUnitMap
    {
      get { return _WeldUnitMap; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public IntegratedPowerSourceConfig()
    {
      // The map is shared by all instances and built only by the first constructor; later ones
      // reuse it. If CreateUnitMap throws, the map stays null and the count is not raised, so the
      // next constructor tries again.
      if (_WeldUnitMap == null)
      {
        CreateUnitMap();
      }
      _isDisposed = false;
      _RefCount++;
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~IntegratedPowerSourceConfig()
    {
      Dispose(false);
    }

    private int GetNumberOfArcSystems()
    {
      // Defaults to one arc system and the ARCSYS3 option raises it to three. A failed check also
      // assumes three, so no configured system is skipped.
      int numberOfArcSystems = 1;
      try
      {
        using (DclController dcl = new DclController())
        {
          if (dcl.IsOptionPresent("ARCSYS3"))
          {
            numberOfArcSystems = 3;
          }
        }
      }
      catch (GeneralException e)
      {
        ExceptionHelp.TraceHandledSystemExceptions(this, "GetNumberOfArcSystems", e);
        return 3;
      }
      return numberOfArcSystems;
    }

    /// <summary>
    /// Creates _WeldUnitMap - contains the definition of all the arc system present in controller.
    /// </summary>
    private void CreateUnitMap()
    {
      WeldUnitMap map = new WeldUnitMap();

      int arcSystems = GetNumberOfArcSystems();

      using (Controller controller = new Controller())
      using (ConfigurationDatabaseHelper configDbHelper = new ConfigurationDatabaseHelper())
      using (MotionSystem motionSystem = controller.MotionSystem)
      using (Rapid rapid = controller.Rapid)
      {
        // Robot indexes run from 1 to 4 throughout.
        Dictionary<string, int> taskNameToRobIndex = new Dictionary<string, int>();
        Dictionary<int, string> robIndexToMechName = new Dictionary<int, string>();
        Dictionary<int, string> robIndexToTask = new Dictionary<int, string>();
        //1. Establish the mapping between taskName to RobIndex
        try
        {
          using (RapidData savedTasksData = rapid.GetRapidData("globTaskList"))
          {
            // The position in globTaskList is the robot index, and empty entries are skipped. A
            // duplicate task name makes Add throw, which ends this step with the remaining entries
            // unmapped.
            for (int i = 1; i <= 4; i++)
            {
              string task = savedTasksData.ReadItem(i).ToString().Trim('\"');
              if (task != null && task != "")
              {
                taskNameToRobIndex.Add(task, i);
              }
            }
          }
        }
        catch (Exception e)
        {
          Debug.WriteLine(e, this, "CreateUnitMap", "Unable to map task name with task index");
        }

        //2. Establish mapping of RobIndex to MechUnit
        try
        {
          MechanicalUnitCollection mechUnitCollection = motionSystem.GetMechanicalUnits();
          foreach (MechanicalUnit mechUnit in mechUnitCollection)
          {
            using (MechanicalUnit unit = mechUnit)
            {
              // Only TCP robots whose task appears in globTaskList get a robot index.
              if (mechUnit.Type == MechanicalUnitType.TcpRobot)
              {
                int robIndex;
                if (taskNameToRobIndex.TryGetValue(mechUnit.Task, out robIndex))
                {
                  robIndexToMechName.Add(robIndex, mechUnit.Name);
                  robIndexToTask.Add(robIndex, mechUnit.Task);
                }
              }
            }
          }
        }
        catch (Exception e)
        {
          Debug.WriteLine(e, this, "CreateUnitMap", "Unable to map task index with mechname");
        }
        //3. Establish mapping or robIndex to arcSystem
        using (RapidData systemNameData = rapid.GetRapidData("aw_sys_name2"))
        {
          using (RapidData unitTypeData = rapid.GetRapidData("aw_sys_units2"))
          {
            // Both arrays are indexed by robot index, then arc system index.
            ArrayData systemNameToRobIndexMap = (ArrayData)systemNameData.Value;
            ArrayData unitTypeToRobIndexMap = (ArrayData)unitTypeData.Value;
            for (int robIndex = 1; robIndex <= 4; robIndex++)
            {
              string mechUnitName, taskName;
              // Robots lacking either a mechanical unit name or a task are left out of the map.
              if (robIndexToMechName.TryGetValue(robIndex, out mechUnitName) && robIndexToTask.TryGetValue(robIndex, out taskName))
              {
                // Numbers this robot's definitions from 0; it advances only once the configuration
                // reads for a system succeed.
                int index = 0;
                for (int systemIndex = 1; systemIndex <= arcSystems; systemIndex++)
                {
                  string procName, procUnitName;
                  try
                  {
                    //Fetch proc name for each arc weld system
                    procName = systemNameToRobIndexMap[robIndex, systemIndex].ToString().Trim('\"');
                    //Fetch proc unit name for each arc weld system
                    procUnitName = unitTypeToRobIndexMap[robIndex, systemIndex].ToString().Trim('\"');

                    //Read property DoWeldOn
                    string signalNameDoWeldOn = configDbHelper.GetSignalNameFromEqClass(robIndex, systemIndex, ConfigurationDatabaseHelper.EquipmentClassSignalTypes.DoWeldOn);
                    string deviceName = "", unitVendorID = "", unitProductCode = "";
                    // Without a DoWeldOn signal, the device name, vendor ID and product code stay
                    // empty strings.
                    if (signalNameDoWeldOn != null && signalNameDoWeldOn != "")
                    {
                      //Read device name parameter for DoWeldOn
                      deviceName = configDbHelper.ReadProperty(ConfigurationDatabaseHelper.EioTypeName.EioSignal, signalNameDoWeldOn, "Device");
                      //Read vendorID property from device 
                      unitVendorID = configDbHelper.ReadProperty(ConfigurationDatabaseHelper.EioTypeName.EioUnit, deviceName, "VendorId");
                      //Read productCode property from device
                      unitProductCode = configDbHelper.ReadProperty(ConfigurationDatabaseHelper.EioTypeName.EioUnit, deviceName, "ProductCode");
                    }
                    WeldSystemDefinition systemDefinition = new WeldSystemDefinition(mechUnitName, taskName, index++, systemIndex, procName, deviceName, unitVendorID, unitProductCode, procUnitName);

                    //Add to global configuration
                    map.Add(systemDefinition);
                  }
                  catch (Exception e)
                  {
                    // A failure drops only this arc system; the remaining ones are still tried.
                    Debug.WriteLine(e, ToString(), "CreateUnitMap", "PROC config is missing for arc system. robotIndex=" + robIndex + ". systemIndex=" + systemIndex);
                  }
                }
              }
            }
          }
        }
      }
      // Assigned only after the full build, so the shared map is never seen half filled. A failure
      // reading the step 3 data propagates and leaves the map null.
      _WeldUnitMap = map;
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      // Shared (static) data
      if (!_isDisposed)
      {
        // Dont clear static data until we are the last one to exit
        if ((--_RefCount <= 0) && _WeldUnitMap != null)
        {
          // The last instance to dispose clears the map, so the next constructor rebuilds it from
          // the controller. Each built instance decrements once, through either Dispose or the
          // finalizer; one whose constructor threw starts as disposed and never does.
          _WeldUnitMap = null;
        }
        _isDisposed = true;
      }
    }
    #endregion
  }
}
