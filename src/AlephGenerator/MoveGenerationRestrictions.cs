/*
 * Holds serializable float probability settings that restrict move generation, with defaults
 * between 0.01 and 0.05. Every field is a DataMember, so DataContract serialization reads and
 * writes all ten, and Serializable opens the class to other serializers.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.AlephGenerator
{
    [Serializable]
    [DataContract]
    public sealed class MoveGenerationRestrictions
    {
        [DataMember]
        public float SwapTargetingSwapProbability = 0.05f;

        /// <summary>
        /// At 0.025 this default is half of the 0.05 swap-targeting-swap value.
        /// </summary>
        [DataMember]
        public float SwapTargetingNonDirectionProbability = 0.025f;

        [DataMember]
        public float DestroyDestroyingDestroyProbability = 0.01f;

        [DataMember]
        public float DestroyDestroyingEraseProbability = 0.01f;

        [DataMember]
        public float DestroyDestroyingSwapProbability = 0.01f;

        [DataMember]
        public float EraseErasingEraseProbability = 0.01f;

        [DataMember]
        public float EraseErasingDestroyProbability = 0.01f;

        [DataMember]
        public float EraseErasingSwapProbability = 0.01f;

        /// <summary>
        /// Both SolveableBySelf defaults are 0.05, five times the 0.01 used by each Destroy and
        /// Erase field.
        /// </summary>
        [DataMember]
        public float TwiceSolveableBySelfProbability = 0.05f;

        [DataMember]
        public float SolidSolveableBySelfProbability = 0.05f;
    }
}
