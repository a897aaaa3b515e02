/*
 * Swaps the trait and class emblems on HeroUpgradeDefinition assets between the game's sprites and
 * Heian PNGs in textures/traits or textures/classes. Apply records the first Traits_ or
 * Hero_Class_ sprite of each definition, then sets either its Heian twin or that original.
 * GetHeian caches one result per sprite name, null for a missing file included. Load turns a PNG
 * into a sprite with the original's pivot and on-screen size.
 */
using System.Collections.Generic;
using UnityEngine;
using Voxels.TowerDefense;
namespace HeianMod;
 
internal static class TraitIcons
{
    // Emblèmes de traits de loadout proposés par le jeu -> fichier heian (traits/ ou classes/).
    private static readonly Dictionary<HeroUpgradeDefinition, Sprite> originals = new Dictionary<HeroUpgradeDefinition, Sprite>();
    /// <summary>
    /// A null value marks a file found missing, so that name is not looked up on disk again.
    /// </summary>
    private static readonly Dictionary<string, Sprite> heian = new Dictionary<string, Sprite>();
    /// <summary>
    /// The last civ applied, used only to log when the civ changes.
    /// </summary>
    private static Civ applied = Civ.Nordique;
 
    // Réapplique à chaque bascule.
    internal static void Apply(Civ civ)
    {
        try
        {
            // FindObjectsOfTypeAll also returns loaded assets that are not in the open scene.
            foreach (var def in Resources.FindObjectsOfTypeAll<HeroUpgradeDefinition>())
            {
                if (def == null) continue;
                Sprite src;
                // Once recorded, the stored original is used, so a definition that already shows a
                // Heian sprite is still restored correctly.
                if (!originals.TryGetValue(def, out src))
                {
                    if (def.infoSprite == null) continue;
                    string n0 = def.infoSprite.name;
                    // Only these two name prefixes are handled; other definitions are never
                    // recorded or touched.
                    if (!n0.StartsWith("Traits_") && !n0.StartsWith("Hero_Class_")) continue;
                    src = def.infoSprite;
                    originals[def] = src; // toujours l'emblème d'origine (nordique)
                }
                if (civ == Civ.Heian)
                {
                    Sprite h = GetHeian(src);
                    // With no Heian twin the definition keeps whatever sprite it has now.
                    if (h != null) def.infoSprite = h;
                }
                else def.infoSprite = src;
            }
            if (applied != civ)
                HeianPlugin.Log.LogInfo("Emblèmes des traits -> " + civ + " (" + originals.Count + " traits)");
            applied = civ;
        }
        catch (System.Exception e) { HeianPlugin.Log.LogError("Emblèmes : " + e); }
    }
 
    private static Sprite GetHeian(Sprite orig)
    {
        Sprite cached;
        // TryGetValue succeeds for a cached null too, so a missing file gives null at once.
        if (heian.TryGetValue(orig.name, out cached)) return cached;
        // Class emblems load from classes and every other emblem from traits.
        string dir = orig.name.StartsWith("Hero_Class_") ? "classes" : "traits";
        string path = System.IO.Path.Combine(HeianPlugin.ModDir, System.IO.Path.Combine("textures", System.IO.Path.Combine(dir, orig.name + "_Heian.png")));
        if (!System.IO.File.Exists(path))
        {
            heian[orig.name] = null; // on ne retentera pas à chaque image
            HeianPlugin.Log.LogWarning("Emblème manquant : " + path);
            return null;
        }
        Sprite s = Load(orig, path);
        heian[orig.name] = s;
        return s;
    }
 
    /// <summary>
    /// The Heian twin of a sprite from a PNG file, at the original's on-screen size; also used by
    /// ClanBanner for the banners.
    /// </summary>
    internal static Sprite Load(Sprite orig, string path)
    {
        var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        t.LoadImage(System.IO.File.ReadAllBytes(path));
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Bilinear; // les emblèmes sont minuscules à l'écran
        t.name = orig.name + "_Heian";
        Object.DontDestroyOnLoad(t);
        Rect r = orig.rect;
        // The pixel pivot is turned into a fraction: a 64x64 rect with its pivot at (32, 16) gives
        // (0.5, 0.25).
        Vector2 piv = new Vector2(orig.pivot.x / r.width, orig.pivot.y / r.height);
        // Pixels per unit grow with the PNG's width: a 64 px original at 100 gives 400 for a 256
        // px PNG, 0.64 units wide in both cases.
        Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), piv, orig.pixelsPerUnit * t.width / r.width, 0, SpriteMeshType.FullRect);
        s.name = orig.name;
        Object.DontDestroyOnLoad(s);
        return s;
    }
}
