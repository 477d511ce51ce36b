/*
 * Imports the control rules of a SWMM project as rule entities under one hydraulic model, matching
 * each rule to an existing entity by its unique name. Property mappings registered through Add are
 * copied by reflection, then the ProcessEntity hook can set further values, so every Add must come
 * before Process. Process creates missing rules, updates changed ones through the import context,
 * and finally deletes this model's leftover rules of the handled type, sparing orifice, weir, pump
 * and outlet rules.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SWMM = FendaVia.Influx.Swmm.Project.Model;

#nullable enable

namespace FendaVia.Influx.Swmm.Configuration.Converter;

internal class SwmmHydraulicRuleConverter<TInfluxRule> where TInfluxRule : ControlRule
{
    private const string ControlPump = "Pump";
    private const string ControlLocal = "Local";
    private const string ControlDynamic = "Dynamic";

    /// <summary>
    /// SWMM property to entity property, filled by Add and read by ProcessProperties; keyed by the
    /// SWMM side, so each SWMM property maps to one target and a second Add for it is ignored.
    /// </summary>
    private readonly Dictionary<PropertyInfo, PropertyInfo> properties = new();

    /// <summary>
    /// Its Id decides which context entities belong to this converter, and it becomes the Parent of
    /// each rule created.
    /// </summary>
    private SwmmHydraulicModel model;

    private readonly SwmmProject project;

    protected SwmmHydraulicRuleConverter(SwmmHydraulicModel model, SwmmProject project) : this()
    {
        this.model = model;
        this.project = project;
    }

    private SwmmHydraulicRuleConverter()
    {
    }

    protected SwmmHydraulicModel Model
    {
        get
        {
            return this.model;
        }
        set
        {
            this.model = value;
        }
    }

    protected SwmmProject Project
    {
        get
        {
            return this.project;
        }
    }

    protected TInfluxRule[] Entities { get; private set; } = null!;

    protected EntityBase[] AllEntities { get; private set; } = null!;

    public static SwmmHydraulicRuleConverter<TInfluxRule> Create(SwmmHydraulicModel model, SwmmProject project)
    {
        return new SwmmHydraulicRuleConverter<TInfluxRule>(model, project);
    }

    /// <summary>
    /// Called for each rule after the mapped properties are copied; returning true makes Process
    /// pass an existing entity to UpdateEntity.
    /// </summary>
    public virtual bool ProcessEntity(IConfigurationImportContext context, SWMM.ControlRule swmm, TInfluxRule entity)
    {
        // Do nothing in the base class
        return false;
    }

    /// <summary>
    /// The result becomes both Name and UniqueIdentifier of new entities; a null rule or blank
    /// NameId throws NotSupportedException and aborts the whole Process.
    /// </summary>
    public virtual string GetUniqueName(SWMM.ControlRule swmmObject)
    {
        if (swmmObject != null && !string.IsNullOrWhiteSpace(swmmObject.NameId)) return swmmObject.NameId;
        else throw new NotSupportedException();
    }

    /// <summary>
    /// Both lambdas must be plain member access such as r =&gt; r.NameId; a body like r =&gt;
    /// (object)r.NameId is a conversion, not a MemberExpression, so the cast yields null and
    /// reading Member throws. A name with no matching property is skipped silently. Returns this
    /// for chaining.
    /// </summary>
    internal SwmmHydraulicRuleConverter<TInfluxRule> Add<TPropertySwmm, TPropertyI>(
        Expression<Func<SWMM.ControlRule, TPropertySwmm>> swmmExpression,
        Expression<Func<TInfluxRule, TPropertyI>> influxExpression)
    {
        string swmmName = (swmmExpression.Body as MemberExpression).Member.Name;
        string influxName = (influxExpression.Body as MemberExpression).Member.Name;

        var swmmProperty = typeof(SWMM.ControlRule).GetProperty(swmmName)!;
        var influxProperty = typeof(TInfluxRule).GetProperty(influxName)!;
        if (swmmProperty != null && influxProperty != null && !this.properties.ContainsKey(swmmProperty))
        {
            this.properties.Add(swmmProperty, influxProperty);
        }

        return this;
    }

    internal void Process(IConfigurationImportContext context)
    {
        this.AllEntities = context.AllEntities;
        this.Entities = context.AllEntities.Where(e => e.Parent != null && e.Parent.Id == this.model.Id).ToList().OfType<TInfluxRule>().ToArray();
        SWMM.ControlRule[] swmmObjects = this.project.ControlRules;

        context.ReportMessage(
            StringHelper.FormatCurrentCulture(
                SwmmResources.DiscoveredElements,
                swmmObjects.Length,
                typeof(TInfluxRule).Name));

        List<TInfluxRule> matchedEntities = new();
        foreach (SWMM.ControlRule swmmObject in swmmObjects)
        {
            string swmmUniqueName = this.GetUniqueName(swmmObject);
            // Two entities with the same identifier under this model stop the import, since the
            // rule cannot be matched to just one of them.
            var existing = this.Entities.Where(e => e.UniqueIdentifier == swmmUniqueName).ToList();
            if (existing.Count > 1)
            {
                throw new NotSupportedException();
            }

            TInfluxRule entity = default!;
            bool isNew = false;
            bool entityChange = false;
            if (existing.Count == 0)
            {
                // The cast through object throws InvalidCastException at run time when the created
                // class is not a TInfluxRule.
                switch (swmmObject.RuleType)
                {
                    case SWMM.ControlRule.ControlRuleType.Dynamic:
                        // A dynamic rule read from the file is not bound to a link entity, so it is kept as
                        // fixed text, like a local rule.
                        entity = (TInfluxRule)(object)new RuleLocal();
                        break;
                    case SWMM.ControlRule.ControlRuleType.Local:
                        entity = (TInfluxRule)(object)new RuleLocal();
                        break;
                    case SWMM.ControlRule.ControlRuleType.Pump:
                        entity = (TInfluxRule)(object)new RulePumpGroup();
                        break;
                    default:
                        throw new NotSupportedException();
                }

                entity.Parent = this.model;
                entity.Name = swmmUniqueName;
                entity.UniqueIdentifier = swmmUniqueName;

                isNew = true;
            }
            else
            {
                entity = existing.First();
            }

            // Both calls run before the OR, so ProcessEntity is never skipped when properties have
            // already changed.
            bool changedProperties = this.ProcessProperties(swmmObject, entity);
            bool changedEntity = this.ProcessEntity(context, swmmObject, entity);
            entityChange = changedProperties || changedEntity;

            if (isNew)
            {
                context.AddEntity(entity);
            }
            else
            {
                if (entityChange)
                {
                    context.UpdateEntity(entity);
                }
            }

            matchedEntities.Add(entity);
        }

        // Deletion compares by Id against the entities matched above. Example: the model holds
        // rules A and B but the file lists only A, so B is deleted, while an orifice rule C would
        // be kept.
        foreach (var unusedEntity in context.AllEntities.Where(e => e.Parent != null && e.Parent.Id == this.model.Id).OfType<TInfluxRule>().Where(e => e is not OrificeRule && e is not WeirRule && e is not PumpRule && e is not OutletRule)) // all rules, but not orifice/weir/pump/outlet
        {
            if (!matchedEntities.Exists(c => c.Id == unusedEntity.Id))
            {
                context.DeleteEntity(unusedEntity);
            }
        }
    }

    /// <summary>
    /// Copies mapped values from the SWMM rule onto the entity and returns true if any value
    /// changed, a collection counting as changed when its items differ. A null SWMM value is
    /// skipped, so the entity keeps its current value.
    /// </summary>
    private bool ProcessProperties(SWMM.ControlRule swmm, TInfluxRule entity)
    {
        bool changed = false;
        foreach (var property in this.properties)
        {
            object swmmValue = property.Key.GetValue(swmm, null);
            object influxValue = property.Value.GetValue(entity, null);
            if (swmmValue == null) continue;
            try
            {
                if (property.Key.PropertyType.GetInterface(typeof(IEnumerable<>).FullName!) != null && property.Key.PropertyType != typeof(string))
                {
                    System.Collections.IEnumerable enumerable = (System.Collections.IEnumerable)swmmValue;
                    // For List<T>, Equals is reference equality, so distinct lists with equal
                    // items still enter here: for SWMM [a, b] and entity [a, b], changed stays
                    // false but the entity list is cleared and refilled.
                    if (!swmmValue.Equals(influxValue))
                    {
                        changed |= influxValue == null || !enumerable.Cast<object>().SequenceEqual(((System.Collections.IEnumerable)influxValue).Cast<object>());
                        object propertyValue = property.Value.GetValue(entity);
                        // The entity's own collection object is emptied and refilled in place
                        // through public Clear and Add methods found by reflection, so the
                        // property itself is never reassigned.
                        property.Value.PropertyType.GetMethod("Clear")!.Invoke(propertyValue, new object[0]);
                        foreach (object value in enumerable)
                        {
                            property.Value.PropertyType.GetMethod("Add")!.Invoke(propertyValue, new object[] { value });
                        }
                    }
                }
                else
                {
                    // Values are compared with boxed Equals, so 2.5 against 2.5 counts as
                    // unchanged; SetValue throws ArgumentException when the SWMM value's type does
                    // not fit the entity property.
                    if (!swmmValue.Equals(influxValue))
                    {
                        property.Value.SetValue(entity, swmmValue, null);
                        changed = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        return changed;
    }
}
