using System.Collections.Generic;
using UnityEngine;
namespace SevenUI
{
    /// <summary>Colors by their four bytes, packed into the hash.</summary>
    internal sealed class Color32Comparer : IEqualityComparer<Color32>
    {
        public bool Equals(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;

        /// <summary>
        /// Each channel has its own byte, so two colors share a hash only when they are equal.
        /// </summary>
        public int GetHashCode(Color32 color) =>
            (color.r << 24) | (color.g << 16) | (color.b << 8) | color.a;
    }
}
