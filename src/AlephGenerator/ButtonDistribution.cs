/*
 * Lets callers weight and draw ButtonType values through an EnumeratedDiscreteDistribution that is
 * keyed by int. The constructor turns each ButtonType key into an int with a byte cast.
 * TryGetProbability looks up one type's weight. Sample draws an int and casts it back through
 * byte.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlephGenerator
{
    public sealed class ButtonDistribution
    {
        private readonly EnumeratedDiscreteDistribution _distribution;

        public ButtonDistribution(
            Dictionary<ButtonType, double> probabilities
        )
        {
            _distribution = new EnumeratedDiscreteDistribution(
                probabilities
                    .ToDictionary(
                        buttonTypeAndProbability =>
                            ButtonTypeToInt(
                                buttonTypeAndProbability.Key
                            ),
                        buttonTypeAndProbability =>
                            buttonTypeAndProbability.Value
                    )
            );
        }

        public bool TryGetProbability(
            ButtonType buttonType,
            out double probability
        )
        {
            probability = _distribution.Probability(
                ButtonTypeToInt(buttonType)
            );

            // Any weight equal to zero gives false, though probability still holds the zero.
            return probability != 0;
        }

        public ButtonType Sample()
        {
            return IntToButtonType(_distribution.Sample());
        }

        private static int ButtonTypeToInt(
            ButtonType buttonType
        )
        {
            // The byte cast keeps only the low eight bits of the enum value, and IntToButtonType
            // depends on the same width to get the round trip back.
            return (byte) buttonType;
        }

        private static ButtonType IntToButtonType(int buttonType)
        {
            return (ButtonType) (byte) buttonType;
        }
    }
}
