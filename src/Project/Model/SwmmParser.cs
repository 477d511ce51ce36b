/*
 * Converts between the text fields of a project file and .NET values. Parsing and formatting use
 * the invariant culture, so the decimal separator is '.' on any machine. Formatted values are
 * joined with a tab, which Pattern, SwmmTag and TimeSerie rely on when writing their lines.
 */
namespace FendaVia.Influx.Swmm.Project.Model;

using FendaVia.Em2s;

using System;
using System.Globalization;
using System.Linq;

internal class SwmmParser
{
    private const string ValueSeparator = "\t";

    internal static double ParseDouble(string value)
    {
        return ParseDouble(value, string.Empty);
    }

    /// <summary>
    /// Any failure, including a null value, becomes a FormatException with commentText as its
    /// message when commentText is not blank, and the original exception is kept as the inner one.
    /// With a blank commentText the original exception is rethrown. Example: "abc" with "Bad value"
    /// gives FormatException("Bad value").
    /// </summary>
    internal static double ParseDouble(string value, string commentText)
    {
        try
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            if (!string.IsNullOrWhiteSpace(commentText))
            {
                throw new FormatException(commentText, e);
            }

            throw;
        }
    }

    /// <summary>
    /// Only "NO", in any case, gives false; every other text, even "" or "FALSE", gives true. A
    /// null value is wrapped the same way as in ParseDouble.
    /// </summary>
    internal static bool ParseBool(string value, string commentText)
    {
        try
        {
            if (value.Equals("NO", StringComparison.InvariantCultureIgnoreCase))
                return false;
            return true;
        }
        catch (Exception e)
        {
            if (!string.IsNullOrWhiteSpace(commentText))
            {
                throw new FormatException(commentText, e);
            }

            throw;
        }
    }

    /// <summary>
    /// Reads the value at index, or gives defaultValue when the line has fewer values.
    /// </summary>
    internal static double ParseOptionalDouble(List<string> values, int index, double defaultValue, string commentText)
    {
        return values.Count > index ? ParseDouble(values[index], commentText) : defaultValue;
    }

    /// <summary>
    /// Only YES and NO, in any case, are accepted; any other text throws NotSupportedException
    /// with the given message.
    /// </summary>
    internal static bool ParseYesNo(string value, string errorMessage)
    {
        if (string.Equals(value, "YES", StringComparison.InvariantCultureIgnoreCase))
            return true;
        if (string.Equals(value, "NO", StringComparison.InvariantCultureIgnoreCase))
            return false;
        throw new NotSupportedException(errorMessage);
    }

    /// <summary>
    /// Finds the enum member spelled like the keyword, ignoring case. Numbers are not taken as
    /// keywords.
    /// </summary>
    internal static bool TryParseKeyword<T>(string value, out T result)
        where T : struct, Enum
    {
        // Compares against member names only, unlike Enum.TryParse, which also accepts numeric
        // text such as "1".
        var name = Enum.GetNames<T>().FirstOrDefault(n => string.Equals(n, value, StringComparison.InvariantCultureIgnoreCase));
        result = name != null ? Enum.Parse<T>(name) : default;
        return name != null;
    }

    internal static bool IsDouble(string value)
    {
        // NumberStyles.Any also admits currency symbols and parentheses, which the style used by
        // ParseDouble does not. A true result here, for example for "(5)", does not mean
        // ParseDouble will accept the text.
        return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out _);
    }

    internal static string FormatParameters(params object[] parameters)
    {
        // Each value goes through invariant formatting, and a null becomes an empty field.
        // Example: ("P1", 1.5) gives "P1\t1.5".
        return string.Join(ValueSeparator, parameters.Select(s => string.Format(CultureInfo.InvariantCulture, "{0}", s)));
    }

    internal static string InvariantFormat(string format, params object[] parameters)
    {
        return string.Format(CultureInfo.InvariantCulture, format, parameters);
    }

    internal static string FormatDoubleArray(double[] values)
    {
        return string.Join(ValueSeparator, values.Select(s => string.Format(CultureInfo.InvariantCulture, "{0}", s)));
    }

    internal static string FormatStringArray(string[] values)
    {
        return string.Join(" ", values.Select(s => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", s)));
    }

    internal static DateTime ToDate(object value)
    {
        return ToDate(value.ToString(), string.Empty);
    }

    internal static DateTime ToDate(string value, string commentText)
    {
        // Under the invariant culture, numeric dates are read month first, which fits the
        // MM/dd/yyyy form that TimeSerie writes.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
        {
            return result;
        }

        throw new FormatException(ProjectResources.ValueIsNotADate + " " + value);
    }
}
