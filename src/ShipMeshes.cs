namespace HeianMod
{
    /// <summary>
    /// Navires — même mécanisme que HouseMeshes, sur tous les MeshFilter de la scène.
    /// </summary>
    internal static class ShipMeshes
    {
        static readonly MeshSet set = new MeshSet("ships",
            "Ship_Longship_1", "Ship_Longship_2");

        private static bool logged;

        internal static void Apply(Civ civ)
        {
            HouseMeshes.SwapScene(set, civ, ref logged, "Navires heian");
        }
    }
}
