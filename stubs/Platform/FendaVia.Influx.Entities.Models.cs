// Stand-in for the platform that loads FendaVia.Influx.Swmm (not in this repository): namespace FendaVia.Influx.Entities.Models.
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities.Models;

/// <summary>
/// Whether the fields of a form are shown unless hidden, or hidden unless shown.
/// </summary>
public enum AllFieldsBehavior
{
    /// <summary>
    /// Every field is shown unless hidden.
    /// </summary>
    ShowAllByDefault,

    /// <summary>
    /// Every field is hidden unless shown.
    /// </summary>
    HideAllByDefault,
}

/// <summary>
/// One step of a forecast filter: from <see cref="Period"/> after the forecast time on, values are averaged over
/// <see cref="Frequency"/> samples.
/// </summary>
public class ForecastFilterInput : InfluxEntity
{
    /// <summary>
    /// Gets or sets the offset from the forecast time at which this step starts.
    /// </summary>
    public TimeSpan Period { get; set; }

    /// <summary>
    /// Gets or sets the number of samples averaged together.
    /// </summary>
    public int Frequency { get; set; }
}

/// <summary>
/// Maps a catchment of a hydrology model to the node of a hydraulic model that receives its flow.
/// </summary>
public class HydraulicModelCatchmentMapping : InfluxEntity
{
    /// <summary>
    /// Gets or sets the catchment identifier (sub-catchment tag of the hydrology model output).
    /// </summary>
    public string CatchmentId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the receiving node.
    /// </summary>
    public string NodeId { get; set; }
}

/// <summary>
/// Declares the form metadata of the types of a module.
/// </summary>
public interface IFormMetadataBuilder
{
    /// <summary>
    /// Declares the form metadata in <paramref name="metadataService"/>.
    /// </summary>
    void Configure(IFormMetadataService metadataService);
}

/// <summary>
/// Collects the form metadata of types.
/// </summary>
public interface IFormMetadataService
{
    /// <summary>
    /// Starts declaring the form of type <typeparamref name="T"/>.
    /// </summary>
    FormTypeMetadataBuilder<T> ForType<T>(AllFieldsBehavior allFieldsBehavior = AllFieldsBehavior.ShowAllByDefault);
}

/// <summary>
/// In-memory <see cref="IFormMetadataService"/> that keeps every declaration.
/// </summary>
public class FormMetadataService : IFormMetadataService
{
    private readonly List<FormTypeMetadata> declarations = new List<FormTypeMetadata>();

    /// <summary>
    /// Gets the declarations, one per <see cref="ForType{T}"/> call, in call order.
    /// </summary>
    public IReadOnlyList<FormTypeMetadata> Declarations => declarations;

    /// <inheritdoc />
    public FormTypeMetadataBuilder<T> ForType<T>(AllFieldsBehavior allFieldsBehavior = AllFieldsBehavior.ShowAllByDefault)
    {
        var metadata = new FormTypeMetadata(typeof(T), allFieldsBehavior);
        declarations.Add(metadata);
        return new FormTypeMetadataBuilder<T>(metadata);
    }
}

/// <summary>
/// The form declared for a type: its default field behaviour and its root group.
/// </summary>
public class FormTypeMetadata
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FormTypeMetadata"/> class.
    /// </summary>
    public FormTypeMetadata(Type type, AllFieldsBehavior allFieldsBehavior)
    {
        Type = type;
        AllFieldsBehavior = allFieldsBehavior;
        Root = new FormGroupMetadata(null, null, true, false);
    }

    /// <summary>
    /// Gets the type the form is for.
    /// </summary>
    public Type Type { get; }

    /// <summary>
    /// Gets the default field behaviour.
    /// </summary>
    public AllFieldsBehavior AllFieldsBehavior { get; }

    /// <summary>
    /// Gets or sets a value indicating whether arrays of this type are shown as tables.
    /// </summary>
    public bool UseTableModeInArray { get; set; }

    /// <summary>
    /// Gets the root group (unnamed), which holds the fields and groups declared outside any group.
    /// </summary>
    public FormGroupMetadata Root { get; }
}

/// <summary>
/// A group of a form: its fields and nested groups, in declaration order.
/// </summary>
public class FormGroupMetadata
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FormGroupMetadata"/> class.
    /// </summary>
    public FormGroupMetadata(FormGroupMetadata parent, string name, bool isExpanded, bool isComputedSeriesGroup)
    {
        Parent = parent;
        Name = name;
        IsExpanded = isExpanded;
        IsComputedSeriesGroup = isComputedSeriesGroup;
    }

    /// <summary>
    /// Gets the enclosing group; null for the root group.
    /// </summary>
    public FormGroupMetadata Parent { get; }

    /// <summary>
    /// Gets the group name; null for the root group and the computed series group.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets a value indicating whether the group is expanded when the form opens.
    /// </summary>
    public bool IsExpanded { get; }

    /// <summary>
    /// Gets a value indicating whether the group holds the computed series.
    /// </summary>
    public bool IsComputedSeriesGroup { get; }

    /// <summary>
    /// Gets the fields declared directly in this group.
    /// </summary>
    public Collection<FormFieldMetadata> Fields { get; } = new Collection<FormFieldMetadata>();

    /// <summary>
    /// Gets the nested groups.
    /// </summary>
    public Collection<FormGroupMetadata> Groups { get; } = new Collection<FormGroupMetadata>();
}

/// <summary>
/// A field declared shown or hidden in a form.
/// </summary>
public class FormFieldMetadata
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FormFieldMetadata"/> class.
    /// </summary>
    public FormFieldMetadata(string propertyName, bool isVisible)
    {
        PropertyName = propertyName;
        IsVisible = isVisible;
    }

    /// <summary>
    /// Gets the property path (dot separated for a nested property).
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Gets a value indicating whether the field is shown.
    /// </summary>
    public bool IsVisible { get; }
}

/// <summary>
/// Fluent builder of the form of type <typeparamref name="T"/>. Groups nest: each <see cref="BeginGroup"/>
/// opens a group inside the current one and <see cref="EndGroup"/> closes the current one.
/// </summary>
public class FormTypeMetadataBuilder<T>
{
    private FormGroupMetadata current;

    /// <summary>
    /// Initializes a new instance of the <see cref="FormTypeMetadataBuilder{T}"/> class.
    /// </summary>
    public FormTypeMetadataBuilder(FormTypeMetadata metadata)
    {
        Metadata = metadata;
        current = metadata.Root;
    }

    /// <summary>
    /// Gets the metadata being declared.
    /// </summary>
    public FormTypeMetadata Metadata { get; }

    /// <summary>
    /// Opens a group inside the current one.
    /// </summary>
    public FormTypeMetadataBuilder<T> BeginGroup(string name, bool isExpanded = true)
    {
        return Open(new FormGroupMetadata(current, name, isExpanded, false));
    }

    /// <summary>
    /// Opens the group of the computed series inside the current one.
    /// </summary>
    public FormTypeMetadataBuilder<T> BeginComputedSeriesGroup()
    {
        return Open(new FormGroupMetadata(current, null, true, true));
    }

    /// <summary>
    /// Closes the current group.
    /// </summary>
    public FormTypeMetadataBuilder<T> EndGroup()
    {
        if (current.Parent == null)
        {
            throw new InvalidOperationException("EndGroup called on the form of " + typeof(T).Name + " with no open group.");
        }

        current = current.Parent;
        return this;
    }

    /// <summary>
    /// Shows a field in the current group.
    /// </summary>
    public FormTypeMetadataBuilder<T> Show(Expression<Func<T, object>> property)
    {
        current.Fields.Add(new FormFieldMetadata(GetPropertyName(property), true));
        return this;
    }

    /// <summary>
    /// Hides a field.
    /// </summary>
    public FormTypeMetadataBuilder<T> Hide(Expression<Func<T, object>> property)
    {
        current.Fields.Add(new FormFieldMetadata(GetPropertyName(property), false));
        return this;
    }

    /// <summary>
    /// Shows arrays of this type as tables.
    /// </summary>
    public FormTypeMetadataBuilder<T> UseTableModeInArray()
    {
        Metadata.UseTableModeInArray = true;
        return this;
    }

    private FormTypeMetadataBuilder<T> Open(FormGroupMetadata group)
    {
        current.Groups.Add(group);
        current = group;
        return this;
    }

    private static string GetPropertyName(Expression<Func<T, object>> property)
    {
        ArgumentNullException.ThrowIfNull(property);

        var body = property.Body;
        while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
        {
            body = unary.Operand;
        }

        var names = new Stack<string>();
        while (body is MemberExpression member)
        {
            names.Push(member.Member.Name);
            body = member.Expression;
        }

        if (body is not ParameterExpression || names.Count == 0)
        {
            throw new ArgumentException("The expression must select a property of " + typeof(T).Name + ": " + property, nameof(property));
        }

        return string.Join(".", names);
    }
}
