/*
 * Compares Locations by X and Y and hashes them as X*31+Y, through the one shared Instance, since
 * the constructor is private.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Models
{
    public sealed class LocationEqualityComparer : IEqualityComparer<Location>
    {
        private LocationEqualityComparer()
        {}

        public bool Equals(Location lhs, Location rhs)
        {
            return lhs.X == rhs.X && lhs.Y == rhs.Y;
        }

        public int GetHashCode(Location location)
        {
            // (2,5) hashes to 67. (1,0) and (0,31) both hash to 31, but Equals still tells them
            // apart.
            return location.X * 31 + location.Y;
        }

        public static readonly LocationEqualityComparer Instance =
            new LocationEqualityComparer();
    }
}
