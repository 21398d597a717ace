/*
 * Common base for decorators that wrap an inner comparer. Each decorator inherits the core's
 * Stronger flag and SortType but may supply a different property resolver. Compare delegates to
 * the core by default. New must rebuild the same decorator around another comparer, which is how
 * ComparerGenerator rewraps fresh cores.
 */
using System;
using System.Runtime.Serialization;

using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public abstract class AbstractProxyComparer : AbstractButtonComparer
  {
    [DataMember]
    public readonly IButtonComparer Core;

    [DataMember]
    public override String Name => ProxyName;

    [DataMember]
    public abstract String ProxyName { get; }

    /// <summary>
    /// Produces the proxy name followed by a colon and the core's name, so stacked proxies yield a
    /// chained name.
    /// </summary>
    [IgnoreDataMember] protected String PrefixedCoreName => ":" + Core.Name;

    protected AbstractProxyComparer
    (IButtonComparer core, Func<Button, Int32> propertyResolver)
      : base(core.Stronger, core.SortType, propertyResolver) {
      this.Core = core;
    }

    public override Int32 Compare(Button lhs, Button rhs) => Core.Compare(lhs, rhs);
    public abstract override IButtonComparer New(IButtonComparer other);
  }
}
