namespace SuperErrorProviderExample
{
    using System;
    using System.Data;
    using System.Windows.Forms;

    using C1.Win.SuperTooltip;

    /// <summary>
    /// A form with two text boxes: "Name" is bound to a DataTable row whose column carries an error,
    /// "Age" gets its error by SetError. The provider shows an icon with a tooltip beside each box.
    /// Prints what it shows and closes after a moment (pass "--stay" to keep the form open).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            DataTable people = new DataTable("People");
            people.Columns.Add("Name", typeof(string));
            DataRow row = people.Rows.Add("");
            row.SetColumnError("Name", "A name is required.");

            Form form = new Form { Text = "C1SuperErrorProvider example", ClientSize = new System.Drawing.Size(260, 90) };
            TextBox name = new TextBox { Left = 20, Top = 20, Width = 180 };
            TextBox age = new TextBox { Left = 20, Top = 50, Width = 180, Text = "-3" };
            name.DataBindings.Add("Text", people, "Name");
            form.Controls.Add(name);
            form.Controls.Add(age);

            C1SuperErrorProvider errors = new C1SuperErrorProvider(form);
            errors.ToolTip = new C1SuperTooltip();
            errors.DataSource = people;
            errors.SetError(age, "The age must not be negative.");
            errors.IconClick += (s, e) => Console.WriteLine("clicked: " + e.Error);

            form.Shown += (s, e) =>
            {
                Application.DoEvents();
                foreach (TextBox box in new[] { name, age })
                {
                    Console.WriteLine("{0,-4} box {1}: error \"{2}\"", box == name ? "Name" : "Age", box.Bounds, errors.GetError(box));
                }
                foreach (Control c in form.Controls)
                {
                    if (!(c is TextBox)) Console.WriteLine("error icon at {0}", c.Bounds);
                }
                if (Array.IndexOf(args, "--stay") < 0)
                {
                    Timer close = new Timer { Interval = 500 };
                    close.Tick += (s2, e2) => form.Close();
                    close.Start();
                }
            };
            Application.Run(form);
            errors.Dispose();
        }
    }
}
