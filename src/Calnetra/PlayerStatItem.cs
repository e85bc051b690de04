/*
 * Plain pair of a stat's label and its display-ready value text.
 */
using UnityEngine;

namespace Calnetra
{
    public class PlayerStatItem
    {
        public string DescriptiveName { get; set; }
        public string ValueString { get; set; }
    }
}
