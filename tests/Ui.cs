using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.AW.Tests
{
    /// <summary>Drives Windows Forms as a user would: finds controls, clicks, taps and looks.</summary>
    internal static class Ui
    {
        private static Form _screen;

        /// <summary>
        /// A new window standing for the pendant's 640 x 480 screen, in place of the last test's.
        /// Under Mono and Xvfb a window shown just after others were closed is now and then left
        /// without its handle, hidden; such a window is given up and another one shown.
        /// </summary>
        public static Form Screen(string text)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                if (_screen != null)
                    _screen.Dispose();
                Pump();
                _screen = new Form { ClientSize = new Size(640, 480), Text = text, StartPosition = FormStartPosition.Manual };
                _screen.Show();
                Pump();
                if (_screen.IsHandleCreated && _screen.Visible)
                    break;
            }
            return _screen;
        }

        /// <summary>Lets the window's queued work run.</summary>
        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                T found = child as T;
                if (found != null && (match == null || match(found)))
                    return found;
                found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static System.Windows.Forms.Button ButtonOf(Control root, string text)
        {
            return Find<System.Windows.Forms.Button>(root, b => b.Text == text);
        }

        public static void Click(Control root, string text)
        {
            ButtonOf(root, text).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Answers the message box shown over root and returns its text.</summary>
        public static string Answer(Control root, DialogResult answer)
        {
            GTPUMessageBox box = Find<GTPUMessageBox>(root);
            string text = box.Text;
            Click(box, answer.ToString());
            return text;
        }

        public static void Tap(Tps.Windows.Forms.ListView list, int index)
        {
            Rectangle item = list.GetItemRect(index);
            Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, item.X + 2, item.Y + 2, 0));
        }

        /// <summary>Paints the control into a picture.</summary>
        public static Bitmap Render(Control control)
        {
            Bitmap picture = new Bitmap(control.Width, control.Height);
            using (Graphics graphics = Graphics.FromImage(picture))
            {
                graphics.Clear(Color.White);
                Call(control, "OnPaint", new PaintEventArgs(graphics, new Rectangle(0, 0, control.Width, control.Height)));
            }
            return picture;
        }

        public static int CountPixels(Bitmap picture, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = 0; x < picture.Width; x++)
                for (int y = 0; y < picture.Height; y++)
                    if (match(picture.GetPixel(x, y)))
                        count++;
            return count;
        }

        private static void Call(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }
    }
}
