/*
 * Shows numbered schedules as a grid of list items and lets the user create, duplicate, delete and
 * edit them through menu items and a numeric keypad; the storage work is done in virtual hooks
 * that only return true in this class. New or Duplicate sets _inputMode and opens the keypad,
 * whose Closing handler checks the number, calls the matching hook, refreshes the list and returns
 * to NoInput. UpdateUserActionControls recomputes every control from _inputMode, the selection and
 * the last displayed list. While the dialog has a parent, a stop in RAPID execution refreshes the
 * list, except while the editor is open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

using DRAVEVIO.Robotics.AW.Diagnostics;
using DRAVEVIO.Robotics.AW.Devices;
using DRAVEVIO.Robotics.AW.PowerSources;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Taf;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

using DRAVEVIO.Robotics.Controllers.FileSystemDomain;

using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
  #region class NumberSheetDialog
  public class NumberSheetDialog : IntegratedPowerSourceBaseDialog
  {
    private Controller _controller;
    /// <summary>
    /// NoInput means the keypad is hidden; New and Duplicate record which menu item opened it, so
    /// the keypad's OK path knows whether to create or copy.
    /// </summary>
    private enum InputMode { NoInput, New, Duplicate }
    private InputMode _inputMode;

    private Process _process;

    private IntegratedPowerSourceNumPad _numPad;

    private MenuItem _newMenuItem;
    private MenuItem _deleteMenuItem;
    private MenuItem _duplicateMenuItem;
    private MenuItem _editMenuItem;

    private ListView _schedulesListView;

    /// <summary>
    /// Set only by DisplaySchedules; GetFirstEmptySchedule and UpdateUserActionControls read it
    /// without a null check, so DisplaySchedules must run before them.
    /// </summary>
    private ScheduleInformationList _lastReadExistingSchedulesList;

    /// <summary>
    /// Index of the last selected item; activating that same index opens the editor. -1 means
    /// nothing is selected.
    /// </summary>
    private int _oldSelectedIndex;

    /// <summary>
    /// Result of the last UpdateSchedules call; false disables every editing control and the list.
    /// </summary>
    private bool _communicationEnabled;
    private int _minScheduleNumber;
    private int _maxScheduleNumber;
    public int MinScheduleNumber
    {
      get { return _minScheduleNumber; }
      set { _minScheduleNumber = value; }
    }
    public int MaxScheduleNumber
    {
      get { return _maxScheduleNumber; }
      set { _maxScheduleNumber = value; }
    }
    public int MaxSchedulesCount
    {
      // Size of the inclusive range; Min 1 and Max 99 give 99 numbers.
      get { return MaxScheduleNumber - MinScheduleNumber + 1; }
    }
    private ScheduleInformation SelectedScheduleInformation
    {
      get
      {
        return _schedulesListView.SelectedItem != null ?
          _schedulesListView.SelectedItem.Tag as ScheduleInformation : null;
      }
    }

    public NumberSheetDialog()
      : base()
    {
      _process = new Process();
      _controller = new Controller();
      
      InitializeComponent();

      _inputMode = InputMode.NoInput;
      _oldSelectedIndex = -1;
    }

    private void InitializeComponent()
    {
      _numPad = new IntegratedPowerSourceNumPad();

      _newMenuItem = new MenuItem();
      _deleteMenuItem = new MenuItem();
      _duplicateMenuItem = new MenuItem();
      _editMenuItem = new MenuItem();

      _schedulesListView = new ListView { Parent = MainPanel };

      // Form
      MainMenu mainMenu = new MainMenu();
      Menu = mainMenu;
      mainMenu.MenuItems.Add(_newMenuItem);
      mainMenu.MenuItems.Add(_deleteMenuItem);
      mainMenu.MenuItems.Add(_duplicateMenuItem);
      mainMenu.MenuItems.Add(_editMenuItem);
      ActionItemEnabled = true;
      ActionItem.Text = BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_CLOSE");

      // _numPad
      _numPad.Closing += new CancelEventHandler(numPad_Closing);

      // _schedulesListView
      _schedulesListView.SuspendLayout();
      _schedulesListView.Bounds = new Rectangle(-1, -1, 642, 324);
      _schedulesListView.SelectionEnabledOverScrollbuttons = true;
      _schedulesListView.ShowSelection = true;
      _schedulesListView.Scrollable = false;
      for (int i = 0; i < 10; i++)
        _schedulesListView.Columns.Add("Column", 60, HorizontalAlignment.Center);
      _schedulesListView.View = System.Windows.Forms.View.SmallIcon;
      _schedulesListView.ResumeLayout();
      _schedulesListView.ItemActivate += new EventHandler(schedulesListView_ItemActivate);

      // _newMenuItem
      _newMenuItem.Text = BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_NEW");
      _newMenuItem.Click += new EventHandler(New_Click);

      // _deleteMenuItem
      _deleteMenuItem.Text = BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_DELETE");
      _deleteMenuItem.Click += new EventHandler(Delete_Click);

      // _duplicateMenuItem
      _duplicateMenuItem.Text = BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_DUPLICATE");
      _duplicateMenuItem.Click += new EventHandler(Duplicate_Click);

      // _editMenuItem
      _editMenuItem.Text = BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_EDIT");
      _editMenuItem.Click += new EventHandler(Edit_Click);
    }

    private void UpdateAvailableSchedules()
    {
      _communicationEnabled = UpdateSchedules();
    }

    // Code for updating schedule positions in Scheduling.
    protected virtual bool UpdateSchedules()
    {
      return true;
    }

    protected void DisplaySchedules(ScheduleInformationList existingSchedules)
    {
      _lastReadExistingSchedulesList = existingSchedules;
      ListViewItem item;
      // Captured before Items.Clear, which drops the current selection.
      ScheduleInformation selectedSchedule = SelectedScheduleInformation;

      _schedulesListView.SuspendLayout();
      _schedulesListView.Items.Clear();
      if (existingSchedules != null && existingSchedules.Count > 0)
      {
        for (int i = 0; i < existingSchedules.Count; i++)
        {
          item = new ListViewItem(" " + existingSchedules[i].ToString());
          item.Tag = existingSchedules[i];
          _schedulesListView.Items.Add(item);
        }
      }

      // Restore the selection if possible.
      if (selectedSchedule != null)
      {
        // Looked up by start number because a refresh brings new objects; the list index equals
        // the item index since items are added in list order.
        ScheduleInformation schedule = existingSchedules.Find(selectedSchedule.StartNumber);
        if (schedule != null)
        {
          _schedulesListView.SelectedIndex = existingSchedules.IndexOf(schedule);
          _oldSelectedIndex = _schedulesListView.SelectedIndex;
        }
      }
      _schedulesListView.ResumeLayout();
      _schedulesListView.Invalidate();
    }

    /// <summary>
    /// Returns the lowest free number from MinScheduleNumber, or -1 if none is left up to
    /// MaxScheduleNumber, provided the list is ordered by StartNumber without overlaps. Until a gap
    /// is found, first equals each schedule's StartNumber, so adding its count moves just past its
    /// EndNumber. With Min 1, [1-3] and [5], first becomes 4, which is below 5, so 4 is returned;
    /// with [1-3], [4-99] and Max 99, first ends at 100 and -1 is returned.
    /// </summary>
    private int GetFirstEmptySchedule()
    {
      int first = MinScheduleNumber;
      foreach (ScheduleInformation si in _lastReadExistingSchedulesList)
      {
        if (first < si.StartNumber) { return first; }
        first += (si.EndNumber - si.StartNumber) + 1;
      }
      return first <= MaxScheduleNumber ? first : -1;
    }

    private void UpdateUserActionControls()
    {
      if (!_communicationEnabled)
      {
        // Set buttons to disabled state.
        _newMenuItem.Enabled = false;
        _deleteMenuItem.Enabled = false;
        _duplicateMenuItem.Enabled = false;
        _editMenuItem.Enabled = false;
        _schedulesListView.Enabled = false;
        // Close stays disabled only while the keypad is open.
        base.ActionItem.Enabled = (_inputMode == InputMode.NoInput);
        return;
      }

      bool hasSelection = this.SelectedScheduleInformation != null;
      bool showingNumpad = (_inputMode != InputMode.NoInput);
      _schedulesListView.Enabled = !showingNumpad;

      if (showingNumpad)
      {
        _newMenuItem.Enabled = false;
        _deleteMenuItem.Enabled = false;
        _duplicateMenuItem.Enabled = false;
        _editMenuItem.Enabled = false;
        base.ActionItem.Enabled = false;
      }
      else
      {
        // Room is counted across all numbers in all ranges through CountSchedules, not by the
        // number of list entries.
        _newMenuItem.Enabled = _lastReadExistingSchedulesList.CountSchedules < this.MaxSchedulesCount;
        _deleteMenuItem.Enabled = hasSelection;
        // Duplicate also needs room for the copy, so it depends on New's state as well as a
        // selection.
        _duplicateMenuItem.Enabled = (_newMenuItem.Enabled && hasSelection && _lastReadExistingSchedulesList.Count != 0);
        _editMenuItem.Enabled = hasSelection;
        base.ActionItem.Enabled = true;
      }
    }

    private void ShowNumPad()
    {
      int firstEmptySchedule = GetFirstEmptySchedule();

      if (firstEmptySchedule < 0)
      {
        // show error message
        GTPUMessageBox.Show(this,
                            null,
                            BaseResourceManager.GetString("ARCITEC_TXT_MSG_SCHEDULE_MEMORY_FULL"),
                            this.Text,
                            MessageBoxIcon.Asterisk,
                            MessageBoxButtons.OK);
        _inputMode = InputMode.NoInput;
        UpdateCaption();
        UpdateUserActionControls();
      }
      else
      {
        // The keypad starts with the first free number selected, so typing replaces it.
        _numPad.ShowMe(this);

        _numPad.Target.Text = firstEmptySchedule.ToString();
        _numPad.Target.SelectAll();
        _numPad.Target.Focus();

        // This simplifies to _numPad.Left, so the list ends where the keypad starts; a keypad at
        // Left 400 gives 642 - 242 = 400.
        _schedulesListView.Width = 642 - (640 - _numPad.Left + 2);
        SetListColumnsToEqualWidth();
        _schedulesListView.Refresh();
      }
    }

    private void RestoreViewAfterNumPadClose()
    {
      _inputMode = InputMode.NoInput;
      UpdateCaption();
      UpdateUserActionControls();
      // 642 is the full list width set in InitializeComponent.
      _schedulesListView.Width = 642;
      SetListColumnsToEqualWidth();
      _schedulesListView.Refresh();
    }

    private void SetListColumnsToEqualWidth()
    {
      _schedulesListView.SuspendLayout();
      // Integer division across the ten columns: 642 gives 64-pixel columns, 400 gives 40.
      int columnWidth = _schedulesListView.Width / 10;
      for (int i = 0; i < _schedulesListView.Columns.Count; i++)
      {
        _schedulesListView.Columns[i].Width = columnWidth;
      }
      _schedulesListView.ResumeLayout();
    }

    private void UpdateCaption()
    {
      // Reads Parent.Text, so this needs the dialog to have a parent.
      StringBuilder sb = new StringBuilder(
        string.Format(BaseResourceManager.GetString("ARCITEC_TXT_CAPTION_SCHEDMAN"), this.Parent.Text));
      if (_inputMode == InputMode.New)
      {
        sb.Append(" - ");
        sb.Append(BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_NEW"));
      }
      else if (_inputMode == InputMode.Duplicate)
      {
        sb.Append(" - ");
        sb.Append(BaseResourceManager.GetString("ARCITEC_TXT_MENU_BTN_DUPLICATE"));
      }
      this.Text = sb.ToString();
    }

    private void ShowEditScheduleView()
    {
      try
      {
        // Status refreshes are detached while the editor is open, and _dataModifierView_Closed
        // attaches them again. Removing with a new delegate works because delegates compare equal
        // by target and method.
        _controller.Rapid.ExecutionStatusChanged -= new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
        EditSchedule(SelectedScheduleInformation);
      }
      catch (Exception ex)
      {
        // The editor did not open, so nothing else attaches the refreshes again.
        _controller.Rapid.ExecutionStatusChanged += new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
        Debug.WriteLine(ex, this, "ShowEditScheduleView");
      }
    }

    protected virtual bool CreateSchedule(ScheduleInformation scheduleNumber)
    {
      return true;
    }
    protected virtual bool CopySchedule(ScheduleInformation fromScheduleNumber, ScheduleInformation toScheduleNumber)
    {
      return true;
    }
    protected virtual bool DeleteSchedule(ScheduleInformation scheduleNumber)
    {
      return true;
    }
    protected virtual bool EditSchedule(ScheduleInformation scheduleNumber)
    {
      return true;
    }

    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        // The keypad is released only on explicit disposal; the process and controller are
        // released on both paths, and the status handler is detached before the controller is
        // disposed.
        if (disposing && _numPad != null)
        {
          _numPad.Dispose();
          _numPad = null;
        }
        if (_process != null)
        {
          _process.Dispose();
          _process = null;
        }
        if (_controller != null)
        {
          _controller.Rapid.ExecutionStatusChanged -= new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
          _controller.Dispose();
          _controller = null;
        }
        base.Dispose(disposing);
      }
    }

    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      if (this.Parent != null)
      {
        UpdateCaption();
        // Seeds _lastReadExistingSchedulesList with an empty list so the later calls can read it
        // even if UpdateSchedules displays nothing.
        DisplaySchedules(new ScheduleInformationList());
        UpdateAvailableSchedules();
        if (_schedulesListView.Items.Count > 0)
        {
          _schedulesListView.SelectedIndex = 0;
          _oldSelectedIndex = 0;
          _schedulesListView.Refresh();
        }
        UpdateUserActionControls();
        // Attached each time a parent is set and detached when the parent is cleared.
        _controller.Rapid.ExecutionStatusChanged += new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
        Invalidate();
      }
      else if (_controller != null)
      {
        _controller.Rapid.ExecutionStatusChanged -= new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
      }
    }

    private void RapidExecutionStopped(Object sender, EventArgs e)
    {
      UpdateAvailableSchedules();
      // The first item is selected only when the refresh left nothing selected.
      if (_schedulesListView.Items.Count > 0 &&
         _schedulesListView.SelectedItem == null)
      {
        _schedulesListView.SelectedIndex = 0;
        _oldSelectedIndex = 0;
        _schedulesListView.Refresh();
      }

      UpdateUserActionControls();
    }

    void Rapid_ExecutionStatusChanged(Object sender, ExecutionStatusChangedEventArgs e)
    {
      if (e.NewStatus == ExecutionStatus.Stopped)
      {
        // BeginInvoke queues the refresh onto the dialog's UI thread instead of running it on the
        // thread that raised the event.
        BeginInvoke(new EventHandler(RapidExecutionStopped), new Object[] { this, EventArgs.Empty });
      }
    }

    private void New_Click(object sender, EventArgs e)
    {
      _inputMode = InputMode.New;
      UpdateCaption();
      UpdateUserActionControls();
      ShowNumPad();
    }

    private void Delete_Click(object sender, EventArgs e)
    {
      // The schedule is removed in DeleteMsgBox_Closing only after the user answers Yes.
      GTPUMessageBox.Show(this,                   //Parent
            new MessageBoxEventHandler(DeleteMsgBox_Closing),	//Event handler
            string.Format(BaseResourceManager.GetString("ARCITEC_TXT_MSG_CONFIRM_DELETE_SCHEDULE"), SelectedScheduleInformation.ToString()),				//Text
            this.Text,							//Caption
            MessageBoxIcon.Exclamation,                 //Icon
            MessageBoxButtons.YesNo);
    }
    private void DeleteMsgBox_Closing(object sender, MessageBoxEventArgs me)
    {
      try
      {
        if (me.DialogResult == DialogResult.Yes)
        {
          if (DeleteSchedule(SelectedScheduleInformation))
          {
            // Keeps the same index when it still exists after the refresh, else steps back one;
            // deleting index 2 of 3 items selects index 1, and deleting the only item selects
            // nothing. Setting -1 first clears any selection the refresh restored.
            int selectedIndex = _schedulesListView.SelectedIndex;
            UpdateAvailableSchedules();
            _schedulesListView.SelectedIndex = -1;
            if (selectedIndex < _schedulesListView.Items.Count)
            {
              _schedulesListView.SelectedIndex = selectedIndex;
            }
            else if ((--selectedIndex) >= 0)
            {
              _schedulesListView.SelectedIndex = selectedIndex;
            }
            else
            {
              _schedulesListView.SelectedIndex = -1;
            }
            _oldSelectedIndex = _schedulesListView.SelectedIndex;
            _schedulesListView.Refresh();
          }
          // Runs whether or not the hook succeeded, so the controls match the current list.
          UpdateUserActionControls();
        }
      }
      catch (Exception ex)
      {
        Debug.WriteLine(ex, this, "DeleteMsgBox_Closing");
      }
    }

    private void Duplicate_Click(object sender, EventArgs e)
    {
      _inputMode = InputMode.Duplicate;
      UpdateCaption();
      UpdateUserActionControls();
      ShowNumPad();
    }

    private void Edit_Click(object sender, EventArgs e)
    {
      ShowEditScheduleView();
    }

    private void schedulesListView_ItemActivate(object sender, EventArgs e)
    {
      // Activating the already selected item opens the editor; activating another item only
      // records the new selection.
      if (_schedulesListView.SelectedIndex == _oldSelectedIndex)
      {
        ShowEditScheduleView();
      }
      else
      {
        _oldSelectedIndex = _schedulesListView.SelectedIndex;
        if (_inputMode == InputMode.Duplicate)
        {
          UpdateCaption();
        }
        UpdateUserActionControls();
      }
    }

    private void numPad_Closing(object sender, CancelEventArgs ce)
    {
      if (_numPad.DialogResult == DialogResult.OK)
      {
        ScheduleInformation newScheduleNumber = null;

        try
        {
          // Int32.Parse throws on empty or non-numeric text; that or an out-of-range number sets
          // ce.Cancel, which keeps the keypad open with its text selected for correction.
          int newStartScheduleNumber = Int32.Parse(_numPad.Target.Text);
          newScheduleNumber = new ScheduleInformation(newStartScheduleNumber);

          if (newStartScheduleNumber < MinScheduleNumber ||
              newStartScheduleNumber > MaxScheduleNumber)
          {
            _numPad.Target.SelectAll();
            _numPad.Target.Focus();

            // show error
            GTPUMessageBox.Show(this,
                                null,
                                BaseResourceManager.GetString("ARCITEC_TXT_MSG_SCHEDULE_NUMBER_OUTSIDE_LIMIT"),
                                this.Text,
                                MessageBoxIcon.Stop,
                                MessageBoxButtons.OK);
            ce.Cancel = true;
            return;
          }
        }
        catch (Exception ex)
        {
          DRAVEVIO.Robotics.Tps.Resources.ExceptionHandler.TraceHandledSystemExceptions(this,
              "ArcitecViewSchedMan::numPad_Closing", ex, " #1");
          _numPad.Target.SelectAll();
          _numPad.Target.Focus();
          GTPUMessageBox.Show(this,
                              null,
                              BaseResourceManager.GetString("ARCITEC_TXT_MSG_INVALID_SCHEDULE_NUMBER"),
                              this.Text,
                              MessageBoxIcon.Stop,
                              MessageBoxButtons.OK);

          ce.Cancel = true;
          return;
        }

        // A mode other than New or Duplicate calls no hook and counts as done.
        bool done = true;
        if (_inputMode == InputMode.New)
        {
          done = CreateSchedule(newScheduleNumber);
        }
        else if (_inputMode == InputMode.Duplicate)
        {
          done = CopySchedule(SelectedScheduleInformation, newScheduleNumber);
        }

        if (done)
        {
          UpdateAvailableSchedules();
          _schedulesListView.SelectedIndex = -1;
          // Selects the item whose range contains the new number; if none matches, nothing stays
          // selected.
          foreach (ListViewItem item in _schedulesListView.Items)
          {
            if ((item.Tag as ScheduleInformation).Contains(newScheduleNumber.StartNumber))
            {
              _schedulesListView.SelectedIndex = _schedulesListView.Items.IndexOf(item);
              break;
            }
    
          }
          _oldSelectedIndex = _schedulesListView.SelectedIndex;
        }
        RestoreViewAfterNumPadClose();
      }
      else
      {
        RestoreViewAfterNumPadClose();
      }
    }

    /// <summary>
    /// Pairs with ShowEditScheduleView: it attaches the status refresh again and reloads the list
    /// after the editor closes.
    /// </summary>
    protected void _dataModifierView_Closed(object sender, EventArgs e)
    {
      _controller.Rapid.ExecutionStatusChanged += new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
      UpdateAvailableSchedules();
      UpdateUserActionControls();
    }

  }
  #endregion  // class NumberSheetDialog

}
