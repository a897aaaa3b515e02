/*
 * Runs the bow pass over Shield objects with their own MeshSet, handing every child MeshFilter,
 * including inactive ones, to Swap with the civ.
 */
using System;
using UnityEngine;

namespace HeianMod
{
    /// <summary>
    /// Visuel des boucliers des garnison — même mécanisme que BowMeshes.
    /// </summary>
    internal static class ShieldMeshes
    {
        static readonly MeshSet set = new MeshSet("shields",
            "Weapons_Shield_1", "Weapons_Shield_2", "Weapons_Shield_3");

        /// <summary>
        /// Stays true after the first nonzero count, so later calls still swap but log nothing.
        /// </summary>
        private static bool logged;

        internal static void Apply(Civ civ)
        {
            try
            {
                int n = 0;
                foreach (var s in UnityEngine.Object.FindObjectsOfType<Voxels.TowerDefense.Shield>())
                    foreach (var mf in s.GetComponentsInChildren<MeshFilter>(true))
                        if (set.Swap(mf, civ)) n++;

                if (n > 0 && !logged)
                {
                    logged = true;
                    HeianPlugin.Log.LogInfo("Boucliers tate : " + n);
                }
            }
            catch (Exception e)
            {
                // The exception ends this pass here and never reaches the caller.
                HeianPlugin.Log.LogWarning("Boucliers : " + e.Message);
            }
        }
    }
}
