/*
 * Shows the active weld system in a small status strip at the top right of a dialog, and is the
 * base for the integrated power source dialogs. The constructor creates a process object, loads
 * the strings and images and the pens and brushes, builds the strip, and then subscribes to the
 * process's active-weld-system change event. When that event fires, the strip is repainted and
 * subclasses are told through OnActiveWeldSystemChanged. Activate and Deactivate add and remove
 * that subscription. Each paint re-measures the contents and resizes the strip so its right edge
 * stays at x = 640.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.AW.Diagnostics;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
	// IntegratedPowerSourceBaseDialog -----------------------------------------------------------------------------------------------

	/// <summary>
	/// This is the base class for all dialogs in the integrated power source.
	/// </summary>
	public class IntegratedPowerSourceBaseDialog : DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog, ITacActivation
	{
		/// <summary>
		/// Subclasses reach this through BaseResourceManager, and it also supplies the strip's
		/// captions.
		/// </summary>
		private TpsResourceManager _tpsResMan = null;
		/// <summary>
		/// Supplies the active weld system that the strip paints from.
		/// </summary>
		private Process _process = null;
		/// <summary>
		/// Whether the strip is attached to the dialog, not its Visible flag, is what
		/// SystemInfoVisible reports and changes.
		/// </summary>
		private TpsControl _systemInfoControl = null;
		private Image _robotImage = null;
		private Image _connectedImage = null;
		private Image _disconnectedImage = null;
		private Pen _borderPen = null;
		private Brush _grayBrush = null;
		private Brush _redBrush = null;
		private Brush _blackBrush = null;
		
		public IntegratedPowerSourceBaseDialog()
		{
			try
			{
				// The process, images and brushes must exist before the strip is built, because
				// its Paint handler uses all of them.
				_process						= new Process();

				_tpsResMan						= new TpsResourceManager("DRAVEVIO.Robotics.AW.PowerSources.Arcitec.Resources.strings", DRAVEVIO.Robotics.Taf.Base.TafAssembly.Load("AtecTexts.dll"));
				_robotImage						= _tpsResMan.GetImage("ArcitecIRB.gif");
				_connectedImage					= _tpsResMan.GetImage("ArcitecWUActive.gif");
				_disconnectedImage				= _tpsResMan.GetImage("ArcitecWUDisabled.gif");

				_borderPen						= new Pen(Color.Black);
				_grayBrush						= new SolidBrush(Color.DarkGray);
				_redBrush						= new SolidBrush(Color.Red);
				_blackBrush						= new SolidBrush(Color.Black);

				// The strip must exist before subscribing, since the change handler invalidates
				// it.
				InitializeComponent();			
				_process.ActiveWeldSystemChanged+= new WeldSystemEventHandler(_processSystem_ActiveWeldSystemChanged);
			}
			catch (Exception e)
			{
				// The error is logged and then rethrown, so construction still fails.
				Debug.WriteLine(e, this, "ctor()");
				throw e;
			}
		}

		protected TpsResourceManager BaseResourceManager
		{
			get
			{
				return this._tpsResMan;
			}
		}

		protected bool SystemInfoVisible
		{
			get
			{
				return (_systemInfoControl.Parent != null);
			}
			set
			{
				if (value)
				{
					_systemInfoControl.Parent			= this;
				}
				else
				{
					_systemInfoControl.Parent			= null;
				}
				// Repaints the dialog so the area the strip covered or uncovered is redrawn.
				Invalidate();
			}
		}

		protected DRAVEVIO.Robotics.AW.PowerSources.WeldSystem ActiveWeldSystem
		{
			get
			{
				return _process.ActiveWeldSystem;
			}
		}

		private void InitializeComponent()
		{
			_systemInfoControl							= new TpsControl();
			_systemInfoControl.Parent					= this;
			_systemInfoControl.Bounds					= new System.Drawing.Rectangle(300, 0, 340, 24);
			_systemInfoControl.BackColor				= System.Drawing.Color.White;		
			_systemInfoControl.Paint					+= new PaintEventHandler(systemInfoControl_Paint);
			_systemInfoControl.BringToFront();
		}

		/// <summary>
		/// Called after the strip has been invalidated; it does nothing unless a subclass overrides
		/// it.
		/// </summary>
		protected virtual void OnActiveWeldSystemChanged(object sender, WeldSystemEventArgs we)
		{
		}

		#region Overrides

		protected override void OnParentChanged(System.EventArgs e)
		{
			base.OnParentChanged(e);
			if (Parent != null)
			{
				// Repaints the strip as soon as the dialog is placed on a parent, so it shows the
				// current system.
				_systemInfoControl.Invalidate();
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			// The strip field is null after Dispose, so this check keeps a late Refresh from
			// touching it.
			if (Parent != null && _systemInfoControl != null)
			{
				_systemInfoControl.Invalidate();
			}
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (this._systemInfoControl != null)
					{
						this._systemInfoControl.Dispose();
						this._systemInfoControl = null;
					}

					if (_borderPen != null)
					{
						_borderPen.Dispose();
						_borderPen = null;
					}

					if (_grayBrush != null)
					{
						_grayBrush.Dispose();
						_grayBrush = null;
					}

					if (_redBrush != null)
					{
						_redBrush.Dispose();
						_redBrush = null;
					}

					if (_blackBrush != null)
					{
						_blackBrush.Dispose();
						_blackBrush = null;
					}
				}

				// The process is unsubscribed and disposed even when disposing is false, unlike
				// the managed controls and brushes above.
				if (_process != null)
				{
					_process.ActiveWeldSystemChanged -= new WeldSystemEventHandler(_processSystem_ActiveWeldSystemChanged);
					_process.Dispose();
					_process = null;
				}
				base.Dispose(disposing);
			}
		}
		#endregion

		#endregion Overrides

		private void systemInfoControl_Paint(object sender, System.Windows.Forms.PaintEventArgs pe)
		{
			try
			{
				// Any exception while painting is logged and swallowed, so a failure leaves the
				// strip partly drawn rather than crashing the dialog.
				WeldSystemDefinition wsd		= _process.ActiveWeldSystem.Definition;

				// Is connection up against IODevice
				bool connected					= wsd.IoUnitName != "";

				// Is no robot selected, or incorrect system no
				bool unknownRobot				= wsd.SystemNo < 1 || wsd.SystemNo > 3 || wsd.MechUnit == "";
				
				// Is system running
				bool active						= _process.ActiveWeldSystem.IoState == IOState.Connected;
			
				Graphics gfx					= pe.Graphics;
				Font ft							= DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font9b;
				Brush br;
				Image img;
				string txt;

				// Get WeldSystem name
				string mu						= wsd.MechUnit;
				string sn						= wsd.SystemName;
				// Falls back to the system number as the name, for example SystemNo 2 with an
				// empty name gives "2". Numbers outside 1..3 leave the name empty.
				if (sn == string.Empty && wsd.SystemNo >= 1 && wsd.SystemNo <= 3)
				{
					sn							= wsd.SystemNo.ToString();
				}

				// The checks run in this order: an unknown robot gives red text, then an I/O unit
				// name gives black text with an image chosen by IoState, and otherwise the text is
				// gray.
				if (unknownRobot) 
				{
					img							= _disconnectedImage;
					txt							= _tpsResMan.GetString("ARCITEC_TXT_CAPTION_UNKNOWN_WELD_SYSTEM");
					br							= _redBrush;
				}
				else if(connected) 
				{
					img							= active ? _connectedImage : _disconnectedImage;
					txt							= wsd.IoUnitName;
					br							= _blackBrush;
				}
				else
				{
					img							= _disconnectedImage;
					txt							= _tpsResMan.GetString("ARCITEC_TXT_CAPTION_UNKNOWN_WELD_UNIT");
					br							= _grayBrush;
				}

				SizeF sizText					= gfx.MeasureString(txt, ft);
				SizeF sizMu						= gfx.MeasureString(mu, ft);
				SizeF sizSn						= gfx.MeasureString(sn, ft);

				// For example, text 60 px wide gives txtW 65, a 24 px image, a number 8 px wide
				// gives snW 11, and an empty mu gives muW 0 and muW2 2. That makes totW 104, so
				// the strip moves to Left 536.
				int txtW						= ((int) sizText.Width) + 5;
				int imgW						= img.Width;
				int snW							= ((int) sizSn.Width) + 3;
				int muW							= mu == string.Empty ? 0 : _robotImage.Width;
				int muW2						= mu == string.Empty ? 2 : ((int) sizMu.Width) + 2;
				int totW						= txtW + imgW + snW + muW + muW2 + 2;
				int x							= 4;

				// The strip is right-aligned on a 640 px wide area by resizing it from inside its
				// own Paint.
				_systemInfoControl.Left			= 640 - totW;
				_systemInfoControl.Width		= totW;

				// Draw border
				pe.Graphics.DrawLine(_borderPen, 0,0,0, _systemInfoControl.Height - 1);
				
				// Draw connect text
				gfx.DrawString(txt, ft, br, 4, 4);
				x								+= txtW;
				gfx.DrawImage(img, x, 0);
				// The image is stepped back 2 px, so the system number overlaps its right edge
				// slightly.
				x								+= imgW - 2;
				gfx.DrawString(sn, ft, _blackBrush, x, 4);
				x								+= snW;

				// Draw mechunit
				if (mu != string.Empty)
				{
					gfx.DrawImage(_robotImage, x, 0);
					x							+= muW;
					gfx.DrawString(mu, ft, _blackBrush, x, 4);
					x							+= muW2;
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e, this, "systemInfoControl_Paint");
			}
		}

		private void _processSystem_ActiveWeldSystemChanged(object sender, WeldSystemEventArgs we) 
		{																 
			// The strip is repainted first, then subclasses get the same sender and arguments.
			_systemInfoControl.Invalidate();
			OnActiveWeldSystemChanged(sender, we);
		}

		#region ITacActivation

		public virtual void Activate()
		{
			if (_process != null)
			{
				// Removing before adding keeps exactly one subscription, even if Activate is
				// called again or after the constructor has already subscribed.
				_process.ActiveWeldSystemChanged -= new WeldSystemEventHandler(_processSystem_ActiveWeldSystemChanged);
				_process.ActiveWeldSystemChanged += new WeldSystemEventHandler(_processSystem_ActiveWeldSystemChanged);
			}
		}

		public virtual void Deactivate()
		{
			if (_process != null)
			{
				// The strip stops following weld system changes until Activate is called again.
				_process.ActiveWeldSystemChanged -= new WeldSystemEventHandler(_processSystem_ActiveWeldSystemChanged);
			}
		}
		#endregion ITacActivation
	}
}
