/*
 * Stores a model's id, name, description and a flat list of node locations, filled pairwise from
 * links whose upstream and downstream nodes both have a location. Coordinates are not serialized
 * directly. Just before serializing, they are packed into a byte buffer holding a 32-bit count and
 * single-precision latitude/longitude pairs, and the buffer is dropped afterwards. After
 * deserializing, the buffer is unpacked into a new collection.
 */
namespace FendaVia.Influx.Swmm.Entities;

using System.Collections.ObjectModel;
using System.Runtime.Serialization;

/// <summary>
/// Represent the GIS view of a <see cref="SwmmHydraulicModel"/> to store.
/// </summary>
[DataContract(Namespace = SwmmModelNamespace.ValueV10)]
[LocalizableDisplayName(typeof(SwmmResources), nameof(SwmmResources.SwmmGis))]
public class SwmmGisModel : EntityBase
{
    /// <summary>
    /// Non-null only during a serialization pass.
    /// </summary>
    [IgnoreEntityGenerator]
    [DataMember(Name = "Values")]
    private byte[] valuesSerialized;

    public SwmmGisModel() => this.Coordinates = new Collection<Location>();

    public SwmmGisModel(SwmmHydraulicModel model, IEnumerable<LinkSwmm> links)
        : this()
    {
        this.Id = model.Id;

        this.Name = model.Name;
        this.Description = model.Description;

        // Skipping links with a missing node or location keeps entries paired, upstream at even
        // indexes and downstream at odd ones.
        var lks = links.Where(e => e.UpstreamNode != null && e.UpstreamNode.Location != null)
            .Where(e => e.DownstreamNode != null && e.DownstreamNode.Location != null);

        foreach (var link in lks)
        {
            this.Coordinates.Add(link.UpstreamNode.Location);
            this.Coordinates.Add(link.DownstreamNode.Location);
        }
    }

    public Collection<Location> Coordinates { get; private set; }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(this.Coordinates.Count);

            foreach (var coord in this.Coordinates)
            {
                writer.Write(Convert.ToSingle(coord.Latitude));
                writer.Write(Convert.ToSingle(coord.Longitude));
            }

            this.valuesSerialized = stream.ToArray();
        }
    }

    [OnSerialized]
    private void OnSerialized(StreamingContext context) => this.valuesSerialized = null;

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        this.Coordinates = new Collection<Location>();

        using (var stream = new MemoryStream(this.valuesSerialized))
        using (var reader = new BinaryReader(stream))
        {
            var count = reader.ReadInt32();

            for (var i = 0; i < count; i++)
            {
                // Arguments are read left to right, latitude then longitude as written, and come
                // back rounded to float precision.
                this.Coordinates.Add(new(reader.ReadSingle(), reader.ReadSingle()));
            }
        }

        this.valuesSerialized = null;
    }
}
