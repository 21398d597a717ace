/*
 * Makes sure a Persistence object and a Genome object exist when the scene loads: for each, if its
 * Load lookup returns null and a prefab is assigned, a copy of that prefab is instantiated. A
 * missing prefab assignment only raises a warning, and no copy is made for it.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.Persistence;
using Assets.Scripts.UI.Endless;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    /// <summary>
    /// Some singletons need to be seeded into the scene if they are not already there.
    /// </summary>
    public sealed class FindOrCreateSingletons : MonoBehaviour
    {
        public GameObject Persistence;
        public GameObject Genome;
        
        [UsedImplicitly]
        private void Awake()
        {
            if (!this.Persistence)
            {
                this.LogWarn("No Persistence assigned.");
            }

            if (!this.Genome)
            {
                this.LogWarn("No Genome assigned.");
            }

            // The check runs in Awake so the copy exists before objects loaded alongside this one
            // reach Start; it is placed far from the origin, at -1000 on every axis.
            if (Assets.Scripts.Persistence.Persistence.Load(this) == null && this.Persistence)
            {
                this.Log("Persistence not found, creating from scratch.");
                Instantiate(this.Persistence, new Vector3(-1000, -1000, -1000), Quaternion.identity);
            }
            else
            {
                this.Log("Persistence found, no need to re-create.");
            }

            if (Assets.Scripts.UI.Endless.Genome.Load(this) == null && this.Genome)
            {
                this.Log("Genome not found, creating from scratch.");
                Instantiate(this.Genome, new Vector3(-1000, -1000, -1000), Quaternion.identity);
            }
            else
            {
                this.Log("Genome found, no need to re-create.");
            }
        }
    }
}
