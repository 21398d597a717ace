/*
 * Mirrors an enum value onto an Animator by treating each enum member's name as a parameter name.
 * The constructor records the names of the animator's Bool and Trigger parameters. Setting Value
 * sets the bool named after the new value to true and the bools of every other recorded member to
 * false, skipping members with no matching parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.StateMachine
{
    public sealed class AnimatorEnumStateMachine<T>
        where T : struct
    {
        /// <summary>
        /// Built once per enum type T. The struct constraint does not exclude non-enum types, and
        /// for those Enum.GetValues throws when the type initializer runs.
        /// </summary>
        private static readonly T[] Values = Enum.GetValues(typeof(T))
                                                 .OfType<T>()
                                                 .ToArray();

        private readonly Animator _animator;
        private readonly HashSet<string> _availableBools = new HashSet<string>();

        private T _value;

        public AnimatorEnumStateMachine(Animator animator, T defaultValue = default(T))
        {
            _animator = animator ?? throw new ArgumentNullException(nameof(animator));

            foreach (var parameter in _animator.parameters)
            {
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Bool:
                    case AnimatorControllerParameterType.Trigger:
                        _availableBools.Add(parameter.name);
                        break;
                }
            }

            // The default is only stored: the animator's bools stay unchanged until Value is first
            // assigned.
            _value = defaultValue;
        }

        public Animator Animator => _animator;

        public T Value
        {
            get { return _value; }
            set
            {
                foreach (var possibleValue in Values)
                {
                    var boolName = possibleValue.ToString();

                    if (!_availableBools.Contains(boolName))
                    {
                        continue;
                    }

                    // Assigning Ordinary with parameters Ordinary and Replay gives
                    // SetBool("Ordinary", true) and SetBool("Replay", false). Every assignment
                    // rewrites all the bools, even when the value has not changed.
                    _animator.SetBool(boolName, value.Equals(possibleValue));
                }
                _value = value;
            }
        }
    }
}
