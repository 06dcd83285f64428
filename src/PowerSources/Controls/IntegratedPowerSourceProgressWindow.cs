using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
	/// <summary>
	/// A form to display when the arc is running
	/// </summary>
	public class IntegratedPowerSourceProgressWindow : IntegratedPowerSourceBaseDialog
	{
		private Label _messageLabel;
		private ProgressBar _progressBar;
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public IntegratedPowerSourceProgressWindow()
		{
			InitializeComponent();
		}

		#region Public Properties

		/// <summary>
		/// Get/Set the message the user should read
		/// </summary>
		public string Message
		{
			get
			{
				return _messageLabel.Text;
			}
			set
			{
				_messageLabel.Text = value;
			}
		}

		/// <summary>
		/// Get/Set the maximum bound
		/// </summary>
		public int Maximum
		{
			get
			{
				return _progressBar.Maximum;
			}
			set
			{
				// The values pass straight through to ProgressBar. Setting Value outside
				// Minimum..Maximum throws.
				_progressBar.Maximum = value;
			}
		}

		/// <summary>
		/// Get/Set the minimum bound
		/// </summary>
		public int Minimum
		{
			get
			{
				return _progressBar.Minimum;
			}
			set
			{
				_progressBar.Minimum = value;
			}
		}

		/// <summary>
		/// Get/Set the value
		/// </summary>
		public int Value
		{
			get
			{
				return _progressBar.Value;
			}
			set
			{
				_progressBar.Value = value;
			}
		}
		#endregion Public Properties

		/// <summary>Sets up the IntegratedPowerSourceProgressWindow component.</summary>
		private void InitializeComponent() 
		{
			_messageLabel					= new Label();
			_progressBar					= new ProgressBar();
			_messageLabel.Parent			= MainPanel;
			_progressBar.Parent				= MainPanel;
			_messageLabel.Bounds			= new System.Drawing.Rectangle(100, 100, 440, 60);
			_messageLabel.Font				= DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
			_messageLabel.TextAlign			= System.Drawing.ContentAlignment.TopCenter;
			_progressBar.Bounds				= new System.Drawing.Rectangle(100, 250, 440, 20);
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (_messageLabel != null)
					{
						_messageLabel.Dispose();
						_messageLabel = null;
					}
					if (_progressBar != null)
					{
						_progressBar.Dispose();
						_progressBar = null;
					}
				}
				base.Dispose (disposing);
			}
		}
		#endregion
	}
}
