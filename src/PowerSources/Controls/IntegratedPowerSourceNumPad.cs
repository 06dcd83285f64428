/*
 * Shows a panel docked to the right edge of a 640 px area, holding a text box filled by an
 * integer-only number pad and OK and Cancel buttons. ShowMe attaches the panel to a parent and
 * focuses the box. A button click records DialogResult, raises Closing, and, unless Closing is
 * cancelled, CloseMe detaches the panel and raises Closed. Callers read Target and DialogResult
 * after Closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
	/// <summary>
	/// Summary description for IntegratedPowerSourceNumPad.
	/// </summary>
	public class IntegratedPowerSourceNumPad : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
	{
		/// <summary>
		/// Raised on every button click before hiding. Setting Cancel keeps the panel shown, but
		/// DialogResult has already been updated.
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Closing;
		/// <summary>
		/// Hides the base Closed event and is raised only by CloseMe, when it actually detaches the
		/// panel.
		/// </summary>
		public new event System.EventHandler Closed;

		private System.Windows.Forms.Label _headerLabel = null;
		private System.Windows.Forms.TextBox _targetTextBox = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.NumPad _numPad = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _okButton = null;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _cancelButton = null;
		/// <summary>
		/// Stays DialogResult.None until a button is clicked.
		/// </summary>
		private System.Windows.Forms.DialogResult _result;
		private Pen _borderPen = null;

		public TextBox Target
		{
			get
			{
				return _targetTextBox;
			}
		}

		public System.Windows.Forms.DialogResult DialogResult
		{
			get
			{
				return _result;
			}
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		public IntegratedPowerSourceNumPad()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The panel width is the pad width plus two 10 px margins, so a 200 px pad gives a 220 px
		/// panel at x = 420. The buttons sit at y = 390 - 10 - 33 = 347.
		/// </summary>
		private void InitializeComponent()
		{
			_headerLabel			= new System.Windows.Forms.Label();
			_targetTextBox			= new System.Windows.Forms.TextBox();
			_numPad					= new DRAVEVIO.Robotics.Tps.Windows.Forms.NumPad();
			_okButton				= new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			_cancelButton			= new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();

			DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager tpsResMan	
									= new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager("DRAVEVIO.Robotics.AW.PowerSources.Arcitec.Resources.strings", DRAVEVIO.Robotics.Taf.Base.TafAssembly.Load("AtecTexts.dll"));

			_targetTextBox.Parent	= this;
			_numPad.Parent			= this;
			_okButton.Parent		= this;
			_cancelButton.Parent	= this;

			int m					= 10;
			int w					= _numPad.Width + 2 * m;
			
			// "Dock" this control
			Bounds					= new System.Drawing.Rectangle(640 - w, 0, w, 390);

			_headerLabel.Bounds		= new Rectangle(2, 2, w-4, 10);
			_headerLabel.Font		= DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font8;

			_targetTextBox.Bounds	= new System.Drawing.Rectangle(m, m, _numPad.Width, 30); 
			_targetTextBox.Font		= DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;

			_numPad.Location		= new Point(m, _targetTextBox.Bottom + 10);
			_numPad.EnablePoint		= false;
			_numPad.EnableSign		= false;
			_numPad.ExponentFormatButton = false;
			_numPad.Target			= this._targetTextBox;

			// Align buttons to bottom and number pad.
			int widBtn				= 85;
			int heiBtn				= 33;
			int yBtn				= Height - m - heiBtn;
			_okButton.Text			= tpsResMan.GetString("ARCITEC_TXT_BTN_OK");
			_okButton.Bounds		= new Rectangle(m, yBtn,
				widBtn, heiBtn);
			_okButton.Font			= DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
			_okButton.Click			+= new EventHandler(this.Button_Click);

			_cancelButton.Text		= tpsResMan.GetString("ARCITEC_TXT_BTN_CANCEL");
			_cancelButton.Bounds	= new Rectangle(w - widBtn - m, yBtn,
				widBtn, heiBtn);
			_cancelButton.Font		= DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
			_cancelButton.Click		+= new EventHandler(this.Button_Click);

			_borderPen				= new Pen(Color.Black);
		}

		#region Overrides

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);
			e.Graphics.DrawRectangle(_borderPen, 1, 0, Width - 4, Height - 1);
		}
		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (_headerLabel != null)
					{
						_headerLabel.Dispose();
						_headerLabel = null;
					}
					if (_targetTextBox != null)
					{
						_targetTextBox.Dispose();
						_targetTextBox = null;
					}
					if (_numPad != null)
					{
						_numPad.Dispose();
						_numPad = null;
					}
					if (_okButton != null)
					{
						_okButton.Dispose();
						_okButton = null;
					}
					if (_cancelButton != null)
					{
						_cancelButton.Dispose();
						_cancelButton = null;
					}
				}
				// The pen is released even when disposing is false.
				if (_borderPen != null)
				{
					_borderPen.Dispose();
					_borderPen = null;
				}
				base.Dispose (disposing);
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Show a numpad on a parent.
		/// </summary>
		public void ShowMe(Control newParent)
		{
			this.Parent = newParent;
			_targetTextBox.Focus();
			BringToFront();
		}

		/// <summary>
		/// Shutdown a form
		/// </summary>
		public void CloseMe()
		{
			// The Parent check makes a second call do nothing, so Closed fires once per ShowMe.
			if (Parent != null)
			{
				// Need to deattach parent ( cannot do this inside the event)
				this.Parent = null;
				// Fire Closed event
				if (Closed != null) 
					Closed(this, new System.EventArgs());
			}
		}

		/// <summary>
		/// Button to catch events
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			if (sender == _okButton)
			{
				_result = System.Windows.Forms.DialogResult.OK;
			}
			else
			{
				// Any sender other than the OK button counts as Cancel.
				_result = System.Windows.Forms.DialogResult.Cancel;
			}

			// Fire Closing event
			if (Closing != null)
			{
				System.ComponentModel.CancelEventArgs ce = new CancelEventArgs(false);
				Closing(this, ce);
				if (ce.Cancel)
					return;
			}
			// Hide numpad
			CloseMe();
		}
	}
}
