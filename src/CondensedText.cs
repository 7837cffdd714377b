using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SevenUI
{
    /// <summary>Marks a label the policy compressed, so a second pass cannot compress it twice.</summary>
    internal sealed class CondensedText : MonoBehaviour { }
}
