using UnityEngine;

namespace Assets.Scripts.Persistence
{
    public static class DaoExtensions
    {
        /// <summary>
        /// The component that DAO warnings are logged against. DAOs are not components, so it is
        /// null, as in the other DAOs' LoggingExtensions calls.
        /// </summary>
        public static readonly Component Logger = null;
    }
}
