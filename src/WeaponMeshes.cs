namespace HeianMod
{
    /// <summary>
    /// Armes des unités du jeu : arcs et boucliers.
    /// </summary>
    internal static class WeaponMeshes
    {
        internal static void Apply(Civ civ)
        {
            BowMeshes.Apply(civ);
            ShieldMeshes.Apply(civ);
        }
    }
}
