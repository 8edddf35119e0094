// Stand-in for the maker's WPF object dialog (one object, or the objects of one type): a plain window whose title names what it shows.
using System;
using System.Windows;
using System.Windows.Controls;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Forms;

namespace evdania.Gui.Wpf.Windows
{
    /// <summary>
    /// A plain window in place of the maker's object dialog. It holds what it was given (the
    /// object, or the type and the system whose objects of that type it would list) and the
    /// program's custom actions; it edits nothing.
    /// </summary>
    public class ObjectDialog : Window
    {
        /// <summary>The dialog of one object.</summary>
        public ObjectDialog(BusinessEntity entity, IObjektDialogCustomActions customActions)
            : this($"Objektdialog {entity.GetDisplayName()}", customActions)
        {
            Entity = entity;
            EntityType = entity.GetType();
        }

        /// <summary>The dialog of the objects of one type in a system.</summary>
        public ObjectDialog(Type entityType, ExtranSystem system, IObjektDialogCustomActions customActions)
            : this($"Objektdialog {entityType.Name}", customActions)
        {
            EntityType = entityType;
            System = system;
        }

        private ObjectDialog(string title, IObjektDialogCustomActions customActions)
        {
            Title = title;
            CustomActions = customActions;
            Width = 420;
            Height = 140;
            Content = new TextBlock
            {
                Margin = new Thickness(12),
                TextWrapping = TextWrapping.Wrap,
                Text = title
            };
        }

        public BusinessEntity Entity { get; }

        public Type EntityType { get; }

        public ExtranSystem System { get; }

        public IObjektDialogCustomActions CustomActions { get; }
    }
}
