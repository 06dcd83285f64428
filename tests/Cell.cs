using DRAVEVIO.Robotics.AW.PowerSources;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.AW.Tests
{
    /// <summary>
    /// Fills the simulated controller as a cell with two robots: ROB_1 in T_ROB1 with weld systems
    /// 1 (unit PS11) and 2 (PS12), ROB_2 in T_ROB2 with system 1 (PS21). Every unit is started.
    /// </summary>
    internal static class Cell
    {
        public static void Configure(bool threeSystems = true)
        {
            SimulatedController.Reset();
            if (threeSystems)
                SimulatedController.AddOption("ARCSYS3");
            SimulatedController.SetRapidData("globTaskList", new object[] { "T_ROB1", "T_ROB2", "", "" });
            SimulatedController.AddMechanicalUnit("ROB_1", MechanicalUnitType.TcpRobot, "T_ROB1");
            SimulatedController.AddMechanicalUnit("STN_1", MechanicalUnitType.AdditionalAxis, "T_ROB1");
            SimulatedController.AddMechanicalUnit("ROB_2", MechanicalUnitType.TcpRobot, "T_ROB2");
            SimulatedController.SetRapidData("aw_sys_name2", new object[4, 3] { { "Steel", "Steel2", "" }, { "Alu", "", "" }, { "", "", "" }, { "", "", "" } });
            SimulatedController.SetRapidData("aw_sys_units2", new object[4, 3] { { "SI_UNITS", "US_UNITS", "" }, { "SI_UNITS", "", "" }, { "", "", "" }, { "", "", "" } });
            SimulatedController.SetRapidData("nActWeldSystem", 0);
            SimulatedController.SetRapidData("ActiveWeldIRB", "");
            SimulatedController.SetTaskState("T_ROB1", ExecutionState.Stopped);
            SimulatedController.SetTaskState("T_ROB2", ExecutionState.Stopped);
            AddWeldSystem(1, 1);
            AddWeldSystem(1, 2);
            AddWeldSystem(2, 1);
        }

        /// <summary>The equipment class chain down to the WeldOn signal, its unit and the unit's identity.</summary>
        public static void AddWeldSystem(int robot, int system)
        {
            string unit = "PS" + robot + system;
            SimulatedController.SetConfiguration("PROC/ARC_EQUIP_CLASS/ARC" + system + "_EQUIP_T_ROB" + robot + "/use_arc_equip_prop", unit + "_PROP");
            SimulatedController.SetConfiguration("PROC/AMIG_EQUIP_PROP/" + unit + "_PROP/use_arc_equip_io_do", unit + "_DO");
            SimulatedController.SetConfiguration("PROC/AMIG_EQUIP_IO_DO/" + unit + "_DO/WeldOn", "doWeldOn" + unit);
            AddSignal("doWeldOn" + unit, unit, "0");
            SimulatedController.SetConfiguration("EIO/DEVICENET_DEVICE/" + unit + "/VendorId", "75");
            SimulatedController.SetConfiguration("EIO/DEVICENET_DEVICE/" + unit + "/ProductCode", "10" + robot + system);
            SimulatedController.AddIOUnit(unit, "PowerSource", true);
        }

        public static void AddSignal(string name, string unit, string deviceMap)
        {
            SimulatedController.AddSignal(name, IOFilterTypes.Digital | IOFilterTypes.Output);
            SimulatedController.SetConfiguration("EIO/EIO_SIGNAL/" + name + "/Device", unit);
            SimulatedController.SetConfiguration("EIO/EIO_SIGNAL/" + name + "/DeviceMap", deviceMap);
        }

        /// <summary>
        /// Gives the controller new, empty system and release folders on this machine's disk and
        /// returns the folder that holds them.
        /// </summary>
        public static string Folders()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            SimulatedController.SystemPath = SimulatedController.RemoteDirectory = System.IO.Directory.CreateDirectory(root + "/SYSTEM").FullName;
            SimulatedController.ReleasePath = System.IO.Directory.CreateDirectory(root + "/RELEASE").FullName;
            return root;
        }

        /// <summary>
        /// Has create throw on a thread of its own, so that nothing keeps the half-built object for
        /// the garbage collector to find.
        /// </summary>
        public static void FailToBuild(System.Action create)
        {
            System.Threading.Thread thread = new System.Threading.Thread(() => Xunit.Assert.ThrowsAny<System.Exception>(() => create()));
            thread.Start();
            thread.Join();
        }

        /// <summary>Selects a robot's weld system the way the weld program does.</summary>
        public static void Select(string task, int system)
        {
            SimulatedController.SetRapidData("ActiveWeldIRB", task);
            SimulatedController.SetRapidData("nActWeldSystem", system);
        }
    }

    /// <summary>
    /// A power-source view as a power-source package ships one: it claims every system with an
    /// I/O unit, connected while that unit is started.
    /// </summary>
    public class TestPowerSourceView : IIntegratedPSView
    {
        public IOState IsCompatible(WeldSystemDefinition weldSystem)
        {
            if (string.IsNullOrEmpty(weldSystem.IoUnitName))
                return IOState.Unknown;
            using (IOSystemHelper helper = new IOSystemHelper())
                return helper.IsIOUnitRunning(weldSystem.IoUnitName) ? IOState.Connected : IOState.Disconnected;
        }

        public void ShowMe(System.Windows.Forms.Control parent) { }
        public void CloseMe() { }
        public Processes.Arc.ITune CreateTuningPlugin() { return null; }
        public void Activate() { }
        public void Deactivate() { }
        public void Dispose() { }
    }
}
