/*
 * Builds randomized button comparers. A static table maps each core comparer type to a factory
 * that takes a random source and a sort type, and each factory fills the constructor with either a
 * random flag or a random priority map. RandomComparer picks one of these factories.
 * ReplacementComparer and ResolveReplacementComparerGenerator make a comparer with the same core
 * type as an existing one by peeling off its proxy layers. With ComplexGeneration on, the factory
 * they return also rewraps the fresh core in the same proxy layers and may carry over parts of the
 * old core's priority order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.AlphaGo.Comparers.Property;
using Assets.Scripts.AlphaGo.Models;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Game;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlphaGo.Comparers
{
  using AbstractProxyComparer = Proxy.AbstractProxyComparer;

  public sealed class ComparerGenerator
  {
    /// <summary>
    /// A public mutable switch that is read on every ResolveReplacementComparerGenerator call. When
    /// it is false, replacements are bare core comparers with no proxy layers and no inherited
    /// order.
    /// </summary>
    public static bool ComplexGeneration = true;
    /// <summary>
    /// Keyed by concrete core comparer type. If a core type is missing here, the indexer lookups in
    /// ResolveReplacementComparerGenerator throw KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<Type, Func<IRandom, SortType, IButtonComparer>> Generator;
    /// <summary>
    /// A snapshot of the table's keys, taken once in the static constructor, that RandomComparer
    /// draws from. Entries added to Generator later do not appear in this list.
    /// </summary>
    public static readonly List<Type> ComparerTypes;

    static ComparerGenerator()
    {
      // Proxy types are not listed here. In this file they are only rebuilt around a fresh core by
      // ResolveReplacementComparerGenerator, through each proxy's New.
      Generator = new Dictionary<Type, Func<IRandom, SortType, IButtonComparer>>
      {{typeof(ButtonAndDirectionComparer),       NewButtonAndDirectionComparer},
       {typeof(ButtonsInDirectionComparer),       NewButtonsInDirectionComparer},
       {typeof(ButtonsPointingAtComparer),        NewButtonsPointingAtComparer},
       {typeof(CountOfDirectionLeftComparer),     NewCountOfDirectionLeftComparer},
       {typeof(CountOfTypeLeftComparer),          NewCountOfTypeLeftComparer},
       {typeof(DirectionComparer),                NewDirectionComparer},
       {typeof(DisableCountComparer),             NewDisableCountComparer},
       {typeof(DraggableComparer),                NewDraggableComparer},
       {typeof(HasNeighborComparer),              NewHasNeighborComparer},
       {typeof(InteractableComparer),             NewInteractableComparer},
       {typeof(InteractableCountComparer),        NewInteractableCountComparer},
       {typeof(InteractableOfCountComparer),      NewInteractableOfCountComparer},
       {typeof(MustUseComparer),                  NewMustUseComparer},
       {typeof(StrictNeighborCountComparer),      NewStrictNeighborCountComparer},
       {typeof(NeighborCountComparer),            NewNeighborCountComparer},
       {typeof(RemoveableComparer),               NewRemoveableComparer},
       {typeof(TappableComparer),                 NewTappableComparer},
       {typeof(TypeComparer),                     NewTypeComparer},
       {typeof(UseableComparer),                  NewUseableComparer},
       {typeof(XCoordinateComparer),              NewXCoordinateComparer},
       {typeof(YCoordinateComparer),              NewYCoordinateComparer}};

      ComparerTypes = Generator.Keys.ToList();
    }

    public static Func<IRandom, SortType, IButtonComparer> RandomComparer()
    {
      // Draws from the shared WallNetRandom instance, not from a caller-supplied IRandom. The
      // returned factory is later run with whatever IRandom its caller passes.
      var comparerType = WallNetRandom.Instance.Next(ComparerTypes);
      return Generator[comparerType];
    }

    public static IButtonComparer ReplacementComparer(IButtonComparer comparer)
    {
      var generator = ResolveReplacementComparerGenerator(comparer);
      IRandom random = WallNetRandom.Instance;
      // A null comparer gets a random factory and a random SortType. A non-null one keeps its
      // SortType, which for a proxy is the SortType its core was built with.
      return generator(random, comparer != null ? comparer.SortType : random.NextEnum<SortType>());
    }

    public static Func<IRandom, SortType, IButtonComparer> ResolveReplacementComparerGenerator(
      IButtonComparer comparer)
    {
      // With no comparer to copy, the result is a plain random core factory with no proxy layers.
      if (comparer == null)
        return RandomComparer();
      AbstractProxyComparer proxy;
      if (ComplexGeneration)
      {
        // Proxy constructors are collected outermost first, so reading them in pop order rewraps
        // the new core innermost first and rebuilds the same nesting order.
        Stack<Func<IButtonComparer, IButtonComparer>> generators;
        generators = new Stack<Func<IButtonComparer, IButtonComparer>>();
        // Walks down the Core chain. For A(B(core)), this pushes A.New and then B.New, and leaves
        // comparer pointing at the innermost core.
        while (comparer is AbstractProxyComparer)
        {
          proxy = (AbstractProxyComparer) comparer;
          generators.Push(proxy.New);
          comparer = proxy.Core;
        }
        // Captured once, so each call of the returned factory builds a new core of this same type.
        // The closure also keeps the old core in comparer so its order can be read below.
        var comparerType = comparer.GetType();
        return delegate(IRandom random, SortType sortType) {
          var newComparer  = Generator[comparerType](random, sortType);
          var oldOrdered = comparer as AbstractOrderedButtonComparer;
          var newOrdered = newComparer as AbstractOrderedButtonComparer;
          // Applies only when both cores are ordered comparers. Each key of the new order
          // independently takes the old value when the draw is above 0.5. For example, an old Up
          // priority of 3 with a draw of 0.7 makes the new Up priority 3. The keys are copied to
          // an array first because the dictionary is written to inside the loop.
          if (oldOrdered != null && newOrdered != null)
          {
            var oldOrder = oldOrdered.Order;
            foreach (var valueType in newOrdered.Order.Keys.ToArray())
              if (0.5 < random.NextDouble())
                newOrdered.Order[valueType] = oldOrder[valueType];
          }
          // Read without popping, so every call of this factory gets all the layers.
          foreach (var generator in generators)
            newComparer = generator(newComparer);
          return newComparer;
        };
      }
      // Without ComplexGeneration, all proxies are dropped and the factory of the innermost core
      // type is returned. The replacement's settings then come entirely from a fresh random draw.
      while (comparer is AbstractProxyComparer) {
        proxy    = (AbstractProxyComparer) comparer;
        comparer = proxy.Core;
      }
      return Generator[comparer.GetType()];
    }

    /// <summary>
    /// Each factory below passes its comparer either a random bool or, for the
    /// button-and-direction, direction and type comparers, a random priority map from
    /// GeneratePriority. The caller's sort type is passed along unchanged.
    /// </summary>
    private static StrictNeighborCountComparer NewStrictNeighborCountComparer(
      IRandom random, SortType sortType)
      => new StrictNeighborCountComparer(random.NextBool(), sortType);

    private static ButtonAndDirectionComparer NewButtonAndDirectionComparer(
      IRandom random, SortType sortType)
      => new ButtonAndDirectionComparer(GeneratePriority<ButtonAndDirection>(random), sortType);

    private static ButtonsInDirectionComparer NewButtonsInDirectionComparer
      (IRandom random, SortType sortType)
      => new ButtonsInDirectionComparer(random.NextBool(), sortType);

    private static ButtonsPointingAtComparer NewButtonsPointingAtComparer
      (IRandom random, SortType sortType)
      => new ButtonsPointingAtComparer(random.NextBool(), sortType);

    private static CountOfDirectionLeftComparer NewCountOfDirectionLeftComparer(
      IRandom random, SortType sortType)
      => new CountOfDirectionLeftComparer(random.NextBool(), sortType);

    private static CountOfTypeLeftComparer NewCountOfTypeLeftComparer(
      IRandom random, SortType sortType)
      => new CountOfTypeLeftComparer(random.NextBool(), sortType);

    private static DirectionComparer NewDirectionComparer(IRandom random, SortType sortType)
      => new DirectionComparer(GeneratePriority<Direction>(random), sortType);

    private static DisableCountComparer NewDisableCountComparer(IRandom random, SortType sortType)
      => new DisableCountComparer(random.NextBool(), sortType);

    private static DraggableComparer NewDraggableComparer(IRandom random, SortType sortType)
      => new DraggableComparer(random.NextBool(), sortType);

    private static InteractableComparer NewInteractableComparer(IRandom random, SortType sortType)
      => new InteractableComparer(random.NextBool(), sortType);

    private static InteractableCountComparer NewInteractableCountComparer(
      IRandom random, SortType sortType)
      => new InteractableCountComparer(random.NextBool(), sortType);

    private static InteractableOfCountComparer NewInteractableOfCountComparer(
      IRandom random, SortType sortType)
      => new InteractableOfCountComparer(random.NextBool(), sortType);

    private static HasNeighborComparer NewHasNeighborComparer(
      IRandom random, SortType sortType)
      => new HasNeighborComparer(random.NextBool(), sortType);

    private static MustUseComparer NewMustUseComparer(IRandom random, SortType sortType)
      => new MustUseComparer(random.NextBool(), sortType);

    private static NeighborCountComparer NewNeighborCountComparer(IRandom random, SortType sortType)
      => new NeighborCountComparer(random.NextBool(), sortType);

    private static RemoveableComparer NewRemoveableComparer(IRandom random, SortType sortType)
      => new RemoveableComparer(random.NextBool(), sortType);

    private static TappableComparer NewTappableComparer(IRandom random, SortType sortType)
      => new TappableComparer(random.NextBool(), sortType);

    private static TypeComparer NewTypeComparer(IRandom random, SortType sortType)
      => new TypeComparer(GeneratePriority<ButtonType>(random), sortType);

    private static UseableComparer NewUseableComparer(IRandom random, SortType sortType)
      => new UseableComparer(random.NextBool(), sortType);

    private static XCoordinateComparer NewXCoordinateComparer(IRandom random, SortType sortType)
      => new XCoordinateComparer(random.NextBool(), sortType);

    private static YCoordinateComparer NewYCoordinateComparer(IRandom random, SortType sortType)
      => new YCoordinateComparer(random.NextBool(), sortType);

    /// <summary>
    /// Gives every value of enum T a priority from random.Next(0, 2n), where n is the number of
    /// values. For a four-value enum the upper argument is 8, so priorities can tie and leave gaps.
    /// </summary>
    private static Dictionary<T, Int32> GeneratePriority<T>(IRandom random)
      where T : struct
    {
      // The struct constraint does not require an enum, and Enum.GetValues throws
      // ArgumentException for a non-enum T. An enum with two names for one value would produce a
      // duplicate key, and ToDictionary would then throw.
      var order = Enum.GetValues(typeof(T)).OfType<T>().ToList();
      return order.ToDictionary(value => value, _ => random.Next(0, order.Count * 2));
    }
  }
}
