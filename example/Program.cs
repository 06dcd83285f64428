// The library used as a power-source package would use it: a cell with one robot and one weld
// system on one I/O unit (on the stand-in's simulated controller), a power-source view, and a
// schedule manager over a short list of schedules, shown in a 640 x 480 window that stands for
// the pendant's screen.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.AW.PowerSources;
using DRAVEVIO.Robotics.AW.PowerSources.Controls;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.AW.Example
{
    /// <summary>The package's view of its power source, connected while the unit PS1 is started.</summary>
    public class ExampleView : IIntegratedPSView
    {
        public IOState IsCompatible(WeldSystemDefinition weldSystem)
        {
            if (weldSystem.IoUnitName != "PS1")
                return IOState.Unknown;
            using (IOSystemHelper io = new IOSystemHelper())
                return io.IsIOUnitRunning(weldSystem.IoUnitName) ? IOState.Connected : IOState.Disconnected;
        }

        public void ShowMe(Control parent) { }
        public void CloseMe() { }
        public Processes.Arc.ITune CreateTuningPlugin() { return null; }
        public void Activate() { }
        public void Deactivate() { }
        public void Dispose() { }
    }

    /// <summary>The package's schedule manager; its schedules live in a list.</summary>
    public class ExampleScheduleManager : NumberSheetDialog
    {
        private readonly List<ScheduleInformation> _schedules = new List<ScheduleInformation>
        {
            new ScheduleInformation(1, "Root pass"), new ScheduleInformation(2, 4), new ScheduleInformation(7, "Fill")
        };

        public ExampleScheduleManager()
        {
            MinScheduleNumber = 1;
            MaxScheduleNumber = 99;
        }

        protected override bool UpdateSchedules()
        {
            ScheduleInformationList list = new ScheduleInformationList();
            list.AddRange(_schedules.OrderBy(s => s.StartNumber));
            DisplaySchedules(list);
            return true;
        }

        protected override bool CreateSchedule(ScheduleInformation schedule)
        {
            _schedules.Add(schedule);
            return true;
        }

        protected override bool CopySchedule(ScheduleInformation from, ScheduleInformation to)
        {
            _schedules.Add(new ScheduleInformation(to.StartNumber, from.Description));
            return true;
        }

        protected override bool DeleteSchedule(ScheduleInformation schedule)
        {
            return _schedules.Remove(schedule);
        }
    }

    internal static class Program
    {
        /// <summary>One robot, ROB_1 in task T_ROB1, welding with system 1 on the DeviceNet unit PS1.</summary>
        private static void FillController()
        {
            SimulatedController.AddMechanicalUnit("ROB_1", MechanicalUnitType.TcpRobot, "T_ROB1");
            SimulatedController.SetTaskState("T_ROB1", Controllers.RapidDomain.ExecutionState.Stopped);
            SimulatedController.SetRapidData("globTaskList", new object[] { "T_ROB1", "", "", "" });
            SimulatedController.SetRapidData("aw_sys_name2", new object[4, 1] { { "Steel" }, { "" }, { "" }, { "" } });
            SimulatedController.SetRapidData("aw_sys_units2", new object[4, 1] { { ArcSystemUnits.Si }, { "" }, { "" }, { "" } });
            SimulatedController.SetRapidData("ActiveWeldIRB", "T_ROB1");
            SimulatedController.SetRapidData("nActWeldSystem", 1);
            SimulatedController.SetConfiguration("PROC/ARC_EQUIP_CLASS/ARC1_EQUIP_T_ROB1/use_arc_equip_prop", "PS1_PROP");
            SimulatedController.SetConfiguration("PROC/AMIG_EQUIP_PROP/PS1_PROP/use_arc_equip_io_do", "PS1_DO");
            SimulatedController.SetConfiguration("PROC/AMIG_EQUIP_IO_DO/PS1_DO/WeldOn", "doWeldOn");
            SimulatedController.AddSignal("doWeldOn", IOFilterTypes.Digital | IOFilterTypes.Output);
            SimulatedController.SetConfiguration("EIO/EIO_SIGNAL/doWeldOn/Device", "PS1");
            SimulatedController.SetConfiguration("EIO/DEVICENET_DEVICE/PS1/VendorId", "75");
            SimulatedController.SetConfiguration("EIO/DEVICENET_DEVICE/PS1/ProductCode", "501");
            SimulatedController.AddIOUnit("PS1", "PowerSource", true);
        }

        [STAThread]
        private static void Main()
        {
            FillController();
            using (Form screen = new Form { ClientSize = new Size(640, 480), Text = "Robot cell", FormBorderStyle = FormBorderStyle.FixedSingle })
            using (ExampleScheduleManager manager = new ExampleScheduleManager())
            {
                manager.Parent = screen;
                Application.Run(screen);
            }
        }
    }
}
