using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
    /// <summary>
    /// Consists of a non-clickable image and a centered text.
    /// </summary>
    public class TpsCtrlImageLabel : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
	{
        /// <summary>
        /// Painting goes to this buffer and is copied to the screen in one step. It exists only
        /// after the first resize; until then painting is direct.
        /// </summary>
        private Image _backBufferImage;  // Back buffer image.
        private Image _controlImage;     // Background image.
        private Brush _textBrush;        // Brush used for the text.

		/// <summary>
		/// Gets or Sets the text string.
		/// </summary>
		public override string Text
		{
			get
			{
				return base.Text;
			}

			set
			{
				base.Text = value;
                Invalidate(); // Redraw the control
			}
		}

        /// <summary>
        /// Get or Set the background image.
        /// </summary>
        public Image BackgroundImage
		{
			get
			{
				return this._controlImage;
			}
			set
			{
				// No repaint is requested; the image appears on the next paint.
				this._controlImage = value;
			}
		}
		
        /// <summary>
        /// gets or sets the text color
        /// </summary>
		public override Color ForeColor 
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
                if (_textBrush != null)
                {
                    _textBrush.Dispose();
                    _textBrush = null;
                }
                // The brush follows ForeColor only through this setter; the old one is disposed
                // first.
                _textBrush = new SolidBrush(this.ForeColor);
			}
		}

		/// <summary>
		/// TpsCtrlImageLabel class constructor.
		/// </summary>
		public TpsCtrlImageLabel()
		{
			_controlImage = null;
			_textBrush = new SolidBrush(this.ForeColor); // Default is black
		}

        protected override void Dispose(bool disposing)        
        {
            if (!IsDisposed)
            {
                if (_textBrush != null)
                {
                    _textBrush.Dispose();
                    _textBrush = null;
                }
                if (_backBufferImage != null)
                {
                    _backBufferImage.Dispose();
                    _backBufferImage = null;
                }
            }

            base.Dispose (disposing);
        }

        /// <summary>
        /// Overridden event receiver. Does nothing.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Nothing to paint
        }

        /// <summary>
        /// OnPaint event receiver. Overridden to paint controls image.
        /// </summary>
        /// <param name="e">The parameters of the OnPaint event.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_backBufferImage != null)
            {
                using (Graphics g = Graphics.FromImage(_backBufferImage))
                {
                    // Clearing with BackColor stands in for the skipped background paint.
                    g.Clear(BackColor);
                    OnPaint(g);
                    e.Graphics.DrawImage(_backBufferImage, 0, 0);
                }
            }
            else
                OnPaint(e.Graphics);
        }

        /// <summary>
        /// OnPaint drawing.
        /// </summary>
        /// <param name="g">graphics to draw on.</param>
        private void OnPaint(Graphics g)
        {
            if (this.BackgroundImage != null)
                g.DrawImage(this.BackgroundImage, 0, 0);

            // Calculate the position and the size of the label text.
            SizeF textSize = g.MeasureString(this.Text, this.Font);
            // Centered: a 100 px wide control with 40 px of text puts the text at x 30.
            float textX = (Width - textSize.Width) / 2;
            float textY = (Height - textSize.Height) / 2;
            g.DrawString(this.Text, this.Font, _textBrush, textX, textY);
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize (e);

            if (_backBufferImage != null)
            {
                _backBufferImage.Dispose();
                _backBufferImage = null;
            }
            // Rebuilt at every resize to match the control size. With no width or height there is
            // no buffer, as new Bitmap would throw ArgumentException.
            if (Width > 0 && Height > 0)
                _backBufferImage = new Bitmap(Width, Height);

            Invalidate();
        }
    }
}
