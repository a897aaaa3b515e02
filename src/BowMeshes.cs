/*
 * Hands every MeshFilter under each Archery object found in the scene to a shared MeshSet with the
 * given civ, counting those for which Swap returns true. The first nonzero count is logged once,
 * and any exception becomes a warning that goes no further.
 */
using System;
using UnityEngine;

namespace HeianMod
{
    /// <summary>
    /// Remplace le mesh visible des arcs.
    ///
    /// Une erreur est contenue ici :
    /// les patches de gameplay restent indépendants.
    /// </summary>
    internal static class BowMeshes
    {
        static readonly MeshSet set = new MeshSet("bows",
            "Archer_Bow_Short_1", "Archer_Bow_Short_2", "Archer_Bow_Short_3",
            "Archer_Bow_Viking");

        private static bool logged;

        internal static void Apply(Civ civ)
        {
            try
            {                
                int n = 0;
                // Passing true includes inactive children, so hidden bow meshes reach Swap too.
                foreach (var a in UnityEngine.Object.FindObjectsOfType<Voxels.TowerDefense.Archery>())
                    foreach (var mf in a.GetComponentsInChildren<MeshFilter>(true))
                        if (set.Swap(mf, civ)) n++;

                if (n > 0 && !logged)
                {
                    logged = true;
                    HeianPlugin.Log.LogInfo("Arcs yumi : " + n);
                }
            }
            catch (Exception e)
            {
                HeianPlugin.Log.LogWarning("Arcs : " + e.Message);
            }
        }
    }
}
