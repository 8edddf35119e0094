using System.Text;

namespace FogProModule.Common.Utils;

internal class ArcGISProDescriptorValidator
{
    /// <summary>
    ///  A descriptor is any name you set for projects, folders, etc. This validator checks if a descriptor is valid.
    ///  A descriptor is valid if it:
    ///  - is not empty
    ///  - contains only ASCII letters, digits, and underscores
    ///  - does not start with a digit
    ///  </summary>
    /// <param name="descriptor">The string to be validated.</param>
    /// <returns>True if the descriptor is valid; otherwise, false.</returns>
    public static bool IsDescriptorValid(string descriptor)
    {
        // Null, empty and whitespace-only input are invalid.
        if (string.IsNullOrWhiteSpace(descriptor))
        {
            return false;
        }

        if (IsAsciiDigit(descriptor[0]))
        {
            return false;
        }

        foreach (var c in descriptor)
        {
            if (!IsAsciiLetter(c) && !IsAsciiDigit(c) && c != '_')
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The names are automatically used for GIS Data Objects, so the same rules as for variable names apply.
    /// Since the national characters are common, but not necessarily supported for every configuration, the following adaptation is used:
    ///     Ä => Ae
    ///     Ü => Ue
    ///     Ö => Oe
    ///     ä => ae
    ///     ü => ue
    ///     ö => oe
    ///     ß => ss
    /// Spaces are replaced with underscores, all other characters are removed.
    /// </summary>
    public static string MakeDescriptorValid(string descriptor)
    {
        // Letters, digits and underscores are kept and the listed umlauts are expanded. Spaces
        // become underscores and everything else is dropped. A leading digit is not removed and
        // the result can be empty, so the output may still fail IsDescriptorValid: "Straße 1"
        // gives "Strasse_1", but "2 Ä" gives "2_Ae". A null descriptor throws.
        var sb = new StringBuilder();
        foreach (var c in descriptor)
        {
            if (IsAsciiLetter(c) || IsAsciiDigit(c) || c == '_')
            {
                sb.Append(c);
                continue;
            }
            switch (c)
            {
                case 'Ä':
                    sb.Append("Ae");
                    break;
                case 'Ü':
                    sb.Append("Ue");
                    break;
                case 'Ö':
                    sb.Append("Oe");
                    break;
                case 'ä':
                    sb.Append("ae");
                    break;
                case 'ü':
                    sb.Append("ue");
                    break;
                case 'ö':
                    sb.Append("oe");
                    break;
                case 'ß':
                    sb.Append("ss");
                    break;
                case ' ':
                    sb.Append('_');
                    break;
            }
        }

        return sb.ToString();
    }

    private static bool IsAsciiLetter(char c)
    {
        // OR-ing with 32 maps 'A'..'Z' onto 'a'..'z'. Subtracting 97 ('a') and casting to uint
        // wraps anything lower to a huge value, so one compare covers both cases. For 'C': 67|32 =
        // 99, and 99-97 = 2.
        return (uint)((c | 32) - 97) <= 25u;
    }
    
    private static bool IsAsciiDigit(char c)
    {
        return IsBetween(c, '0', '9');
    }
    
    private static bool IsBetween(char c, char minInclusive, char maxInclusive)
    {
        // The unsigned cast makes values below the minimum wrap around: '/' (47) minus '0' (48)
        // becomes uint.MaxValue and fails the test.
        return ((uint)c - minInclusive) <= (maxInclusive - minInclusive);
    }
}
