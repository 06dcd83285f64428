// Stand-in for the teach pendant's picture button control. Not the maker's framework.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
  /// <summary>A button of its UpImage's size that draws UpImage, and DownImage while it is pressed.</summary>
  public class TpsCtrlPicButtonEx : System.Windows.Forms.Button
  {
    private Image _upImage, _downImage;
    private bool _down;

    public Image UpImage
    {
      get { return _upImage; }
      set
      {
        _upImage = value;
        if (value != null) Size = value.Size;
        Invalidate();
      }
    }
    public Image DownImage { get { return _downImage; } set { _downImage = value; Invalidate(); } }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      _down = true;
      Invalidate();
      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      _down = false;
      Invalidate();
      base.OnMouseUp(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      e.Graphics.Clear(BackColor);
      Image image = _down && _downImage != null ? _downImage : _upImage;
      if (image != null)
        e.Graphics.DrawImage(image, 0, 0);
    }
  }
}
