using System.Windows.Forms;
using System.Drawing;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
	/// <summary>
	/// Summary description for IntegratedPowerSourceInfoSplash.
	/// </summary>
	public class IntegratedPowerSourceInfoSplash : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
	{
		/// <summary>
		/// Public fields read only by OnPaint. Changing them needs an Invalidate to take effect.
		/// </summary>
		public ContentAlignment TextAlign;
		public int Margin;
		public Color TextColor;

		/// <summary>
		/// Initializes a new instance of <see cref="IntegratedPowerSourceInfoSplash"/>
		/// </summary>
		public IntegratedPowerSourceInfoSplash()
		{
			InitializeComponent();
		}

		/// <summary>Sets up the IntegratedPowerSourceInfoSplash component.</summary>
		private void InitializeComponent()
		{
			this.Visible = false;
			this.Bounds = new System.Drawing.Rectangle( 10, 90, 620, 200 );
			this.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font14;
			this.ForeColor = Color.Black;
			this.BackColor = Color.Yellow;

			TextColor = Color.Black;
			TextAlign = ContentAlignment.TopCenter;
			Margin = 20;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics gfx = e.Graphics;
			Pen p = new Pen( this.ForeColor );
			Brush brsh = new SolidBrush( TextColor );

			// Draw Border
			gfx.DrawRectangle( p, 0, 0, Width-1, Height-1 );
			gfx.DrawRectangle( p, 1, 1, Width-3, Height-3 );
			// Draw Text
			SizeF sizText = gfx.MeasureString( this.Text, this.Font );
			float x;
			float y;
			// Estimates how many wrapped lines the text needs so the block can be centred
			// vertically. Example: text 1500 px wide in 580 px between the margins gives 3 lines.
			int parts = (int)(sizText.Width / (Width - Margin*2) ) + 1;
			y = (Height - sizText.Height * parts)/2;

			// Use standard alignments
			if( TextAlign == ContentAlignment.TopCenter )
			{
				// Centres on the single-line width; text wider than that starts at the margin.
				x = System.Math.Max(Margin, (Width - sizText.Width)/2);
			}
			else if( TextAlign == ContentAlignment.TopRight)
			{
				x = Width - sizText.Width - Margin;
			}
			else
			{
				x = Margin;
			}

			// The pen and brush are created per paint and disposed here.
			gfx.DrawString( this.Text, this.Font, brsh, new RectangleF( x, y, Width-(Margin*2), sizText.Height*parts) );
			p.Dispose();
			brsh.Dispose();
		}

		/// <summary>
		/// Centers the control vertically and horizontally
		/// </summary>
		public void CenterForm()
		{
			// Centres within a 640 x 365 area, the screen minus its bars.
			Top = (365 - Height ) / 2;
			Left = (640 - Width ) / 2;
		}

		/// <summary>
		/// Shows a Splash on a parent.
		/// </summary>
		/// <param name="newParent"></param>
		public void ShowMe( Control newParent )
		{
			this.Parent = newParent ;
			this.Show();
			this.BringToFront();
			this.Invalidate();
		}

		/// <summary>
		/// Hides a splash.
		/// </summary>
		public void CloseMe()
		{
			// Just hide the form
			this.Parent = null;
		}
	}
}
