/*
 * Log severity levels in the order Message, Warning, Error, with implicit values 0, 1 and 2.
 */
namespace UberLogger
{
  public enum LogSeverity
  {
    Message,
    Warning,
    Error,
  }
}
