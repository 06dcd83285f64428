// Stand-in for the teach pendant's UI framework, on Windows Forms: controls, the master dialog
// with its menu bar, the number pad, the list view and the message box. Not the maker's framework.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
  public class TpsControl : Control { }

  public static class TpsFont
  {
    public static readonly Font Font8 = new Font(FontFamily.GenericSansSerif, 8f);
    public static readonly Font Font9b = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);
    public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
    public static readonly Font Font14 = new Font(FontFamily.GenericSansSerif, 14f);
  }

  public class Button : System.Windows.Forms.Button { }

  /// <summary>A menu item shows as a button on the dialog's bottom bar.</summary>
  public class MenuItem : Button
  {
    public MenuItem()
    {
      Size = new Size(100, 36);
    }
  }

  public class MainMenu : FlowLayoutPanel
  {
    public ControlCollection MenuItems { get { return Controls; } }
  }

  /// <summary>
  /// A dialog with its title on top, a main panel, and a bottom bar with the menu's items and the
  /// action item; the action item closes the dialog by taking it off its parent.
  /// </summary>
  public class GTPUMasterDialog : TpsControl
  {
    private readonly Label _title = new Label { Dock = DockStyle.Top, Height = 24, Font = TpsFont.Font12b };
    private readonly Panel _bar = new Panel { Dock = DockStyle.Bottom, Height = 40 };
    private MainMenu _menu;
    private bool _actionItemEnabled;

    public readonly Panel MainPanel = new Panel { Dock = DockStyle.Fill };
    public readonly MenuItem ActionItem = new MenuItem { Dock = DockStyle.Right, Visible = false };

    public GTPUMasterDialog()
    {
      Dock = DockStyle.Fill;
      MainPanel.Parent = this;
      _title.Parent = this;
      _bar.Parent = this;
      ActionItem.Parent = _bar;
      ActionItem.Click += delegate { Parent = null; };
    }

    public MainMenu Menu
    {
      get { return _menu; }
      set
      {
        if (_menu != null) _menu.Parent = null;
        _menu = value;
        if (_menu == null) return;
        _menu.Dock = DockStyle.Fill;
        _menu.Parent = _bar;
        _menu.BringToFront();
      }
    }

    public bool ActionItemEnabled
    {
      get { return _actionItemEnabled; }
      set { _actionItemEnabled = value; ActionItem.Visible = value; }
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      _title.Text = Text;
    }
  }

  /// <summary>Keys that type into Target, replacing its selection.</summary>
  public class NumPad : TpsControl
  {
    private readonly Button _point, _sign, _exponent;

    public TextBox Target { get; set; }

    public NumPad()
    {
      string[] keys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", ".", "-", "E", "<" };
      Button[] buttons = new Button[keys.Length];
      for (int i = 0; i < keys.Length; i++)
      {
        buttons[i] = new Button { Text = keys[i], Bounds = new Rectangle(i % 3 * 60, i / 3 * 50, 58, 48), Parent = this };
        buttons[i].Click += Key_Click;
      }
      _point = buttons[10];
      _sign = buttons[11];
      _exponent = buttons[12];
      Size = new Size(178, 248);
    }

    public bool EnablePoint { get { return _point.Enabled; } set { _point.Enabled = value; } }
    public bool EnableSign { get { return _sign.Enabled; } set { _sign.Enabled = value; } }
    public bool ExponentFormatButton { get { return _exponent.Visible; } set { _exponent.Visible = value; } }

    private void Key_Click(object sender, EventArgs e)
    {
      if (Target == null) return;
      string key = ((Button)sender).Text;
      if (key != "<")
        Target.SelectedText = key;
      else if (Target.SelectionLength > 0)
        Target.SelectedText = "";
      else if (Target.SelectionStart > 0)
        Target.Text = Target.Text.Remove(Target.SelectionStart - 1, 1);
    }
  }

  public class ListViewItem : System.Windows.Forms.ListViewItem
  {
    public ListViewItem(string text) : base(text) { }
  }

  /// <summary>A single-selection list; a tap selects the tapped item and then raises ItemActivate.</summary>
  public class ListView : System.Windows.Forms.ListView
  {
    public ListView()
    {
      MultiSelect = false;
    }

    public bool SelectionEnabledOverScrollbuttons { get; set; }

    /// <summary>Any view is laid out as a list, whose items take the width of the widest text.</summary>
    public new View View { get { return base.View; } set { base.View = View.List; } }

    public bool ShowSelection { get { return !HideSelection; } set { HideSelection = !value; } }

    public int SelectedIndex
    {
      get
      {
        foreach (System.Windows.Forms.ListViewItem item in Items)
          if (item.Selected) return item.Index;
        return -1;
      }
      set
      {
        foreach (System.Windows.Forms.ListViewItem item in Items)
          item.Selected = item.Index == value;
      }
    }

    public ListViewItem SelectedItem { get { return SelectedIndex >= 0 ? (ListViewItem)Items[SelectedIndex] : null; } }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      System.Windows.Forms.ListViewItem item = GetItemAt(e.X, e.Y);
      if (item == null) return;
      SelectedIndex = item.Index;
      OnItemActivate(EventArgs.Empty);
    }
  }

  public class MessageBoxEventArgs : EventArgs
  {
    public readonly DialogResult DialogResult;

    public MessageBoxEventArgs(DialogResult dialogResult) { DialogResult = dialogResult; }
  }

  public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

  /// <summary>A small non-modal box over its parent with one button per answer.</summary>
  public class GTPUMessageBox : TpsControl
  {
    private GTPUMessageBox() { }

    public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
    {
      DialogResult[] answers;
      switch (buttons)
      {
        case MessageBoxButtons.OKCancel: answers = new[] { DialogResult.OK, DialogResult.Cancel }; break;
        case MessageBoxButtons.YesNo: answers = new[] { DialogResult.Yes, DialogResult.No }; break;
        case MessageBoxButtons.YesNoCancel: answers = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
        case MessageBoxButtons.RetryCancel: answers = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
        case MessageBoxButtons.AbortRetryIgnore: answers = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
        default: answers = new[] { DialogResult.OK }; break;
      }
      GTPUMessageBox box = new GTPUMessageBox { Bounds = new Rectangle(120, 100, 400, 160), BackColor = Color.LightYellow, Text = text };
      new Label { Text = caption, Bounds = new Rectangle(5, 5, 390, 20), Font = TpsFont.Font9b, Parent = box };
      new Label { Text = text, Bounds = new Rectangle(5, 30, 390, 70), Parent = box };
      for (int i = 0; i < answers.Length; i++)
      {
        DialogResult answer = answers[i];
        Button button = new Button { Text = answer.ToString(), Bounds = new Rectangle(5 + i * 100, 115, 90, 36), Parent = box };
        button.Click += delegate
        {
          box.Parent = null;
          box.Dispose();
          if (handler != null) handler(box, new MessageBoxEventArgs(answer));
        };
      }
      box.Parent = parent;
      box.BringToFront();
    }
  }
}
