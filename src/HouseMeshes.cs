using System;
using UnityEngine;

namespace HeianMod
{
    /// <summary>
    /// Maisons du village — même mécanisme que BowMeshes, sur tous les MeshFilter de la scène
    /// (le jeu n'a pas de composant propre aux maisons).
    /// </summary>
    internal static class HouseMeshes
    {
        static readonly MeshSet set = new MeshSet("houses",
            "Village_House_1", "Village_House_2", "Village_House_3");

        private static bool logged;

        internal static void Apply(Civ civ)
        {
            SwapScene(set, civ, ref logged, "Maisons minka");
        }

        /// <summary>
        /// Also used by ShipMeshes. Only the first call that swaps anything is logged.
        /// </summary>
        internal static void SwapScene(MeshSet meshes, Civ civ, ref bool logged, string what)
        {
            try
            {
                int n = 0;
                foreach (var mf in UnityEngine.Object.FindObjectsOfType<MeshFilter>())
                    if (meshes.Swap(mf, civ)) n++;

                if (n > 0 && !logged)
                {
                    logged = true;
                    HeianPlugin.Log.LogInfo(what + " : " + n);
                }
            }
            catch (Exception e)
            {
                HeianPlugin.Log.LogWarning(what + " : " + e.Message);
            }
        }
    }
}
