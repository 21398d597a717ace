/*
 * Chooses whether an item goes to the buffer's front (Prepend) or back (Append).
 */
namespace Assets.Scripts.Core.DataStructures
{
  public enum BufferAddMethod
  {
    Prepend,
    Append,
  }
}
