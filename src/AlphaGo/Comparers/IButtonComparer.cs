using System;
using System.Collections.Generic;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers
{
    /// <summary>
    /// Orders buttons by one property; the solver tries buttons in that order.
    /// </summary>
    public interface IButtonComparer : IComparer<Button>
    {
        string Name { get; }

        /// <summary>Smaller property values sort first when set, larger ones when not.</summary>
        bool Stronger { get; }

        SortType SortType { get; }

        Func<Button, int> PropertyResolver { get; }

        /// <summary>The same kind of comparer around another one (proxies wrap it).</summary>
        IButtonComparer New(IButtonComparer other);
    }
}
