using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace C1WinSuperTooltip.Tests
{
    /// <summary>
    /// A shown form on the Xvfb display, and ways to look at the error icons on it.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        public readonly Form Form = new Form
        {
            ClientSize = new Size(400, 200),
            StartPosition = FormStartPosition.Manual,
            Location = new Point(40, 40),
        };

        public Ui()
        {
            Cursor.Position = Point.Empty;
            Form.Show();
            Pump(50);
        }

        public TextBox AddBox(int left, int top, TextBox box = null)
        {
            box = box ?? new TextBox();
            box.SetBounds(left, top, 150, 20);
            Form.Controls.Add(box);
            Pump(20);
            return box;
        }

        /// <summary>The error icons (the provider's icon windows) on the form.</summary>
        public Control[] Icons
        {
            get { return Form.Controls.Cast<Control>().Where(c => c.GetType().Name == "IconWindow").ToArray(); }
        }

        /// <summary>The icon shown beside a box (the one nearest to it).</summary>
        public Control IconOf(Control box)
        {
            return Icons.OrderBy(i => Math.Abs(i.Top - box.Top) + Math.Abs(i.Left - box.Right)).First();
        }

        /// <summary>The colour the icon paints at a point of its face (the default icon is red there).</summary>
        public static Color Face(Control icon, int x = 4, int y = 8)
        {
            using (Bitmap bmp = new Bitmap(icon.Width, icon.Height))
            {
                icon.DrawToBitmap(bmp, new Rectangle(Point.Empty, icon.Size));
                return bmp.GetPixel(x, y);
            }
        }

        public static bool IsRed(Color c)
        {
            return c.R > 150 && c.G < 50 && c.B < 50;
        }

        /// <summary>Runs the message loop for up to ms milliseconds, or until the condition holds.</summary>
        public static bool Pump(int ms, Func<bool> until = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                if (until != null && until()) return true;
                Thread.Sleep(5);
            }
            return until == null;
        }

        public void Dispose()
        {
            Cursor.Position = Point.Empty;
            Form.Dispose();
            Application.DoEvents();
        }
    }
}
