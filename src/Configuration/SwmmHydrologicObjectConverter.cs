using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Configuration;

/// <summary>
/// Converteur de source SWMM vers l'entité influx
/// </summary>
internal class SwmmHydrologicObjectConverter<TSwmm, TInflux>
    where TSwmm : SwmmObject
    where TInflux : ISwmmEntity
{
    private SwmmHydrologicModel model;
    private readonly SwmmProject project;

    protected SwmmHydrologicObjectConverter(SwmmHydrologicModel model, SwmmProject project)
        : this()
    {
        this.model = model;
        this.project = project;
    }

    /// <summary>
    /// Ré-écrasement des propriétés de l'instance <see cref="TSwmm"/> vers l'instance <see cref="TInflux"/>
    /// </summary>
    private readonly Dictionary<PropertyInfo, PropertyInfo> properties =
        new Dictionary<PropertyInfo, PropertyInfo>();

    /// <summary>
    /// Constructor : SwmmHydrologicObjectConverter
    /// </summary>
    private SwmmHydrologicObjectConverter()
    {
    }

    /// <summary>
    /// Gets or sets the model
    /// </summary>
    protected SwmmHydrologicModel Model
    {
        get
        {
            return model;
        }

        set
        {
            model = value;
        }
    }

    /// <summary>
    /// Gets the project
    /// </summary>
    protected SwmmProject Project
    {
        get { return project; }
    }

    /// <summary>
    /// Gets the swmm entities
    /// </summary>
    protected TInflux[] Entities { get; private set; }

    /// <summary>
    /// Gets the all entities
    /// </summary>
    protected EntityBase[] AllEntities { get; private set; }

    /// <summary>
    /// Créatio de l'instance <see cref="FendaVia.Influx.Swmm.Configuration.SwmmHydrologicObjectConverter{TSwmm,TInflux}" />
    /// </summary>
    /// <param name="model">Modele cible</param>
    /// <param name="project">Projet SWMM source</param>
    /// <returns>Instance <see cref="FendaVia.Influx.Swmm.Configuration.SwmmHydrologicObjectConverter{TSwmm,TInflux}" /></returns>
    public static SwmmHydrologicObjectConverter<TSwmm, TInflux> Create(SwmmHydrologicModel model, SwmmProject project)
    {
        return new SwmmHydrologicObjectConverter<TSwmm, TInflux>(model, project);
    }

    /// <summary>
    /// Traitment des propriétés specifiques de l'objet
    /// </summary>
    /// <param name="context">Contexte de l'import</param>
    /// <param name="swmm">Objet source </param>
    /// <param name="entity">Entité cible</param>
    /// <returns>flag de modification du resultat</returns>
    public virtual bool ProcessEntity(IConfigurationImportContext context, TSwmm swmm, TInflux entity)
    {
        return false;
    }

    /// <summary>
    /// Renvoi du nom unique pour l'objet donné
    /// </summary>
    /// <param name="swmmObject">Objet source</param>
    /// <returns>Nom unique</returns>
    public virtual string GetUniqueName(TSwmm swmmObject)
    {
        if (swmmObject != null && !string.IsNullOrWhiteSpace(swmmObject.NameId))
        {
            return swmmObject.NameId;
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Ajout d'une propriétés à traiter lors de la convertion de l'objet
    /// </summary>
    /// <typeparam name="TPropertySwmm">Propriété objet source</typeparam>
    /// <typeparam name="TPropertyI">Propriété objet cible</typeparam>
    /// <param name="swmmExpression">Expression objet source</param>
    /// <param name="influxExpression">Expression objet cible</param>
    /// <returns>Instance en cours <see cref="FendaVia.Influx.Swmm.Configuration.SwmmHydrologicObjectConverter{TSwmm,TInflux}" /></returns>
    internal SwmmHydrologicObjectConverter<TSwmm, TInflux> Add<TPropertySwmm, TPropertyI>(
        Expression<Func<TSwmm, TPropertySwmm>> swmmExpression,
        Expression<Func<TInflux, TPropertyI>> influxExpression)
    {
        // Each expression must be a plain member access such as e => e.Area. Any other form makes
        // the cast yield null, and reading Member then throws.
        var propertyNameSwmm = (swmmExpression.Body as MemberExpression).Member.Name;
        var propertyNameInflux = (influxExpression.Body as MemberExpression).Member.Name;
        var propertySwmm = typeof(TSwmm).GetProperty(propertyNameSwmm);
        var propertyInflux = typeof(TInflux).GetProperty(propertyNameInflux);

        // A mapping whose property cannot be found by name on the type is skipped silently. A
        // second mapping for the same source property is ignored, so the first Add call wins.
        if (propertySwmm != null && propertyInflux != null)
        {
            if (!this.properties.ContainsKey(propertySwmm))
            {
                this.properties.Add(propertySwmm, propertyInflux);
            }
        }

        return this;
    }

    /// <summary>
    /// Traitement de l'import
    /// </summary>
    /// <param name="context">Contexte de l'import</param>
    internal void Process(IConfigurationImportContext context)
    {
        this.AllEntities = context.AllEntities;
        // Entities holds only this model's children of type TInflux, and AllEntities keeps the
        // full repository. Matching by unique identifier only looks inside this model, so a
        // same-named object under another model is never reused.
        this.Entities =
            context.AllEntities.Where(e => e.Parent != null && e.Parent.Id == this.model.Id).ToList().OfType<TInflux>()
                .ToArray();

        // Création
        var swmmObjects = 
            this.project.TimeSeries.OfType<TSwmm>().Union(
            this.project.Subcatchments.OfType<TSwmm>()).Union(
            this.project.Pollutant.OfType<TSwmm>()).Union(
            this.project.RainGauges.OfType<TSwmm>());

        // Count() enumerates the Union a first time, and the foreach enumerates it again. The
        // project lists must not change between these two passes.
        context.ReportMessage(
            StringHelper.FormatCurrentCulture(SwmmResources.DiscoveredElements, swmmObjects.Count(), typeof(TInflux).Name));

        // Liste des éléments
        var swmmEntities = new List<TInflux>();

        // Traitement des objet lu dans le projet
        foreach (var swmmObject in swmmObjects)
        {
            // Identifier du projet
            var swmmUniqueName = this.GetUniqueName(swmmObject);

            // Recherche de l'élément sur base de l'identifiant unique
            var entitiesFound = this.Entities.Where(e => e.UniqueIdentifier == swmmUniqueName).ToList();

            // Secours en cours de développement
            if (entitiesFound.Count > 1)
            {
                throw new NotSupportedException();
            }

            // Recherche sur base de l'identifiant unique
            TInflux entity = default(TInflux);
            var entityNew = false;
            var entityChanged = false;

            // Création ou mise à jour de l'element trouvé
            if (entitiesFound.Count == 0)
            {
                // A new entity is built through its parameterless constructor, so TInflux must
                // have one. Its Name and UniqueIdentifier both start as the SWMM name.
                entity = (TInflux)Activator.CreateInstance(typeof(TInflux));
                entity.Parent = this.model;
                entity.Name = swmmUniqueName;
                entity.UniqueIdentifier = swmmUniqueName;
                entityNew = true;
            }
            else
            {
                entity = entitiesFound.First();
            }

            // Uniformisation des propriétés
            var processPropertyChanged = this.ProcessProperties(swmmObject, entity);
            var processSpecificChanged = this.ProcessEntity(context, swmmObject, entity);
            entityChanged = processPropertyChanged || processSpecificChanged;

            // A new entity is always added, whether or not it changed. An existing entity is
            // updated only when one of the two steps reported a change.
            if (entityNew)
            {
                context.AddEntity(entity as EntityBase);
            }
            else if (entityChanged)
            {
                context.UpdateEntity(entity as EntityBase);
            }

            // Every matched or created entity is recorded here. The deletion pass below keeps
            // exactly these and removes the rest.
            swmmEntities.Add(entity);
        }

        // Suppression des éléments non retrouvés sur la dernière version du projet
        var entities = context.AllEntities.OfType<TInflux>().Cast<EntityBase>().Where(e => e.Parent.Id == this.model.Id).ToList();
        foreach (var entity in entities)
        {
            // An entity whose SWMM object no longer appears in the project is deleted. With an
            // empty project, every TInflux entity of this model is deleted.
            if (!swmmEntities.Exists(c => c.Id == entity.Id))
            {
                context.DeleteEntity(entity);
            }
        }
    }

    /// <summary>
    /// Copy des propriétés de <see cref="TSwmm" /> vers <see cref="TInflux" />
    /// </summary>
    /// <param name="swmm">SWMM instance</param>
    /// <param name="entity">Influx entity instance</param>
    /// <returns>Resultat de la copie</returns>
    private bool ProcessProperties(TSwmm swmm, TInflux entity)
    {
        var changed = false;

        foreach (var mapping in this.properties)
        {
            var valueSwmm = mapping.Key.GetValue(swmm, null);
            var valueInflux = mapping.Value.GetValue(entity, null);

            // A null source value leaves the target unchanged, so a value can be set by an import
            // but never cleared by one.
            if (valueSwmm != null)
            {
                try
                {
                    // Complex et et liste de valeur
                    if (mapping.Key.PropertyType.GetInterface(typeof(IEnumerable<>).FullName) != null
                        && mapping.Key.PropertyType != typeof(string))
                    {
                        var list = valueSwmm as IEnumerable;

                        // Equals here compares references for most collection types, so the target
                        // list is normally cleared and refilled on every run.
                        if (!valueSwmm.Equals(valueInflux))
                        {
                            changed |= valueInflux == null || !list.Cast<object>().SequenceEqual(((IEnumerable)valueInflux).Cast<object>());

                            var listValueInflux = mapping.Value.GetValue(entity);

                            mapping.Value.PropertyType.GetMethod("Clear").Invoke(listValueInflux, new object[] { });

                            foreach (var v in list)
                            {
                                mapping.Value.PropertyType.GetMethod("Add").Invoke(listValueInflux, new[] { v });
                            }
                        }
                    }
                    else if (!valueSwmm.Equals(valueInflux))
                    {
                        mapping.Value.SetValue(entity, valueSwmm, null);
                        changed = true;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        return changed;
    }
}
