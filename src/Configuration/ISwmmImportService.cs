/*
 * Updates entities under a target id from raw file bytes via an import context.
 */
#nullable enable

using FendaVia.Influx.Configuration;
using System;

namespace FendaVia.Influx.Swmm.Configuration;

public interface ISwmmImportService
{
    void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent);
}
