/*
 * Checks how the error provider behaves without a licence. Its about box opens without blocking
 * and says the component is not licensed, and LicenseManager rejects the type.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using C1.Win.SuperTooltip;
using Xunit;

namespace C1WinSuperTooltip.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AboutBox_OpensWithoutBlocking_AndSaysUnlicensed()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                ep.ShowAboutBox();
                // Single fails unless exactly one form other than the test form is open, which
                // shows that ShowAboutBox returned while the about form was still open.
                Form about = Application.OpenForms.Cast<Form>().Single(f => f != ui.Form);
                Assert.Contains("not licensed", about.Controls[0].Text);
                about.Close();
            }
        }

        [Fact]
        public void LicenceCheck_RefusesTheComponent()
        {
            Assert.False(LicenseManager.IsValid(typeof(C1SuperErrorProvider)));
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(C1SuperErrorProvider)));
        }
    }
}
