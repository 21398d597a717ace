using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UberLogger
{
  /// <summary>
  /// Interface that represents a log output target
  /// </summary>
  public interface ILogger
  {
    /// <summary>
    /// Each output target receives the whole entry as one LogInfo.
    /// </summary>
    void Log(LogInfo logInfo);
  }
}
