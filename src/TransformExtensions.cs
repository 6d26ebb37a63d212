/*
 * Collects matching descendants of a transform by walking its hierarchy depth first, descending
 * into every child whether or not it matched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VirtualGreenPlanner
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Every descendant, at any depth, whose name or tag equals name.
        /// </summary>
        public static Transform[] FindChildren(this Transform parent, string name)
        {
            List<Transform> found = new List<Transform>();
            foreach (Transform child in parent)
            {
                if (child.name == name || child.tag == name)
                {
                    found.Add(child);
                }
                // A child's own matches follow it, so the array is in depth-first preorder; the
                // parent itself is never included.
                found.AddRange(child.FindChildren(name));
            }
            return found.ToArray();
        }
    }
}
