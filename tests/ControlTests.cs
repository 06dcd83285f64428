/*
 * Exercises the power-source controls on a simulated pendant screen: the status strip of a
 * progress window, a number pad, an info splash, a drop-down menu and an image label. Each test
 * builds a control, parents it to a form from Ui.Screen, and drives it with clicks, message pumps
 * or direct property changes. It then checks geometry, state and rendered pixels. Pixel checks
 * count pixels that match a small colour predicate in a rendered bitmap rather than comparing
 * whole images.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.AW.PowerSources.Controls;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.AW.Tests
{
    public class StatusStripTests
    {
        /// <summary>
        /// A pixel counts as red when its red channel is above 200 and green and blue are both
        /// below 80; for example (230, 40, 40) passes and (230, 90, 40) does not.
        /// </summary>
        private static bool Red(Color c) { return c.R > 200 && c.G < 80 && c.B < 80; }

        /// <summary>
        /// A pixel counts as dark when all three channels are below 80, as with black text.
        /// </summary>
        private static bool Dark(Color c) { return c.R < 80 && c.G < 80 && c.B < 80; }

        /// <summary>
        /// Before any weld system is selected the strip draws in red. Selecting system 2 of T_ROB1
        /// must repaint it with dark ink only, change its width and leave its right edge at 640.
        /// </summary>
        [Fact]
        public void StripNamesTheActiveSystemsUnitOnceOneIsSelected()
        {
            Cell.Configure();
            Form screen = Ui.Screen("Cell 1");
            using (IntegratedPowerSourceProgressWindow window = new IntegratedPowerSourceProgressWindow { Message = "Saving schedules", Maximum = 10, Value = 4 })
            {
                window.Parent = screen;
                Ui.Pump();
                Assert.Equal(4, Ui.Find<ProgressBar>(window.MainPanel).Value);
                Assert.NotNull(Ui.Find<Label>(window.MainPanel, l => l.Text == "Saving schedules"));
                // The strip is the one child whose exact type is TpsControl; comparing GetType
                // skips children of derived types, and Single throws if there is no such child or
                // more than one.
                TpsControl strip = window.Controls.OfType<TpsControl>().Single(c => c.GetType() == typeof(TpsControl));
                int paints = 0;
                // Counting Paint events shows that the selection change itself invalidated the
                // strip, apart from the explicit renders below.
                strip.Paint += delegate { paints++; };

                Bitmap unknown = Ui.Render(strip);
                Assert.True(Ui.CountPixels(unknown, Red) > 20);
                // The width before selection is kept so the test can show that the strip resizes
                // once a unit is named.
                int unknownWidth = strip.Width;

                Cell.Select("T_ROB1", 2);
                Ui.Pump();
                Assert.True(paints > 0);
                Bitmap selected = Ui.Render(strip);
                Assert.Equal(0, Ui.CountPixels(selected, Red));
                Assert.True(Ui.CountPixels(selected, Dark) > 20);
                Assert.NotEqual(unknownWidth, strip.Width);
                Assert.Equal(640, strip.Right);
                window.Parent = null;
            }
        }
    }

    /// <summary>
    /// The Closing handler decides through the captured cancel flag whether a close goes through. A
    /// cancelled Cancel still sets the dialog result but leaves the pad on the screen, while OK
    /// with closing allowed removes it.
    /// </summary>
    public class NumPadTests
    {
        [Fact]
        public void OkAndCancelCloseThePadUnlessClosingIsCancelled()
        {
            Form screen = Ui.Screen("Cell 1");
            using (IntegratedPowerSourceNumPad pad = new IntegratedPowerSourceNumPad())
            {
                int closed = 0;
                bool cancel = true;
                pad.Closed += delegate { closed++; };
                // The lambda reads cancel each time Closing is raised, so setting the flag to
                // false later lets the next close through.
                pad.Closing += (sender, e) => e.Cancel = cancel;
                pad.ShowMe(screen);
                // A digit key writes its label into the pad's Target text box.
                Ui.Click(pad, "7");
                Assert.Equal("7", pad.Target.Text);

                Ui.Click(pad, "Cancel");
                Assert.Equal(DialogResult.Cancel, pad.DialogResult);
                Assert.Same(screen, pad.Parent);
                cancel = false;
                Ui.Click(pad, "OK");
                Assert.Equal(DialogResult.OK, pad.DialogResult);
                Assert.Null(pad.Parent);
                // Closed has been counted once in total: the cancelled close raised none, and
                // CloseMe after the accepted OK adds none.
                pad.CloseMe();
                Assert.Equal(1, closed);
            }
        }
    }

    public class InfoSplashTests
    {
        [Fact]
        public void SplashShowsOnTopCentresAndCloses()
        {
            Form screen = Ui.Screen("Cell 1");
            using (IntegratedPowerSourceInfoSplash splash = new IntegratedPowerSourceInfoSplash { Text = "Power source updated" })
            {
                // A label covering the whole 640 by 480 screen gives the splash something to sit
                // above; child index 0 is the front of the z-order in Windows Forms.
                new Label { Parent = screen, Bounds = new Rectangle(0, 0, 640, 480) };
                splash.ShowMe(screen);
                Assert.True(splash.Visible);
                Assert.Equal(0, screen.Controls.GetChildIndex(splash));
                splash.CenterForm();
                Assert.Equal(new Point(10, 82), splash.Location);
                // More than 20 pixels with low red and low blue must appear in the rendered
                // splash.
                Assert.True(Ui.CountPixels(Ui.Render(splash), c => c.R < 80 && c.B < 80) > 20);

                // A message of several lines starts each line inside the margin.
                splash.Text = string.Join(" ", Enumerable.Repeat("The power source was updated and restarted.", 6));
                Bitmap picture = Ui.Render(splash);
                // A column counts as inked when any pixel in rows 3 to 196 has a red channel below
                // 80; Enumerable.Range(3, 194) covers exactly those rows.
                Predicate<int> inked = x => Enumerable.Range(3, 194).Any(y => picture.GetPixel(x, y).R < 80);
                // Some column from 20 to 39 must hold ink, and no column from 3 to 17 may, so
                // every line of text starts at column 18 or later.
                Assert.Contains(Enumerable.Range(20, 20), inked);
                Assert.DoesNotContain(Enumerable.Range(3, 15), inked);
                splash.CloseMe();
                Assert.Null(splash.Parent);
            }
        }
    }

    public class DropDownMenuTests
    {
        /// <summary>
        /// Items are 100 by 80. Collapsed, the menu is one item high; dropped, it is as high as all
        /// items. Choosing another item moves it to the top and raises Click.
        /// </summary>
        [Fact]
        public void ClicksDropTheListAndSelectAnotherItem()
        {
            Form screen = Ui.Screen("Cell 1");
            using (TpsCtrlDropDownMenu menu = new TpsCtrlDropDownMenu())
            {
                Bitmap up = new Bitmap(100, 80), down = new Bitmap(100, 80);
                TpsCtrlDropDownMenuItem weld = new TpsCtrlDropDownMenuItem(up, down, "Weld");
                TpsCtrlDropDownMenuItem tune = new TpsCtrlDropDownMenuItem(up, down, "Tune");
                TpsCtrlDropDownMenuItem setup = new TpsCtrlDropDownMenuItem(up, down, "Setup");
                menu.AddItem(weld);
                menu.AddItem(tune);
                menu.AddItem(setup);
                menu.Parent = screen;
                int clicks = 0;
                menu.Click += delegate { clicks++; };
                // The first item added becomes the selected one.
                Assert.Same(weld, menu.SelectedItem);
                Assert.Equal(80, menu.Height);

                weld.PerformClick();
                Assert.True(menu.DroppedDown && weld.Pressed);
                // Three items of 80 each give the dropped height of 240.
                Assert.Equal(240, menu.Height);
                // Clicking the selected item again collapses the list back to 80.
                weld.PerformClick();
                Assert.Equal(80, menu.Height);

                weld.PerformClick();
                setup.PerformClick();
                Assert.Equal(2, menu.SelectedIndex);
                // After selecting setup (index 2), the selected item sits at the top at 0 and the
                // others follow in their added order at 80 and 160.
                Assert.Equal(new[] { 80, 160, 0 }, new[] { weld.Top, tune.Top, setup.Top });
                Assert.False(menu.DroppedDown);
                // Click was raised once over four item clicks: dropping and collapsing on the
                // selected item raise none, only the change to setup does.
                Assert.Equal(1, clicks);

                menu.DroppedDown = true;
                // Disabling the menu collapses a dropped list and disables the items, while the
                // selected item stays pressed.
                menu.Enabled = false;
                Assert.False(menu.DroppedDown);
                Assert.Equal(80, menu.Height);
                Assert.True(setup.Pressed && !setup.Enabled);

                // Clear drops both items and selection; after one item is added again, dropping
                // the list selects it.
                menu.Clear();
                Assert.Null(menu.SelectedItem);
                Assert.Empty(menu.Controls);
                menu.AddItem(weld);
                menu.DroppedDown = true;
                Assert.Same(weld, menu.SelectedItem);
            }
        }
    }

    public class ImageLabelTests
    {
        /// <summary>
        /// The background is a solid blue 100 by 40 image, and the text is red, so the red pixels
        /// locate the text.
        /// </summary>
        [Fact]
        public void LabelPaintsItsImageAndItsTextCentred()
        {
            Bitmap image = new Bitmap(100, 40);
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Color.Blue);
            using (TpsCtrlImageLabel label = new TpsCtrlImageLabel { BackgroundImage = image, Text = "Amps", ForeColor = Color.Red, Size = new Size(100, 40) })
            {
                Bitmap picture = Ui.Render(label);
                Assert.Equal(Color.Blue.ToArgb(), picture.GetPixel(2, 2).ToArgb());
                // The columns holding any pixel with red above 200 and blue below 80 are the
                // columns the red text covers.
                int[] xs = Enumerable.Range(0, 100).Where(x => Enumerable.Range(0, 40).Any(y => picture.GetPixel(x, y).R > 200 && picture.GetPixel(x, y).B < 80)).ToArray();
                Assert.NotEmpty(xs);
                // The midpoint of the first and last text columns must lie within 45 to 55 of the
                // 100-pixel width; for example, text spanning columns 30 to 70 gives 50.
                Assert.InRange((xs.First() + xs.Last()) / 2, 45, 55);

                // The layout collapses the label and gives its size back.
                label.Height = 0;
                // After a collapse to height 0 and a restore to 40 the blue image must still be
                // drawn.
                label.Height = 40;
                Assert.Equal(Color.Blue.ToArgb(), Ui.Render(label).GetPixel(2, 2).ToArgb());
            }
        }
    }
}
