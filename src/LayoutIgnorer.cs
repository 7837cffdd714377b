using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>
    /// Takes a child out of automatic layout.
    /// </summary>
    internal sealed class LayoutIgnorer : MonoBehaviour, ILayoutIgnorer
    {
        /// <summary>
        /// Always true, so a layout group on the parent skips this child and leaves its rect as
        /// set.
        /// </summary>
        public bool ignoreLayout => true;
    }
}
