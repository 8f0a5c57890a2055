/*
 * Declares a data-free Unity property attribute for tagging serialized fields.
 */
using UnityEngine;

namespace Evrerel.UnityLib
{
    public class SeedAttribute : PropertyAttribute
    {
        public SeedAttribute() : base()
        {
        }
    }
}
