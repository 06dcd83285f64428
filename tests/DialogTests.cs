/*
 * Tests NumberSheetDialog through ScheduleManager, a subclass whose overrides keep schedules in an
 * in-memory list and log every create, copy, delete and edit to Calls. The fixture builds a dialog
 * for numbers 1 to 9 holding schedules 1, 2-4 and 7, parents it to a screen and pumps messages.
 * Each test then clicks menu buttons and the number pad, answers message boxes through Ui.Answer,
 * and checks the title, shown rows, selection, button states and logged calls. Changes to the
 * simulated controller's execution status make the dialog read its list again, unless an editor is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.AW.PowerSources;
using DRAVEVIO.Robotics.AW.PowerSources.Controls;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.AW.Tests
{
    /// <summary>A schedule editor as a package opens one; closing it takes it off the dialog.</summary>
    public class ScheduleEditor : TpsControl
    {
        public event EventHandler Closed;

        /// <summary>
        /// The editor leaves its parent before Closed is raised. Closed is raised without a null
        /// check, so a handler must be attached first; EditSchedule attaches one before the editor
        /// becomes reachable.
        /// </summary>
        public void CloseMe()
        {
            Parent = null;
            Closed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A package's schedule manager over schedules held in a list that the power source's other
    /// users may change too; the dialog shows that list itself.
    /// </summary>
    public class ScheduleManager : NumberSheetDialog
    {
        /// <summary>
        /// Tests change this list directly to stand for other users of the power source; the dialog
        /// displays the same list object.
        /// </summary>
        public readonly ScheduleInformationList Schedules = new ScheduleInformationList();
        /// <summary>
        /// Calls are logged in order, with each schedule formatted by its ToString, for example
        /// "copy 1 to 5".
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public ScheduleEditor Editor;
        /// <summary>
        /// ReadFails makes UpdateSchedules report failure without touching the list; EditFails
        /// makes EditSchedule throw after logging the call.
        /// </summary>
        public bool ReadFails, EditFails;

        /// <summary>
        /// Sorting by start number before display puts appended schedules in place; for example, 9
        /// added and then 6 show as 1, 2-4, 6, 7, 9.
        /// </summary>
        protected override bool UpdateSchedules()
        {
            if (ReadFails)
                return false;
            Schedules.Sort((a, b) => a.StartNumber - b.StartNumber);
            DisplaySchedules(Schedules);
            return true;
        }

        protected override bool CreateSchedule(ScheduleInformation schedule)
        {
            Calls.Add("create " + schedule);
            // Added to the end unsorted; the next UpdateSchedules sorts it into place.
            Schedules.Add(schedule);
            return true;
        }

        protected override bool CopySchedule(ScheduleInformation from, ScheduleInformation to)
        {
            Calls.Add("copy " + from + " to " + to);
            Schedules.Add(to);
            return true;
        }

        protected override bool DeleteSchedule(ScheduleInformation schedule)
        {
            Calls.Add("delete " + schedule);
            // Every entry with the same start number is removed, not just the given object.
            Schedules.RemoveAll(s => s.StartNumber == schedule.StartNumber);
            return true;
        }

        protected override bool EditSchedule(ScheduleInformation schedule)
        {
            Calls.Add("edit " + schedule);
            if (EditFails)
                throw new InvalidOperationException("The schedule cannot be read.");
            // The editor covers MainPanel and is brought to the front, and its Closed is wired to
            // the dialog's _dataModifierView_Closed handler.
            Editor = new ScheduleEditor { Bounds = MainPanel.Bounds, Parent = this };
            Editor.Closed += _dataModifierView_Closed;
            Editor.BringToFront();
            return true;
        }

        /// <summary>
        /// The list view is looked up inside MainPanel on each access, not cached.
        /// </summary>
        public ListView List { get { return Ui.Find<ListView>(MainPanel); } }

        /// <summary>
        /// Row texts are trimmed before comparison.
        /// </summary>
        public string[] Shown { get { return List.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text.Trim()).ToArray(); } }

        public string Selected { get { return List.SelectedItem == null ? null : List.SelectedItem.Text.Trim(); } }

        /// <summary>
        /// Null whenever no number pad is open on the dialog, which the tests use to see whether
        /// the pad closed.
        /// </summary>
        public IntegratedPowerSourceNumPad Pad { get { return Ui.Find<IntegratedPowerSourceNumPad>(this); } }
    }

    public class NumberSheetDialogTests : IDisposable
    {
        private readonly Form _screen;
        private readonly ScheduleManager _dialog;

        public NumberSheetDialogTests()
        {
            Cell.Configure();
            _screen = Ui.Screen("Cell 1");
            _dialog = new ScheduleManager { MinScheduleNumber = 1, MaxScheduleNumber = 9 };
            _dialog.Schedules.AddRange(new[] { new ScheduleInformation(1), new ScheduleInformation(2, 4), new ScheduleInformation(7) });
            _dialog.Parent = _screen;
            // Pending messages are processed so the dialog has shown its schedules before any test
            // asserts.
            Application.DoEvents();
        }

        public void Dispose()
        {
            _dialog.Dispose();
        }

        private bool Enabled(string menuItem)
        {
            return Ui.ButtonOf(_dialog, menuItem).Enabled;
        }

        /// <summary>
        /// New proposes 5, the lowest number in 1 to 9 not used by 1, 2-4 or 7. The typed 8
        /// replaces the proposal, and after OK the new schedule is listed, selected and the title
        /// loses its " - New" suffix.
        /// </summary>
        [Fact]
        public void NewCreatesTheTypedNumberAndSelectsIt()
        {
            Assert.Equal("Schedules of Cell 1", _dialog.Text);
            Assert.Equal(new[] { "1", "2-4", "7" }, _dialog.Shown);
            Assert.Equal("1", _dialog.Selected);
            Assert.True(Enabled("New") && Enabled("Delete") && Enabled("Duplicate") && Enabled("Edit"));

            Ui.Click(_dialog, "New");
            Assert.Equal("Schedules of Cell 1 - New", _dialog.Text);
            Assert.Equal("5", _dialog.Pad.Target.Text);
            Assert.False(Enabled("New") || Enabled("Delete") || _dialog.List.Enabled);
            Ui.Click(_dialog.Pad, "8");
            Ui.Click(_dialog.Pad, "OK");

            Assert.Null(_dialog.Pad);
            Assert.Equal(new[] { "create 8" }, _dialog.Calls);
            Assert.Equal(new[] { "1", "2-4", "7", "8" }, _dialog.Shown);
            Assert.Equal("8", _dialog.Selected);
            Assert.Equal("Schedules of Cell 1", _dialog.Text);
            Assert.True(Enabled("New"));
        }

        /// <summary>
        /// 12 is above the maximum of 9 and an empty entry is no number. Both errors show a message
        /// and leave the pad open with its text, and Cancel then closes it with no calls made.
        /// </summary>
        [Fact]
        public void ANumberOutsideTheLimitsOrNoNumberKeepsThePadOpen()
        {
            Ui.Click(_dialog, "New");
            Ui.Click(_dialog.Pad, "1");
            Ui.Click(_dialog.Pad, "2");
            Ui.Click(_dialog.Pad, "OK");
            Assert.Equal("The schedule number is outside the allowed range.", Ui.Answer(_dialog, DialogResult.OK));
            Assert.Equal("12", _dialog.Pad.Target.Text);

            _dialog.Pad.Target.Text = "";
            Ui.Click(_dialog.Pad, "OK");
            Assert.Equal("That is not a valid schedule number.", Ui.Answer(_dialog, DialogResult.OK));
            Assert.NotNull(_dialog.Pad);

            Ui.Click(_dialog.Pad, "Cancel");
            Assert.Null(_dialog.Pad);
            Assert.Empty(_dialog.Calls);
            Assert.Equal("Schedules of Cell 1", _dialog.Text);
        }

        /// <summary>
        /// Duplicate also proposes the free number 5 and copies the selected schedule 1 to it.
        /// Deleting asks first: No keeps all four rows. After deleting 5 the selection moves to the
        /// next row, 7. Deleting the last row, 7, moves it back to 2-4.
        /// </summary>
        [Fact]
        public void DuplicateCopiesTheSelectedScheduleAndDeleteAsksFirst()
        {
            Ui.Click(_dialog, "Duplicate");
            Assert.Equal("Schedules of Cell 1 - Duplicate", _dialog.Text);
            Ui.Click(_dialog.Pad, "OK");
            Assert.Equal(new[] { "1", "2-4", "5", "7" }, _dialog.Shown);
            Assert.Equal("5", _dialog.Selected);

            Ui.Click(_dialog, "Delete");
            Assert.Equal("Delete schedule 5?", Ui.Answer(_dialog, DialogResult.No));
            Assert.Equal(4, _dialog.Shown.Length);
            Ui.Click(_dialog, "Delete");
            Ui.Answer(_dialog, DialogResult.Yes);
            Assert.Equal(new[] { "copy 1 to 5", "delete 5" }, _dialog.Calls);
            Assert.Equal("7", _dialog.Selected);

            Ui.Click(_dialog, "Delete");
            Ui.Answer(_dialog, DialogResult.Yes);
            Assert.Equal(new[] { "1", "2-4" }, _dialog.Shown);
            Assert.Equal("2-4", _dialog.Selected);
        }

        [Fact]
        public void EditingOpensTheEditorAndTheListFollowsTheProgramStoppingAfterIt()
        {
            // The first tap only selects a row; a second tap on the selected row opens the editor.
            Ui.Tap(_dialog.List, 1);
            Assert.Equal("2-4", _dialog.Selected);
            Assert.Empty(_dialog.Calls);
            Ui.Tap(_dialog.List, 1);
            Assert.Equal(new[] { "edit 2-4" }, _dialog.Calls);

            _dialog.Schedules.Add(new ScheduleInformation(9));
            SimulatedController.SetExecutionStatus(ExecutionStatus.Stopped);
            // While the editor is open a stop does not reload the list, so 9 is not shown yet.
            Ui.Pump();
            Assert.Equal(3, _dialog.Shown.Length);

            _dialog.Editor.CloseMe();
            // Closing the editor reloads the list at once, so 9 appears.
            Assert.Equal(4, _dialog.Shown.Length);
            _dialog.Schedules.Add(new ScheduleInformation(6));
            SimulatedController.SetExecutionStatus(ExecutionStatus.Running);
            // A run followed by a stop reloads the list again and keeps 2-4 selected.
            SimulatedController.SetExecutionStatus(ExecutionStatus.Stopped);
            Ui.Pump();
            Assert.Equal(new[] { "1", "2-4", "6", "7", "9" }, _dialog.Shown);
            Assert.Equal("2-4", _dialog.Selected);

            Ui.Click(_dialog, "Edit");
            Assert.Equal(new[] { "edit 2-4", "edit 2-4" }, _dialog.Calls);
        }

        /// <summary>
        /// An edit that throws must not leave reloading blocked. Later, with the pad open and a
        /// failed read, cancelling the pad leaves New and Edit disabled but Close enabled.
        /// </summary>
        [Fact]
        public void AFailedEditOrReadLeavesTheListFollowingTheProgramAndCloseWorking()
        {
            _dialog.EditFails = true;
            Ui.Click(_dialog, "Edit");
            _dialog.Schedules.Add(new ScheduleInformation(9));
            SimulatedController.SetExecutionStatus(ExecutionStatus.Stopped);
            Ui.Pump();
            Assert.Equal(new[] { "1", "2-4", "7", "9" }, _dialog.Shown);

            Ui.Click(_dialog, "New");
            _dialog.ReadFails = true;
            SimulatedController.SetExecutionStatus(ExecutionStatus.Stopped);
            Ui.Pump();
            Ui.Click(_dialog.Pad, "Cancel");
            Assert.False(Enabled("New") || Enabled("Edit"));
            Assert.True(Enabled("Close"));
        }

        [Fact]
        public void WithEveryNumberUsedNewShowsTheMemoryFullMessage()
        {
            // Another user of the power source fills its memory while the program runs.
            _dialog.Schedules.Insert(2, new ScheduleInformation(5, 6));
            // With 5-6 and 8-9 added, every number from 1 to 9 is used: 1, 2-4, 5-6, 7, 8-9.
            _dialog.Schedules.Add(new ScheduleInformation(8, 9));
            Ui.Click(_dialog, "New");
            Assert.Equal("The schedule memory is full.", Ui.Answer(_dialog, DialogResult.OK));
            Assert.Null(_dialog.Pad);
            Assert.Equal("Schedules of Cell 1", _dialog.Text);
            Assert.False(Enabled("New"));
        }
    }
}
