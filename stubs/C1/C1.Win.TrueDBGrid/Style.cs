// Stand-in for the C1.Win.TrueDBGrid style classes and enums (Style, borders, row divider, style collection).
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.TrueDBGrid
{
    public enum AlignHorzEnum { General, Near, Center, Far, Justify }

    public enum AlignVertEnum { Top, Center, Bottom }

    public enum BorderTypeEnum { None, Flat, Raised, Inset }

    public enum LineStyleEnum { None, Single, Double }

    public enum ColumnMergeEnum { None, Free, Own }

    /// <summary>Cell appearance; every property not set here comes from the parent style.</summary>
    public class Style
    {
        readonly Style _parent;
        Font _font;
        Color? _foreColor;
        Color? _backColor;
        bool? _wrapText;
        AlignHorzEnum? _horizontal;
        AlignVertEnum? _vertical;

        public Style()
            : this(null)
        {
        }

        public Style(Style parent)
        {
            _parent = parent;
            Owner = parent?.Owner;
            Borders = new GridBorder(this);
        }

        /// <summary>The grid whose Font is the root of the inheritance.</summary>
        internal C1TrueDBGrid Owner { get; set; }

        public string Name { get; set; }

        public Style Parent => _parent;

        public Font Font
        {
            get { return _font ?? _parent?.Font ?? Owner?.Font ?? Control.DefaultFont; }
            set { _font = value; }
        }

        public Color ForeColor
        {
            get { return _foreColor ?? _parent?.ForeColor ?? SystemColors.WindowText; }
            set { _foreColor = value; }
        }

        public Color BackColor
        {
            get { return _backColor ?? _parent?.BackColor ?? SystemColors.Window; }
            set { _backColor = value; }
        }

        public bool WrapText
        {
            get { return _wrapText ?? _parent?.WrapText ?? false; }
            set { _wrapText = value; }
        }

        public AlignHorzEnum HorizontalAlignment
        {
            get { return _horizontal ?? _parent?.HorizontalAlignment ?? AlignHorzEnum.General; }
            set { _horizontal = value; }
        }

        public AlignVertEnum VerticalAlignment
        {
            get { return _vertical ?? _parent?.VerticalAlignment ?? AlignVertEnum.Top; }
            set { _vertical = value; }
        }

        public GridBorder Borders { get; }
    }

    /// <summary>Cell borders of a style.</summary>
    public class GridBorder
    {
        readonly Style _style;
        BorderTypeEnum? _borderType;

        internal GridBorder(Style style)
        {
            _style = style;
        }

        public BorderTypeEnum BorderType
        {
            get { return _borderType ?? _style.Parent?.Borders.BorderType ?? BorderTypeEnum.None; }
            set { _borderType = value; }
        }
    }

    /// <summary>The lines drawn between rows.</summary>
    public class GridLines
    {
        public LineStyleEnum Style { get; set; } = LineStyleEnum.Single;
    }

    public class GridStyleCollection : IEnumerable<Style>
    {
        readonly List<Style> _styles = new List<Style>();

        public int Count => _styles.Count;

        public int Add(Style style)
        {
            _styles.Add(style);
            return _styles.Count - 1;
        }

        public IEnumerator<Style> GetEnumerator() => _styles.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
