/*
 * Tests the weld-system layer on a simulated controller. IntegratedPowerSourceConfig builds a
 * WeldUnitMap, ConfigurationDatabaseHelper looks up signals, and Process tracks the active weld
 * system. ExecutionHelper derives the production mode and IOSystemHelper reports I/O unit states.
 * Tests start from Cell.Configure, then change RAPID data, task states, operating mode and I/O
 * units, and check the values and events each class reports. Config and Process instances share
 * state that is rebuilt only after the last instance is disposed, and a failed construction must
 * not take it from live instances.
 */
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.AW.PowerSources;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using Xunit;

namespace DRAVEVIO.Robotics.AW.Tests
{
    public class WeldUnitMapTests
    {
        [Fact]
        public void MapHoldsEveryConfiguredSystemOfEveryRobot()
        {
            Cell.Configure();
            using (IntegratedPowerSourceConfig config = new IntegratedPowerSourceConfig())
            {
                WeldUnitMap map = config.WeldUnitMap;
                // Three systems are tried per robot; ROB_1's third and ROB_2's second and third
                // have no configuration and are left out.
                Assert.Equal(new[] { "PS11", "PS12", "PS21" }, Enumerable.Range(0, map.Count).Select(i => map[i].IoUnitName));
                // Robot and system number 2 give OrdinalNumber 1, so the ordinal counts from 0
                // while the lookup counts from 1.
                WeldSystemDefinition second = map.GetWeldSystem("ROB_1", 2);
                Assert.Equal("T_ROB1", second.TaskName);
                Assert.Equal(1, second.OrdinalNumber);
                Assert.Equal("Steel2", second.SystemName);
                Assert.Equal("75", second.VendorId);
                Assert.Equal("1012", second.ProductCode);
                Assert.Equal(ArcSystemUnits.Us, second.Units);
                // Lookup by I/O unit name ignores case: ps21 finds PS21.
                Assert.Equal("ROB_2", map.GetWeldSystem("ps21").MechUnit);
                // A missing system gives the EmptyWeldSystem value, not null.
                Assert.Equal(WeldUnitMap.EmptyWeldSystem, map.GetWeldSystem("ROB_2", 2));
            }
        }

        [Fact]
        public void WithoutTheOptionOnlyTheFirstSystemOfEachRobotIsRead()
        {
            Cell.Configure(false);
            using (IntegratedPowerSourceConfig config = new IntegratedPowerSourceConfig())
                Assert.Equal(new[] { "PS11", "PS21" }, Enumerable.Range(0, config.WeldUnitMap.Count).Select(i => config.WeldUnitMap[i].IoUnitName));
        }

        [Fact]
        public void MapIsSharedAndRebuiltAfterTheLastInstanceIsDisposed()
        {
            Cell.Configure();
            IntegratedPowerSourceConfig first = new IntegratedPowerSourceConfig();
            IntegratedPowerSourceConfig second = new IntegratedPowerSourceConfig();
            WeldUnitMap map = first.WeldUnitMap;
            // Both live instances see one map. A system added while one is still alive does not
            // change it; after the last is disposed, a new instance rebuilds it and finds PS22.
            Assert.Same(map, second.WeldUnitMap);
            first.Dispose();
            Cell.AddWeldSystem(2, 2);
            Assert.Same(map, second.WeldUnitMap);
            second.Dispose();
            using (IntegratedPowerSourceConfig third = new IntegratedPowerSourceConfig())
                Assert.Equal("PS22", third.WeldUnitMap.GetWeldSystem("ROB_2", 2).IoUnitName);
        }

        [Fact]
        public void AFailedBuildLeavesTheMapToTheLiveInstances()
        {
            // A controller without weld system data.
            SimulatedController.Reset();
            // Forcing a collection and waiting for finalizers checks that the cleanup of the
            // failed instance does not take the map from the live one.
            Cell.FailToBuild(() => new IntegratedPowerSourceConfig());
            Cell.Configure();
            using (IntegratedPowerSourceConfig config = new IntegratedPowerSourceConfig())
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                Assert.NotNull(config.WeldUnitMap);
            }
        }
    }

    public class ConfigurationDatabaseHelperTests
    {
        [Fact]
        public void SignalsOfAUnitComeInTheOrderOfTheirDeviceMaps()
        {
            Cell.Configure();
            Cell.AddSignal("diArcEst", "PS11", "5");
            Cell.AddSignal("diArcEstOther", "PS12", "5");
            // GetSignalNames returns one name per device map, in the order given: 8-15 gives
            // goCurrent, 7 has no signal and gives an empty string, 5 gives diArcEst and 0 gives
            // doWeldOnPS11. The PS12 signal on map 5 is left out.
            Cell.AddSignal("goCurrent", "PS11", "8-15");
            using (ConfigurationDatabaseHelper db = new ConfigurationDatabaseHelper())
                Assert.Equal(new[] { "goCurrent", "", "diArcEst", "doWeldOnPS11" }, db.GetSignalNames(IOFilterTypes.All, "PS11", "8-15", "7", "5", "0"));
        }

        [Fact]
        public void ReadingAnUnknownKindOfEntityThrows()
        {
            Cell.Configure();
            using (ConfigurationDatabaseHelper db = new ConfigurationDatabaseHelper())
            {
                Assert.Equal("PS11", db.ReadProperty(ConfigurationDatabaseHelper.EioTypeName.EioSignal, "doWeldOnPS11", "Device"));
                // An enum value outside the defined names, or a unit that does not exist, makes
                // ReadProperty throw GeneralException.
                Assert.Throws<GeneralException>(() => db.ReadProperty((ConfigurationDatabaseHelper.EioTypeName)99, "doWeldOnPS11", "Device"));
                Assert.Throws<GeneralException>(() => db.ReadProperty(ConfigurationDatabaseHelper.EioTypeName.EioUnit, "PS99", "VendorId"));
            }
        }
    }

    public class ProcessTests
    {
        [Fact]
        public void TheProgramsSelectionBecomesTheActiveWeldSystem()
        {
            Cell.Configure();
            using (Process process = new Process())
            {
                List<WeldSystem> events = new List<WeldSystem>();
                process.ActiveWeldSystemChanged += (sender, e) => events.Add(e.WeldSystem);

                // Selecting system 2 of T_ROB1 raises two events, the second for PS12, which is
                // connected.
                Cell.Select("T_ROB1", 2);
                Assert.Equal(2, events.Count);
                // The robot alone, with system 0, is no system that a plugin claims.
                Assert.Equal(IOState.Unknown, events[0].IoState);
                Assert.Equal("PS12", events[1].Definition.IoUnitName);
                Assert.Equal(IOState.Connected, process.ActiveWeldSystem.IoState);

                SimulatedController.SetRapidData("nActWeldSystem", 2);
                // Writing the same number again or a non-numeric value raises no event and keeps
                // PS12 active.
                SimulatedController.SetRapidData("nActWeldSystem", "two");
                Assert.Equal(2, events.Count);
                Assert.Equal("PS12", process.ActiveWeldSystem.Definition.IoUnitName);

                // Stopping and restarting the active unit's I/O raises events reporting
                // Disconnected and then Connected.
                SimulatedController.SetIOUnitStarted("PS12", false);
                Assert.Equal(IOState.Disconnected, events.Last().IoState);
                SimulatedController.SetIOUnitStarted("PS12", true);
                Assert.Equal(IOState.Connected, events.Last().IoState);
            }
        }

        [Fact]
        public void AnotherSystemsUnitNoLongerReachesTheSelection()
        {
            Cell.Configure();
            using (Process process = new Process())
            {
                List<WeldSystem> events = new List<WeldSystem>();
                process.ActiveWeldSystemChanged += (sender, e) => events.Add(e.WeldSystem);
                // After switching to T_ROB2's first system (PS21), stopping PS11 raises nothing.
                Cell.Select("T_ROB1", 1);
                Cell.Select("T_ROB2", 1);
                int count = events.Count;
                SimulatedController.SetIOUnitStarted("PS11", false);
                Assert.Equal(count, events.Count);
                Assert.Equal("PS21", process.ActiveWeldSystem.Definition.IoUnitName);
            }
        }

        [Fact]
        public void AProcessThatFailedToConnectLeavesTheSharedOneToTheLiveInstances()
        {
            Cell.Configure();
            // Two robots in one task.
            SimulatedController.AddMechanicalUnit("ROB_3", Controllers.MotionDomain.MechanicalUnitType.TcpRobot, "T_ROB1");
            // Construction fails while two robots share T_ROB1. After reconfiguring and forcing
            // finalizers, a new Process still works and reports Unknown with no system selected.
            Cell.FailToBuild(() => new Process());
            Cell.Configure();
            using (Process process = new Process())
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                Assert.Equal(IOState.Unknown, process.ActiveWeldSystem.IoState);
            }
        }
    }

    public class ExecutionHelperTests
    {
        [Fact]
        public void ProductionFollowsAutoModeOrTheActiveTaskRunning()
        {
            Cell.Configure();
            // In Manual mode production means the selected task is running; Auto mode counts as
            // production on its own. A repeated Running raises one change, so three changes are
            // counted. After Deactivate no more changes are reported and InProduction keeps its
            // last value, true.
            SimulatedController.OperatingMode = ControllerOperatingMode.Manual;
            Cell.Select("T_ROB1", 1);
            using (ExecutionHelper helper = new ExecutionHelper())
            {
                int changes = 0;
                helper.ProductionModeChanged += delegate { changes++; };
                helper.Activate();
                Assert.False(helper.InProduction);

                SimulatedController.SetTaskState("T_ROB1", ExecutionState.Running);
                SimulatedController.SetTaskState("T_ROB1", ExecutionState.Running);
                Assert.True(helper.InProduction);
                Assert.Equal(1, changes);
                SimulatedController.SetTaskState("T_ROB1", ExecutionState.Stopped);
                Assert.False(helper.InProduction);
                SimulatedController.OperatingMode = ControllerOperatingMode.Auto;
                Assert.True(helper.InProduction);
                Assert.Equal(3, changes);

                helper.Deactivate();
                SimulatedController.OperatingMode = ControllerOperatingMode.ManualNotVerified;
                SimulatedController.SetTaskState("T_ROB1", ExecutionState.Stopped);
                Assert.True(helper.InProduction);
                Assert.Equal(3, changes);
            }
        }
    }

    public class IOSystemHelperTests
    {
        [Fact]
        public void UnitsAreFoundAndTheirStartsAndStopsReported()
        {
            Cell.Configure();
            // Gun is a Servo unit added stopped.
            SimulatedController.AddIOUnit("Gun", "Servo", false);
            using (IOSystemHelper io = new IOSystemHelper())
            {
                Assert.True(io.IsIOUnitRunning("PS11"));
                Assert.False(io.IsIOUnitRunning("Gun"));
                // An empty or unknown name is reported as not running rather than throwing.
                Assert.False(io.IsIOUnitRunning(""));
                Assert.False(io.IsIOUnitRunning("Nothing"));
                // Only the units of type PowerSource are listed, so Gun is left out.
                Assert.Equal(new[] { "PS11", "PS12", "PS21" }, io.FindIOUnitNames("PowerSource"));
                Assert.Null(io.GetIOUnitSubscription("Nothing"));

                List<bool> states = new List<bool>();
                using (IOUnitSubscription subscription = io.GetIOUnitSubscription("Gun"))
                {
                    // The subscription reports only Gun's own changes while it is alive: PS11
                    // stopping is ignored, and the restart after disposal is not recorded, leaving
                    // true, false.
                    subscription.IOUnitStateChanged += states.Add;
                    SimulatedController.SetIOUnitStarted("Gun", true);
                    SimulatedController.SetIOUnitStarted("PS11", false);
                    SimulatedController.SetIOUnitStarted("Gun", false);
                }
                SimulatedController.SetIOUnitStarted("Gun", true);
                Assert.Equal(new[] { true, false }, states);
            }
        }
    }
}
