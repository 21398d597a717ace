/*
 * Emits particles on each tap, with bursts growing under rapid tapping: each tap raises
 * MinParticles by 2, and each fixed step lowers it by 1, never below 1.
 */
using Assets.Scripts.Core;
using Assets.Scripts.UI.Buttons;
using JetBrains.Annotations;
using UnityEngine;
using Math = System.Math;
using Random = Assets.Scripts.Core.Random;

namespace Assets.Scripts.Utility
{
    [RequireComponent(typeof(ParticleSystem))]
    [UsedImplicitly]
    public sealed class TapToEmitParticles : AbstractUIButton
    {
        public int MinParticles = 1;
        private ParticleSystem _system;

        public override void Tap()
        {
            MinParticles += 2;
            // Starting from 1, a tap raises the base to 3 and the count comes from Next(3, 5).
            _system.Emit(Random.PcgRandom.Instance.Next(MinParticles, MinParticles + 2));
        }

        private void FixedUpdate()
        {
            MinParticles = Math.Max(1, MinParticles - 1);
        }

        /// <summary>
        /// Unusable until Start has fetched the particle system.
        /// </summary>
        protected override bool InternalUseable => _system != null;

        protected override void Start()
        {
            base.Start();
            _system = this.GetComponent<ParticleSystem>();
        }
    }
}
