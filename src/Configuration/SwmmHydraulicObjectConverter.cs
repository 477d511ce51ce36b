using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Swmm.Entities;
using FendaVia.Influx.Swmm.Project;
using FendaVia.Influx.Swmm.Project.Model;

namespace FendaVia.Influx.Swmm.Configuration
{
    /// <summary>
    /// Generic converter that adds, updates and deletes the entities under one hydraulic model so
    /// that they match the project objects of type TSwmm.
    /// </summary>
    internal class SwmmHydraulicObjectConverter<TSwmm, TInflux>
        where TSwmm : SwmmObject
        where TInflux : ISwmmEntity
    {
        private SwmmHydraulicModel model;
        private readonly SwmmProject project;

        /// <summary>
        ///     Inizializza una nuova istanza di <see cref="SwmmHydraulicConverter" />.
        /// </summary>
        /// <param name="model">Il modello generato dall'elaborazione Swmm.</param>
        /// <param name="project">Il progetto da cui generare il modello.</param>
        protected SwmmHydraulicObjectConverter(SwmmHydraulicModel model, SwmmProject project) : this()
        {
            this.model = model;
            this.project = project;
        }

        /// <summary>
        /// I campi da mappare sull'entity
        /// </summary>
        private readonly Dictionary<PropertyInfo, PropertyInfo> properties =
            new Dictionary<PropertyInfo, PropertyInfo>();

        /// <summary>
        ///     Inizializza una nuova istanza di <see cref="SwmmHydraulicConverter" />.
        /// </summary>
        private SwmmHydraulicObjectConverter()
        {
        }

        /// <summary>
        ///     Ottiene il modello Hydraulic generato dal progetto Swmm.
        /// </summary>
        protected SwmmHydraulicModel Model
        {
            get => this.model;
            set => this.model = value;
        }

        /// <summary>
        ///     Ottiene il progetto Swmm.
        /// </summary>
        protected SwmmProject Project
        {
            get { return this.project; }
        }

        /// <summary>
        ///     Inizializza una nuova istanza di <see cref="SwmmHydraulicConverter" />.
        /// </summary>
        public static SwmmHydraulicObjectConverter<TSwmm, TInflux> Create(SwmmHydraulicModel model,
            SwmmProject project)
        {
            return new SwmmHydraulicObjectConverter<TSwmm, TInflux>(model, project);
        }

        /// <summary>
        /// Process the reference entity (ProjectObject) to update the value entity (EntityBase)
        /// </summary>
        /// <param name="context">Il contesto di importazione</param>
        /// <param name="swmm">Il progetto dati Swmm.</param>
        /// <param name="entity">L'entità da modificare</param>
        public virtual bool ProcessEntity(IConfigurationImportContext context, TSwmm swmm, TInflux entity)
        {
            return false;
        }

        /// <summary>
        /// Ritorna l'identificatore univoco dell'oggetto Swmm
        /// </summary>
        /// <param name="swmmObject">L'oggetto Swmm</param>
        /// <returns>Identificatore univoco</returns>
        public virtual string GetUniqueName(TSwmm swmmObject)
        {
            // Null objects and blank names throw, because the name is the key that pairs an object
            // with its entity.
            if (swmmObject != null && !string.IsNullOrWhiteSpace(swmmObject.NameId))
            {
                return swmmObject.NameId;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Aggiunge un mapping tra due campi
        /// </summary>
        /// <param name="swmmExpression">Il campo dell'oggetto Swmm</param>
        /// <param name="influxExpression">Il campo influx corrispondente</param>
        /// <returns>The current</returns>
        internal SwmmHydraulicObjectConverter<TSwmm, TInflux> Add<TPropertySwmm, TPropertyI>(
            Expression<Func<TSwmm, TPropertySwmm>>
                swmmExpression,
            Expression<Func<TInflux, TPropertyI>> influxExpression)
        {
            // Both expressions must be plain member accesses such as x => x.Prop; any other body
            // makes the cast yield null and this line throws.
            var propSwmmName = (swmmExpression.Body as MemberExpression).Member.Name;
            var propInfluxName = (influxExpression.Body as MemberExpression).Member.Name;
            var propSwmm = typeof(TSwmm).GetProperty(propSwmmName);
            var propInflux = typeof(TInflux).GetProperty(propInfluxName);
            // Only the first mapping for a given source property is kept; later ones are ignored,
            // as are names that do not resolve to public properties.
            if (propSwmm != null && propInflux != null && !this.properties.ContainsKey(propSwmm))
            {
                this.properties.Add(propSwmm, propInflux);
            }

            return this;
        }

        /// <summary>
        /// Process
        /// </summary>
        /// <param name="context">the context</param>
        /// <param name="filter">Filtra gli oggetti Swmm sulla base di questa lista</param>
        internal void Process(IConfigurationImportContext context, string[] filter)
        {
            // Only entities whose parent is this model are candidates, so entities of other models
            // are never updated or deleted here.
            var entities = context.AllEntities.Where(e => e.Parent != null && e.Parent.Id == this.model.Id).OfType<TInflux>().ToArray();
            // All project collections are merged and filtered by type, so one converter picks up
            // TSwmm objects from whichever list holds them; Union also drops duplicates.
            var objects = this.project.ProjectLinks.OfType<TSwmm>().Union(this.project.ProjectNodes.OfType<TSwmm>().Union(this.project.ControlRules.OfType<TSwmm>().Union(this.project.Curves.OfType<TSwmm>().Union(this.project.TimeSeries.OfType<TSwmm>().Union(this.project.Patterns.OfType<TSwmm>().Union(this.project.Subcatchments.OfType<TSwmm>().Union(this.project.Pollutant.OfType<TSwmm>().Union(this.project.XSections.OfType<TSwmm>().Union(this.project.Transects.OfType<TSwmm>()))))))))).ToList();
            
            // An empty filter means every object; otherwise only objects whose name appears in the
            // filter are processed.
            if (filter.Length != 0)
            {
                objects = objects.Where(e => filter.Contains(e.NameId)).ToList();
            }

            // Objects whose name matches a tag marked as 2D are removed before processing, so any
            // existing entity for them ends up deleted below.
            if (this.project.Tags != null && this.project.Tags.Any(e => e.Is2D))
            {
                var tags = this.project.Tags.Where(e => e.Is2D);
                var excludeObjects = objects.Join(tags, obj => obj.NameId, tag => tag.Name,
                    (obj, tag) => obj);
                
                      // The join is materialized first because it reads from the list that Remove
                      // is changing.
                      excludeObjects.ToArray().ForEach(e =>
                    { 
                        objects.Remove(e); 
                    });

            }

            context.ReportMessage(StringHelper.FormatCurrentCulture(SwmmResources.DiscoveredElements,
            objects.Count, typeof(TInflux).Name));

            var newEntities = new List<TInflux>();
            foreach (var swmmObject in objects)
            {
                var swmmUniqueName = this.GetUniqueName(swmmObject);
                var existEntities = entities.Where(e => e.UniqueIdentifier == swmmUniqueName).ToList();

                // Names must identify at most one entity; two or more entities with the same
                // identifier stop the import.
                if (existEntities.Count > 1)
                {
                    throw new NotSupportedException();
                }

                // Permette di mantenere aggiornato il risultato di confronto delle proprietà
                // perchè su certi oggetti (es: links) le entity potrebbero essere separatamente modificate
                // nei dati sorgente (swmmkey)
                TInflux entity = default(TInflux);

                var isNew = false;
                var isChanged = false;

                if (existEntities.Count == 0)
                {
                    // New entities take the object's unique name as both name and identifier,
                    // which later runs use to find them again.
                    entity = (TInflux)Activator.CreateInstance(typeof(TInflux));
                    entity.Parent = this.model;
                    entity.Name = swmmUniqueName;
                    entity.UniqueIdentifier = swmmUniqueName;

                    isNew = true;
                }
                else
                {
                    entity = existEntities.First();
                }

                // Both steps run on every object, without short-circuit, so the entity is always
                // fully updated even when the first step already found a change.
                var isPropertiesChanged = this.ProcessProperties(swmmObject, entity);
                var isEntityChanged = this.ProcessEntity(context, swmmObject, entity);
                isChanged = isPropertiesChanged || isEntityChanged;

                // New entities are always added; existing ones are updated only when some value
                // changed.
                if (isNew)
                {
                    context.AddEntity(entity as EntityBase);
                }
                else if (isChanged)
                {
                    context.UpdateEntity(entity as EntityBase);
                }

                newEntities.Add(entity);
            }

            // Porzione di codice che cerca le entity corrispondenti a dati Swmm cancellati
            var toDeleted = entities.Cast<EntityBase>().Where(e => e.Parent.Id == this.model.Id).ToList();
            foreach (var entity in toDeleted)
            {
                // Any entity of this model not matched by a processed object is deleted, including
                // those excluded by the filter or the 2D tags.
                if (!newEntities.Exists(c => c.Id == entity.Id))
                {
                    context.DeleteEntity(entity);
                }
            }
        }

        /// <summary>
        /// Process
        /// </summary>
        /// <param name="context">the context</param>
        internal void Process(IConfigurationImportContext context)
        {
            this.Process(context, new string[] { });
        }

        /// <summary>
        /// Convert the proprties
        /// </summary>
        /// <param name="swmm">L'oggetto swmm</param>
        /// <param name="entity">l'entity condierata</param>
        /// <returns>Indica se ci sono stati cambiamenti</returns>
        private bool ProcessProperties(TSwmm swmm, TInflux entity)
        {
            var isChanged = false;

            foreach (var pair in this.properties)
            {
                var swmmValue = pair.Key.GetValue(swmm);
                var influxValue = pair.Value.GetValue(entity);
                // Null source values are skipped, so a property cleared in the project keeps its
                // old value on the entity.
                if (swmmValue != null)
                {
                    try
                    {
                        // Collections other than strings are copied item by item into the existing
                        // target collection, which needs public Clear and Add methods.
                        if (pair.Key.PropertyType.GetInterface(typeof(IEnumerable<>).FullName) != null && pair.Key.PropertyType != typeof(string))
                        {
                            var collection = (IEnumerable)swmmValue;

                            // A collection whose items differ from the entity's sets isChanged, so a
                            // change that touches only collections is reported and updated too.
                            if (!swmmValue.Equals(influxValue))
                            {
                                isChanged |= influxValue == null || !collection.Cast<object>().SequenceEqual(((IEnumerable)influxValue).Cast<object>());

                                // An array target has no Clear and Add, so it is replaced as a whole.
                                if (pair.Value.PropertyType.IsArray)
                                {
                                    pair.Value.SetValue(entity, swmmValue);
                                    continue;
                                }

                                var destination = pair.Value.GetValue(entity);
                                pair.Value.PropertyType.GetMethod("Clear").Invoke(destination, new object[] { });

                                foreach (var i in collection)
                                {
                                    pair.Value.PropertyType.GetMethod("Add").Invoke(destination, new[] { i });
                                }
                            }
                        }
                        else if (!object.Equals(swmmValue, influxValue))
                        {
                            // Scalars are compared with object.Equals, so boxed values of the same
                            // type and value count as unchanged.
                            pair.Value.SetValue(entity, swmmValue);
                            isChanged = true;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            return isChanged;
        }
    }
}
