// Stands in for the C1 SuperTooltip localization types (attributes and error messages).
namespace C1.Win.SuperTooltip.Localization
{
    using System.ComponentModel;

    /// <summary>Description of a member; the key names its localized text, the default text is used.</summary>
    public class C1DescriptionAttribute : DescriptionAttribute
    {
        public C1DescriptionAttribute(string key, string description) : base(description)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>Property grid category of a member.</summary>
    public class C1CategoryAttribute : CategoryAttribute
    {
        public C1CategoryAttribute(string category) : base(category)
        {
        }
    }

    public static class DesignStrings
    {
        public static class Errors
        {
            public static string BadBlinkCount
            {
                get { return "BlinkCount must be greater than zero."; }
            }

            public static string BadBlinkRate
            {
                get { return "BlinkRate must not be negative."; }
            }
        }
    }
}
