using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>Marks a string field as holding a localization term.</summary>
    public class I2TermAttribute : PropertyAttribute
    {
    }
}
