using UnityEngine;

namespace UberLogger
{
  /// <summary> Implementers can filter logs by implementing this interface. </summary>
  public interface IFilter
  {
    /// <summary>
    /// params lets callers pass no extra arguments, giving par as an empty array.
    /// </summary>
    bool ApplyFilter(string channel, Object source, LogSeverity severity, object message,
                     params object[] par);
  }
}
