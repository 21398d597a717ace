/*
 * Base for proxies that compare two buttons through the sets of related buttons each one expands
 * to, rather than through the buttons themselves. Compare maps both sets through the core's
 * property resolver. Over every left–right pair, it adds one when the left value is greater and
 * subtracts one when it is smaller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public abstract class AbstractMultiInteractionProxy : AbstractProxyComparer
  {
    [IgnoreDataMember]
    protected readonly Func<Button, IEnumerable<Button>> Expander;

    protected AbstractMultiInteractionProxy
    (IButtonComparer core, Func<Button, IEnumerable<Button>> enumerablePropertyResolver)
      : base(core, core.PropertyResolver) {
      if (enumerablePropertyResolver == null)
        throw new ArgumentNullException(nameof(enumerablePropertyResolver));
      Expander = enumerablePropertyResolver;
    }

    public override Int32 Compare(Button lhs, Button rhs)
    {
      if (ReferenceEquals(lhs, rhs)) return 0;
      // A null button sorts after any non-null button.
      if (lhs                 == null) return 1;
      if (rhs                 == null) return -1;
      var                         compareValue = 0;
      Int32[]                     rhsExpanded;
      Int32 count = 0, index = 0, difference = 0;
      // The right values are materialized once because they are scanned again for every left
      // value. The left side is enumerated lazily. For example, left values {2, 5} against right
      // {3} give -1 and then +1, so the result is 0. An empty set on either side also gives 0.
      rhsExpanded   = Expander(rhs).Select(PropertyResolver).ToArray();
      count         = rhsExpanded.Length;
      foreach (var lhsValue in Expander(lhs).Select(PropertyResolver))
      {
        for (index = 0; index < count; index++)
        {
          difference = lhsValue - rhsExpanded[index];
          if (difference < 0)
            compareValue--;
          else if (0 < difference)
            compareValue++;
        }
      }
      return compareValue;
    }
  }
}
