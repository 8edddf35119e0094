// Stands in for the C1 theme types (C1.Win.Themes.Shared) that C1SuperErrorProvider reads images from.
namespace C1.Win.Themes.Shared
{
    using System.Collections;
    using System.Drawing;

    /// <summary>A control that takes its look from a theme.</summary>
    public interface IC1ThemeControl
    {
        void ThemeChanged(object newTheme);
    }

    /// <summary>
    /// Reads the values of a theme: a table (IDictionary) of property paths such as
    /// "C1SuperTooltip\C1SuperErrorProvider\Image" to their values.
    /// </summary>
    public class C1Theme
    {
        private readonly IDictionary _values;

        public C1Theme(object theme)
        {
            _values = theme as IDictionary ?? new Hashtable();
        }

        /// <summary>
        /// Returns the image stored under the path, or the given default when the theme has none.
        /// </summary>
        public Image GetImage(string path, Image defaultValue)
        {
            return _values.Contains(path) ? _values[path] as Image ?? defaultValue : defaultValue;
        }
    }
}
