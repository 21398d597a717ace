/*
 * Abstracts a random number source for int, bool, double, float and short values, with most types
 * offering overloads that take one bound or a min and max range.
 */
namespace Assets.Scripts.Core.Random
{
  public interface IRandom
  {
    int Next();
    int Next(int max);
    int Next(int min, int max);
    bool NextBool();
    double NextDouble();
    double NextDouble(double max);
    double NextDouble(double min, double max);
    float NextFloat();
    float NextFloat(float max);
    float NextFloat(float min, float max);
    short NextShort();
    short NextShort(short min);
    short NextShort(short min, short max);
  }
}
