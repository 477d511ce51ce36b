namespace FendaVia.Influx.Swmm.Entities
{
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;

    /// <summary>
    /// Time series source fed by PollutionConnector; writes arrive through SaveResult, which also
    /// sets the acquisition status.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.PollutionDataSource))]
    public class PollutionDataSource : TimeSeriesDataConnectorSource<double>, IInfluxConnectorSource
    {
        public PollutionDataSource()
        {
            this.DataConnectorReference = new EntityReference<PollutionConnector>();
            this.PollutantReference = new EntityReference<Pollutant>();
        }

        /// <summary>
        /// Gets or sets the pollution data acquisition connector.
        /// </summary>
        /// <value> The connector. </value>
        public PollutionConnector DataConnector
        {
            get
            {
                return this.DataConnectorReference.Instance;
            }

            set
            {
                this.DataConnectorReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets or sets the pollutant.
        /// </summary>
        /// <value>
        /// The pollutant.
        /// </value>
        public Pollutant Pollutant
        {
            get
            {
                return this.PollutantReference.Instance;
            }

            set
            {
                this.PollutantReference.Instance = value;
            }
        }

        /// <summary>
        /// Throws on any access; callers going through IInfluxConnectorSource get AcquisitionStatus
        /// instead.
        /// </summary>
        public ConnectorStatus Status
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reflects the last status set by the connector on a successful save, so it stays at its
        /// default until the first save.
        /// </summary>
        ConnectorStatus IInfluxConnectorSource.Status => AcquisitionStatus;

        public ConnectorStatus AcquisitionStatus { get; set; }

        /// <summary>
        /// Gets the pollution data acquisition connector.
        /// </summary>
        /// <value> The connector. </value>
        protected override FendaVia.Em2s.DataConnector DataConnectorCore
        {
            // Gives the base class the connector that owns this source.
            get
            {
                return this.DataConnector;
            }
        }

        /// <summary>
        /// Gets or sets the pollution connector reference.
        /// </summary>
        /// <value>
        /// The connector reference.
        /// </value>
        [DataMember(Name = nameof(DataConnector))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.DataConnector))]
        private EntityReference<PollutionConnector> DataConnectorReference
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the pollutant reference.
        /// </summary>
        /// <value>
        /// The pollutant reference.
        /// </value>
        [DataMember(Name = nameof(Pollutant))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.Pollutant))]
        private EntityReference<Pollutant> PollutantReference
        {
            get; set;
        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            // A source without a connector is reported as a configuration error.
            context.CheckEntityReferenceIsNotNull(this, this.DataConnectorReference);
        }
    }
}
