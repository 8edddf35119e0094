/*
 * Tests how C1SuperErrorProvider takes errors from a data source. It reads the column errors of
 * the current row and shows them beside the controls bound to those columns. The tests cover
 * several bindings on one control joining their errors, following the CurrencyManager position,
 * refreshing with UpdateBinding, and binding through a data member. An unknown member falls back
 * to empty. Binding is put off while the provider or its BindingSource is still initialising.
 */
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using C1.Win.SuperTooltip;
using Xunit;

namespace C1WinSuperTooltip.Tests
{
    public class BindingTests
    {
        private static DataTable People()
        {
            DataTable t = new DataTable("People");
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Age", typeof(int));
            // The first row carries a Name error and the second row none, so moving between them
            // switches the errors on and off.
            t.Rows.Add("", -3).SetColumnError("Name", "Name required");
            t.Rows.Add("Ann", 30);
            return t;
        }

        [Fact]
        public void DataSourceErrors_ShowBesideBoundControls_AndFollowTheCurrentRow()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            {
                DataTable people = People();
                people.Rows[0].SetColumnError("Age", "Age negative");
                TextBox name = ui.AddBox(20, 20), both = ui.AddBox(20, 60);
                name.DataBindings.Add("Text", people, "Name");
                both.DataBindings.Add("Text", people, "Name");
                both.DataBindings.Add("Tag", people, "Age");

                ep.ContainerControl = ui.Form;
                ep.DataSource = people;
                Assert.Equal("Name required", ep.GetError(name));
                // Both bindings on the box have errors, so the texts are joined with CR LF in
                // binding order, Name before Age.
                Assert.Equal("Name required\r\nAge negative", ep.GetError(both));
                Assert.Equal(2, ui.Icons.Length);

                people.Rows[0].SetColumnError("Name", "Too short");
                // The changed column error is read again after UpdateBinding.
                ep.UpdateBinding();
                Assert.Equal("Too short", ep.GetError(name));

                CurrencyManager cm = (CurrencyManager)ui.Form.BindingContext[people];
                // The second row has no errors, so moving to it clears the text.
                cm.Position = 1;
                Assert.Equal("", ep.GetError(both));
                Assert.Empty(ui.Icons);

                cm.Position = 0;
                Assert.Equal("Too short", ep.GetError(name));
                // With no rows there is no current row, and the error becomes empty.
                people.Rows.Clear();
                Assert.Equal("", ep.GetError(name));
            }
        }

        [Fact]
        public void BindToDataAndErrors_WithDataMember_AndBadMemberFallsBackToTheSource()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider(ui.Form))
            {
                DataSet set = new DataSet();
                set.Tables.Add(People());
                TextBox name = ui.AddBox(20, 20);
                name.DataBindings.Add("Text", set, "People.Name");

                // The "People" member selects the table that the box's "People.Name" binding goes
                // through.
                ep.BindToDataAndErrors(set, "People");
                Assert.Equal("Name required", ep.GetError(name));

                ep.DataSource = null;
                // An unknown member set while the source is null is reset to empty once a source
                // is assigned.
                ep.DataMember = "Nowhere";
                ep.DataSource = set;
                Assert.Equal("", ep.DataMember);
            }
        }

        [Fact]
        public void BeginInitEndInit_DefersBinding_UntilTheSourceIsInitializedToo()
        {
            using (Ui ui = new Ui())
            using (C1SuperErrorProvider ep = new C1SuperErrorProvider())
            using (BindingSource source = new BindingSource())
            {
                TextBox name = ui.AddBox(20, 20);
                source.DataSource = People();
                name.DataBindings.Add("Text", source, "Name");

                // Both the provider and the BindingSource start initialising. Errors appear only
                // after the source's own EndInit, not after the provider's.
                ep.BeginInit();
                ((ISupportInitialize)source).BeginInit();
                ep.ContainerControl = ui.Form;
                ep.DataSource = source;
                Assert.Equal("", ep.GetError(name));
                ep.EndInit();
                Assert.Equal("", ep.GetError(name));
                ((ISupportInitialize)source).EndInit();
                Assert.Equal("Name required", ep.GetError(name));
            }
        }
    }
}
