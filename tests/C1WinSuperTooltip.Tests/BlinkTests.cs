/*
 * Tests the blinking of C1SuperErrorProvider's icons. CountBlinks samples an icon's colour over a
 * time window and counts shown-to-hidden changes. Covered are BlinkCount blinks for new error text
 * and none for repeated text, a tooltip popup stopping the blinking, and AlwaysBlink with
 * neighbouring icons in opposite or equal phase. Also covered are rate zero meaning NeverBlink and
 * range checks on BlinkCount and BlinkRate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using C1.Win.SuperTooltip;
using Xunit;

namespace C1WinSuperTooltip.Tests
{
    public class BlinkTests
    {
        [Fact]
        public void NewError_BlinksBlinkCountTimes_ThenStaysShown()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider { BlinkRate = 60, BlinkCount = 2, Antiphased = false })
            {
                TextBox box = ui.AddBox(20, 20);
                ep.SetError(box, "x");
                Assert.Equal(2, CountBlinks(ui.IconOf(box), 900));
                // Once the blinking ends, the icon is left shown.
                Assert.True(Ui.IsRed(Ui.Face(ui.IconOf(box))));

                // the same text again does not blink; a new one does
                ep.SetError(box, "x");
                Assert.Equal(0, CountBlinks(ui.IconOf(box), 400));
                ep.SetError(box, "y");
                Assert.Equal(2, CountBlinks(ui.IconOf(box), 900));
            }
        }

        [Fact]
        public void TooltipShown_StopsTheBlinking()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider { BlinkRate = 50, BlinkCount = 1000 })
            using (C1SuperTooltip tip = new C1SuperTooltip())
            {
                bool popped = false;
                tip.Popup += (s, e) => popped = true;
                ep.ToolTip = tip;
                TextBox box = ui.AddBox(20, 20);
                ep.SetError(box, "x");
                Control icon = ui.IconOf(box);
                // The cursor is placed inside the icon to bring up the tooltip, then moved away.
                Cursor.Position = icon.PointToScreen(new Point(8, 8));
                Assert.True(Ui.Pump(5000, () => popped));
                Cursor.Position = Point.Empty;
                Ui.Pump(100);
                // BlinkCount 1000 at 50 ms would still be blinking, so zero blinks means the popup
                // stopped it.
                Assert.Equal(0, CountBlinks(icon, 400));
            }
        }

        [Fact]
        public void AlwaysBlink_Antiphased_AlternatesNeighbouringIcons()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider { BlinkRate = 150 })
            {
                TextBox a = ui.AddBox(20, 20), b = ui.AddBox(20, 60);
                ep.SetError(a, "a");
                ep.SetError(b, "b");
                // Antiphased is never set before this point, yet the next assertions expect the
                // two icons to differ in phase.
                ep.BlinkStyle = ErrorBlinkStyle.AlwaysBlink;
                Control ia = ui.IconOf(a), ib = ui.IconOf(b);

                Ui.Pump(400);
                Assert.NotEqual(Ui.IsRed(Ui.Face(ia)), Ui.IsRed(Ui.Face(ib)));
                // At 150 ms per phase, a 1000 ms window holds at least two blinks.
                Assert.True(CountBlinks(ia, 1000) >= 2);

                ep.Antiphased = false;
                Ui.Pump(200);
                Assert.Equal(Ui.IsRed(Ui.Face(ia)), Ui.IsRed(Ui.Face(ib)));

                // leaving AlwaysBlink stops the timer with the icons shown
                ep.BlinkStyle = ErrorBlinkStyle.NeverBlink;
                Assert.True(Ui.IsRed(Ui.Face(ia)) && Ui.IsRed(Ui.Face(ib)));
                Assert.Equal(0, CountBlinks(ia, 400));
            }
        }

        [Fact]
        public void BlinkRateZero_MeansNeverBlink_AndBadCountOrRateThrow()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                ep.BlinkRate = 0;
                // Setting the rate to zero also switches the style to NeverBlink.
                Assert.Equal(ErrorBlinkStyle.NeverBlink, ep.BlinkStyle);
                TextBox box = ui.AddBox(20, 20);
                ep.SetError(box, "x");
                Assert.Equal(0, CountBlinks(ui.IconOf(box), 400));
                // Asking for constant blinking at rate 0 still does not blink.
                ep.BlinkStyle = ErrorBlinkStyle.AlwaysBlink;
                Assert.Equal(0, CountBlinks(ui.IconOf(box), 400));

                // The rejected setters leave the values unchanged: the count at 5 and the rate at
                // 0.
                Assert.Throws<ArgumentOutOfRangeException>(() => ep.BlinkCount = 0);
                Assert.Throws<ArgumentOutOfRangeException>(() => ep.BlinkRate = -1);
                Assert.Equal(5, ep.BlinkCount);
                Assert.Equal(0, ep.BlinkRate);
                // Raising the rate then starts the blinking asked for.
                ep.BlinkRate = 50;
                Assert.True(CountBlinks(ui.IconOf(box), 400) > 0);
            }
        }

        /// <summary>How often the icon goes from shown to hidden within ms milliseconds.</summary>
        private static int CountBlinks(Control icon, int ms)
        {
            // Counting starts from shown, so a first sample that is already hidden counts as a
            // blink.
            int blinks = 0;
            bool shown = true;
            Ui.Pump(ms, () =>
            {
                // The callback only records transitions and returns false every time.
                bool now = Ui.IsRed(Ui.Face(icon));
                if (shown && !now) blinks++;
                shown = now;
                return false;
            });
            return blinks;
        }
    }
}
