// Stands in for the C1 SuperTooltip licence check: it always answers "unlicensed".
namespace C1.Win.SuperTooltip
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Licence provider that holds no licence: nothing can make it grant one.
    /// </summary>
    public sealed class C1SuperTooltipLicenseProvider : LicenseProvider
    {
        private static readonly HashSet<Type> _told = new HashSet<Type>();

        private static string Notice(Type type)
        {
            return type.Name + " is not licensed (evaluation use only).";
        }

        /// <summary>
        /// The standard LicenseManager path: refuses.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions) throw new LicenseException(type, instance, Notice(type));
            return null;
        }

        /// <summary>
        /// Called by each component constructor: reports the missing licence (on the trace each time,
        /// on the console once per type) and returns no licence.
        /// </summary>
        public static License GetLicense(Type type)
        {
            string notice = Notice(type);
            Trace.TraceWarning(notice);
            lock (_told)
            {
                if (_told.Add(type)) Console.Error.WriteLine(notice);
            }
            return null;
        }

        /// <summary>
        /// Shows a non-modal About window that says the component is unlicensed.
        /// </summary>
        public static void ShowAbout(Type type)
        {
            Form about = new Form();
            about.Text = "About " + type.Name;
            about.FormBorderStyle = FormBorderStyle.FixedDialog;
            about.ShowInTaskbar = false;
            about.ClientSize = new Size(320, 80);
            Label text = new Label();
            text.Dock = DockStyle.Fill;
            text.TextAlign = ContentAlignment.MiddleCenter;
            text.Text = type.Assembly.GetName().Name + " " + type.Assembly.GetName().Version + "\r\n" + Notice(type);
            about.Controls.Add(text);
            about.Show();
        }
    }
}
