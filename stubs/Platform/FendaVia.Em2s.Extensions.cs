// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): the FendaVia.Em2s extension methods on BCL types.
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml.Linq;

namespace FendaVia.Em2s;

/// <summary>
/// Formatting, parsing and tracing extensions on <see cref="string"/>.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
    /// </summary>
    public static string FormatInvariantCulture(this string format, params object[] args) =>
        StringHelper.FormatInvariantCulture(format, args);

    /// <summary>
    /// Formats <paramref name="format"/> with <paramref name="args"/> in the current culture.
    /// </summary>
    public static string FormatCurrentCulture(this string format, params object[] args) =>
        StringHelper.FormatCurrentCulture(format, args);

    /// <summary>
    /// Formats <paramref name="format"/> with <paramref name="args"/> in the current UI culture.
    /// </summary>
    public static string FormatCurrentUICulture(this string format, params object[] args) =>
        StringHelper.FormatCurrentUICulture(format, args);

    /// <summary>
    /// Parses <paramref name="value"/> as a member name (or number) of <typeparamref name="TEnum"/>, ignoring case.
    /// </summary>
    public static TEnum GetEnumValue<TEnum>(this string value)
        where TEnum : struct, Enum =>
        Enum.Parse<TEnum>(ValidationHelper.IsNotNull(value), ignoreCase: true);

    /// <summary>
    /// Wraps <paramref name="value"/> in a <see cref="LocalizableString"/>.
    /// </summary>
    public static LocalizableString FromString(this string value) => LocalizableString.FromString(value);

    /// <summary>
    /// Creates a <see cref="LocalizableString"/> that is <paramref name="format"/> formatted with <paramref name="args"/> in the current culture.
    /// </summary>
    public static LocalizableString LocalizableFormatted(this string format, params object[] args) =>
        LocalizableString.FromFormatCurrentCulture(format, args);

    /// <summary>
    /// Creates the trace source named <paramref name="name"/>, tracing from information level up.
    /// </summary>
    public static TraceSource Create(this string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name);
        return new TraceSource(name, SourceLevels.Information);
    }
}

/// <summary>
/// Extensions on sequences and collections.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Runs <paramref name="action"/> on each item of <paramref name="source"/>, in order.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        ValidationHelper.IsNotNull(source);
        ValidationHelper.IsNotNull(action);
        foreach (var item in source)
        {
            action(item);
        }
    }

    /// <summary>
    /// Projects each item of <paramref name="source"/> with <paramref name="selector"/> and keeps the non-null results.
    /// </summary>
    public static IEnumerable<TResult> SelectNonNull<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
    {
        ValidationHelper.IsNotNull(source);
        ValidationHelper.IsNotNull(selector);
        return source.Select(selector).Where(result => result is not null);
    }

    /// <summary>
    /// Returns the non-null items of <paramref name="source"/>.
    /// </summary>
    public static IEnumerable<T> SelectNonNull<T>(this IEnumerable<T> source)
    {
        ValidationHelper.IsNotNull(source);
        return source.Where(item => item is not null);
    }

    /// <summary>
    /// Copies <paramref name="source"/> into a new <see cref="Collection{T}"/>.
    /// </summary>
    public static Collection<T> ToCollection<T>(this IEnumerable<T> source) =>
        new Collection<T>(ValidationHelper.IsNotNull(source).ToList());

    /// <summary>
    /// Adds every item of <paramref name="items"/> to <paramref name="collection"/>.
    /// </summary>
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        ValidationHelper.IsNotNull(collection);
        foreach (var item in ValidationHelper.IsNotNull(items).ToList())
        {
            collection.Add(item);
        }
    }
}

/// <summary>
/// Rounding extensions on <see cref="DateTime"/>; the kind of the date is kept.
/// </summary>
public static class DateTimeExtensions
{
    /// <summary>
    /// Rounds <paramref name="dateTime"/> down to a multiple of <paramref name="step"/> (unchanged when the step is not positive).
    /// </summary>
    public static DateTime RoundDate(this DateTime dateTime, TimeSpan step) =>
        step.Ticks <= 0 ? dateTime : new DateTime(dateTime.Ticks - (dateTime.Ticks % step.Ticks), dateTime.Kind);

    /// <summary>
    /// Rounds <paramref name="dateTime"/> up to a multiple of <paramref name="step"/> (unchanged when it already is one, or when the step is not positive).
    /// </summary>
    public static DateTime RoundDateToUpper(this DateTime dateTime, TimeSpan step)
    {
        var roundedDown = dateTime.RoundDate(step);
        return roundedDown == dateTime ? dateTime : roundedDown.Add(step);
    }

    /// <summary>
    /// Rounds <paramref name="dateTime"/> to the nearest multiple of <paramref name="step"/>; a date halfway goes up.
    /// </summary>
    public static DateTime Round(this DateTime dateTime, TimeSpan step)
    {
        if (step.Ticks <= 0)
        {
            return dateTime;
        }

        var roundedDown = dateTime.RoundDate(step);
        return dateTime.Ticks - roundedDown.Ticks < step.Ticks - (dateTime.Ticks - roundedDown.Ticks) ? roundedDown : roundedDown.Add(step);
    }

    /// <summary>
    /// Rounds <paramref name="dateTime"/> to the nearest second.
    /// </summary>
    public static DateTime RoundToSeconds(this DateTime dateTime) => dateTime.Round(TimeSpan.FromSeconds(1));

    /// <summary>
    /// Drops the fraction of a second of <paramref name="dateTime"/>.
    /// </summary>
    public static DateTime TruncateMillisecond(this DateTime dateTime) => dateTime.RoundDate(TimeSpan.FromSeconds(1));

    /// <summary>
    /// Tells whether <paramref name="dateTime"/>, taken as UTC, is before the current UTC time.
    /// </summary>
    public static bool IsLowerThanCurrentUtcTime(this DateTime dateTime) => dateTime < DateTime.UtcNow;
}

/// <summary>
/// Tracing extensions on <see cref="TraceSource"/>.
/// </summary>
public static class TraceSourceExtensions
{
    /// <summary>
    /// Traces an error, <paramref name="format"/> formatted with <paramref name="args"/>.
    /// </summary>
    public static void TraceError(this TraceSource traceSource, string format, params object[] args) =>
        Write(traceSource, TraceEventType.Error, format, args);

    /// <summary>
    /// Traces a warning, <paramref name="format"/> formatted with <paramref name="args"/>.
    /// </summary>
    public static void TraceWarning(this TraceSource traceSource, string format, params object[] args) =>
        Write(traceSource, TraceEventType.Warning, format, args);

    /// <summary>
    /// Traces a verbose message, <paramref name="format"/> formatted with <paramref name="args"/>.
    /// </summary>
    public static void TraceVerbose(this TraceSource traceSource, string format, params object[] args) =>
        Write(traceSource, TraceEventType.Verbose, format, args);

    private static void Write(TraceSource traceSource, TraceEventType eventType, string format, object[] args)
    {
        ValidationHelper.IsNotNull(traceSource);
        if (args == null || args.Length == 0)
        {
            traceSource.TraceEvent(eventType, 0, format);
        }
        else
        {
            traceSource.TraceEvent(eventType, 0, format, args);
        }
    }
}

/// <summary>
/// Extensions on <see cref="XElement"/>.
/// </summary>
public static class XElementExtensions
{
    /// <summary>
    /// Adds the attribute <paramref name="name"/> with the text of <paramref name="value"/>; nothing is added for a null value.
    /// </summary>
    public static void AddAttribute(this XElement element, XName name, object value)
    {
        ValidationHelper.IsNotNull(element);
        if (value != null)
        {
            element.Add(new XAttribute(name, value));
        }
    }
}

/// <summary>
/// Extensions on <see cref="StreamWriter"/>.
/// </summary>
public static class StreamWriterExtensions
{
    /// <summary>
    /// Writes each of <paramref name="lines"/> followed by a line terminator.
    /// </summary>
    public static void WriteLines(this StreamWriter writer, IEnumerable<string> lines)
    {
        ValidationHelper.IsNotNull(writer);
        foreach (var line in ValidationHelper.IsNotNull(lines))
        {
            writer.WriteLine(line);
        }
    }
}
