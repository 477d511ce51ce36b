namespace FendaVia.Influx.Swmm;

/// <summary>
/// Record equality: options with identical Start, End and Step compare equal.
/// </summary>
public record SwmmTimeQueryOptions
{
  /// <summary>
  /// Simulation start
  /// </summary>
  public DateTime Start { get; init; }

  /// <summary>
  /// Simulation end
  /// </summary>
  public DateTime End { get; init; }

  /// <summary>
  /// Minimum zeitlicher Abstand der Zeitstufen
  /// </summary>
  public TimeSpan Step { get; init; }
}
