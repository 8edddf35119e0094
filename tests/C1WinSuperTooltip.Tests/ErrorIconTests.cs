/*
 * xUnit tests that drive the error provider on a real, shown form through the Ui helper. Setting
 * an error puts an icon window beside the control, and the tests check that icon's bounds, its
 * painted colour, its tooltip, its click events, how it is cleared and how arguments are checked.
 * Each test creates the Ui and the provider in using blocks, so the form and the provider are
 * disposed even when an assertion fails. Some behaviour depends on the pointer resting on the
 * icon, such as the popup and the hot image. Those tests move Cursor.Position and then run
 * Ui.Pump, because the change only appears once the message loop has processed the mouse messages.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using C1.Win.SuperTooltip;
using Xunit;

namespace C1WinSuperTooltip.Tests
{
    public class ErrorIconTests
    {
        [Fact]
        public void SetError_ShowsIconBesideControl_WithTooltipOnHover_AndEmptyTextHidesIt()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            using (C1SuperTooltip tip = new C1SuperTooltip())
            {
                TextBox box = ui.AddBox(20, 20);
                ep.SetError(box, "Required");
                Assert.Equal("Required", ep.GetError(box));
                Control icon = Assert.Single(ui.Icons);
                // With the default MiddleRight alignment the icon starts at the box's right edge
                // and is centred vertically. For a box 20 high, (20 - 16) / 2 = 2, so the icon's
                // top is 2 px below the box's top.
                Assert.Equal(new Rectangle(box.Right, box.Top + (box.Height - 16) / 2, 16, 16), icon.Bounds);
                // Face samples the pixel at (4, 8), where the default icon is red.
                Assert.True(Ui.IsRed(Ui.Face(icon)));

                // the tooltip set afterwards takes over the shown error; resting the pointer on the icon pops it up
                Control popped = null;
                tip.Popup += (s, e) => popped = e.Control;
                ep.ToolTip = tip;
                // (8, 8) is the centre of the 16 x 16 icon, so the pointer is surely on it.
                Cursor.Position = icon.PointToScreen(new Point(8, 8));
                // Pump returns false if the popup has not appeared within 5 s, which fails the
                // test instead of hanging it.
                Assert.True(Ui.Pump(5000, () => popped != null));
                Assert.Same(icon, popped);

                // An empty error removes the icon, and GetError then gives back "" rather than
                // null.
                ep.SetError(box, "");
                Assert.Empty(ui.Icons);
                Assert.Equal("", ep.GetError(box));
            }
        }

        [Fact]
        public void IconAlignmentAndPadding_PlaceTheIcon_AndItFollowsTheControl()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                TextBox box = ui.AddBox(60, 20);
                // The alignment is readable before any error has been set, and its default is
                // MiddleRight.
                Assert.Equal(ErrorIconAlignment.MiddleRight, ep.GetIconAlignment(box));
                ep.SetError(box, "x");
                ep.SetIconAlignment(box, ErrorIconAlignment.TopLeft);
                ep.SetIconPadding(box, 4);
                Control icon = Assert.Single(ui.Icons);
                // With TopLeft the padding moves the icon away from the box. For Left = 60 the
                // icon spans x 40..55, so its right edge ends 4 px before the box.
                Assert.Equal(new Rectangle(box.Left - 16 - 4, box.Top, 16, 16), icon.Bounds);

                ep.SetIconAlignment(box, ErrorIconAlignment.BottomRight);
                // With BottomRight the icon starts 4 px past the box's right edge (60 + 150 + 4 =
                // 214 for a 150 px box), and its bottom lines up with the box's bottom.
                Assert.Equal(new Rectangle(box.Right + 4, box.Bottom - 16, 16, 16), icon.Bounds);

                // No Pump is needed here: the icon's position already follows the move when the
                // next line reads it.
                box.Top = 50;
                Assert.Equal(box.Bottom - 16, icon.Top);
            }
        }

        [Fact]
        public void IconImageHotImageAndTheme_SetWhatTheIconShows()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            using (Bitmap green = Filled(24, Color.Lime))
            using (Bitmap blue = Filled(20, Color.Blue))
            using (Icon yellow = Icon.FromHandle(Filled(16, Color.Yellow).GetHicon()))
            {
                // Blinking is off, so the colour read by Face comes from an icon that is steadily
                // shown.
                ep.BlinkStyle = ErrorBlinkStyle.NeverBlink;
                TextBox box = ui.AddBox(20, 20);
                ep.SetError(box, "x");
                Control icon = Assert.Single(ui.Icons);

                ep.Image = green;
                // The icon window takes the size of the image, 24 x 24, not the 16 x 16 of an
                // icon.
                Assert.Equal(new Size(24, 24), icon.Size);
                Assert.Equal(Color.Lime.ToArgb(), Ui.Face(icon).ToArgb());

                // the image wins over a new icon, which shows once the image goes
                ep.Icon = yellow;
                Assert.Equal(Color.Lime.ToArgb(), Ui.Face(icon).ToArgb());
                ep.Image = null;
                // Removing the image brings back the 16 px icon that was set while the image was
                // still in place.
                Assert.Equal(new Size(16, 16), icon.Size);
                Assert.Equal(Color.Yellow.ToArgb(), Ui.Face(icon).ToArgb());

                // the hot image shows while the pointer is on the icon
                ep.ImageHot = blue;
                Cursor.Position = icon.PointToScreen(new Point(8, 8));
                // The width changing to 20 shows that the 20 px hot image has replaced the 16 px
                // icon.
                Assert.True(Ui.Pump(3000, () => icon.Width == 20));
                Assert.Equal(Color.Blue.ToArgb(), Ui.Face(icon).ToArgb());
                // The screen origin lies outside the form at (40, 40), so the pointer leaves the
                // icon and the normal image returns.
                Cursor.Position = Point.Empty;
                Assert.True(Ui.Pump(3000, () => icon.Width == 16));

                // a theme sets both images; what it lacks becomes null; no theme changes nothing
                ep.ThemeChanged(new Hashtable { { @"C1SuperTooltip\C1SuperErrorProvider\Image", green } });
                // The theme table holds only the Image key, so ImageHot is reset to null even
                // though blue was set before.
                Assert.Same(green, ep.Image);
                Assert.Null(ep.ImageHot);
                ep.ThemeChanged(null);
                Assert.Same(green, ep.Image);

                // The icon itself cannot be null. Only Image and ImageHot may be null.
                Assert.Throws<ArgumentNullException>(() => ep.Icon = null);
            }
        }

        [Fact]
        public void IconClickAndDoubleClick_ReportControlErrorAndButton()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                TextBox box = ui.AddBox(20, 20);
                ep.SetError(box, "Too long");
                Control icon = Assert.Single(ui.Icons);
                IconClickEventArgs click = null, dbl = null;
                ep.IconClick += (s, e) => click = e;
                ep.IconDoubleClick += (s, e) => dbl = e;

                // what the window system delivers for a click and a double click on the icon
                Mouse(icon, "OnMouseClick", 1);
                Mouse(icon, "OnMouseDoubleClick", 2);

                Assert.Same(box, click.Control);
                Assert.Equal("Too long", click.Error);
                Assert.Equal(MouseButtons.Left, click.Button);
                Assert.Equal(icon.PointToScreen(new Point(3, 5)), click.Location);
                Assert.Same(box, dbl.Control);
                // The click count given to the handler (2) is passed through unchanged.
                Assert.Equal(2, dbl.Clicks);
            }
        }

        [Fact]
        public void Clear_RemovesEveryIcon_AndADisposedControlDropsOut()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                TextBox a = ui.AddBox(20, 20), b = ui.AddBox(20, 60);
                ep.SetError(a, "a");
                ep.SetError(b, "b");
                Assert.Equal(2, ui.Icons.Length);
                ep.Clear();
                Assert.Empty(ui.Icons);
                // After Clear, a control that had an error reads as having none.
                Assert.Equal("", ep.GetError(a));

                ep.SetError(a, "a");
                // Hiding the control hides its icon, and showing it brings the icon back without
                // setting the error again.
                a.Visible = false;
                Assert.Empty(ui.Icons);
                a.Visible = true;
                Assert.Single(ui.Icons);
                // Disposing the control drops its error entirely, not just its icon.
                a.Dispose();
                Assert.Empty(ui.Icons);
                Assert.Equal("", ep.GetError(a));
            }
        }

        /// <summary>Controls whose hash codes collide are still told apart.</summary>
        [Fact]
        public void ControlsWithTheSameHash_KeepTheirOwnErrors()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                TextBox[] boxes = new TextBox[4];
                for (int i = 0; i < boxes.Length; i++)
                {
                    // Only box 0 is a plain TextBox. Boxes 1 to 3 are SameHashBox, so all three
                    // share hash code 42. They sit at tops 10, 50, 90 and 130.
                    boxes[i] = ui.AddBox(20, 10 + 40 * i, i == 0 ? new TextBox() : new SameHashBox());
                    ep.SetError(boxes[i], "e" + i);
                }
                // Disposing one of the colliding boxes must remove only its own entry.
                boxes[2].Dispose();
                ep.SetIconPadding(boxes[3], 7);

                Assert.Equal(new[] { "e0", "e1", "", "e3" }, Array.ConvertAll(boxes, b => ep.GetError(b)));
                // Padding set on box 3 must not show up on box 1, although the two share a hash
                // code.
                Assert.Equal(0, ep.GetIconPadding(boxes[1]));
                Assert.Equal(7, ep.GetIconPadding(boxes[3]));
            }
        }

        [Fact]
        public void ErrorPaths_NullControlAndWhatCannotBeExtended()
        {
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                // The setters reject a null control, while the getters below return the defaults
                // for null.
                Assert.Throws<ArgumentNullException>(() => ep.SetError(null, "x"));
                Assert.Throws<ArgumentNullException>(() => ep.SetIconPadding(null, 1));
                Assert.Equal("", ep.GetError(null));
                Assert.Equal(ErrorIconAlignment.MiddleRight, ep.GetIconAlignment(null));

                // The provider offers its properties to ordinary controls such as a TextBox, but
                // not to forms, tool strips or objects that are not controls.
                IExtenderProvider extender = ep;
                Assert.True(extender.CanExtend(new TextBox()));
                Assert.False(extender.CanExtend(new Form()));
                Assert.False(extender.CanExtend(new ToolStrip()));
                Assert.False(extender.CanExtend("text"));
            }
        }

        /// <summary>
        /// A TextBox whose every instance returns the same hash code, used to force collisions in
        /// the provider's per-control storage.
        /// </summary>
        private sealed class SameHashBox : TextBox
        {
            public override int GetHashCode()
            {
                return 42;
            }
        }

        /// <summary>
        /// Makes a square bitmap filled with one colour, so Face can recognise which image is being
        /// painted.
        /// </summary>
        private static Bitmap Filled(int size, Color color)
        {
            Bitmap bmp = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(color);
            return bmp;
        }

        /// <summary>
        /// Calls the protected OnMouseClick or OnMouseDoubleClick of Control by reflection on the
        /// icon window. The event args carry the left button, the given click count, the point (3,
        /// 5) and wheel delta 0.
        /// </summary>
        private static void Mouse(Control icon, string handler, int clicks)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(icon, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, 3, 5, 0) });
        }
    }
}
