using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Voxels.TowerDefense.HeroGeneration;
namespace HeianMod;
 
// Bannière du clan d'un héros heian : textures/banners/<sprite>_Heian.png, faite comme les emblèmes.
internal static class ClanBanner
{
    /// <summary>
    /// Keyed by renderer, so Before can put back each original of a hero.
    /// </summary>
    private static readonly Dictionary<SpriteRenderer, Sprite> originals = new Dictionary<SpriteRenderer, Sprite>();
    /// <summary>
    /// Cached by sprite name. A null entry marks a missing file.
    /// </summary>
    private static readonly Dictionary<string, Sprite> heian = new Dictionary<string, Sprite>();
 
    // Avant la génération : le jeu construit le héros sur ses propres sprites.
    internal static void Before(MonoHero hero)
    {
        try
        {
            foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Sprite o;
                if (originals.TryGetValue(r, out o)) { r.sprite = o; originals.Remove(r); }
            }
        }
        catch (System.Exception e) { HeianPlugin.Log.LogError("Bannière : " + e); }
    }
 
    internal static void After(MonoHero hero)
    {
        if (HeianPlugin.CurrentCiv != Civ.Heian) return;
        try
        {
            foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (r.sprite == null || !r.sprite.name.Contains("Banner") || originals.ContainsKey(r)) continue;
                Sprite h = GetHeian(r.sprite);
                if (h == null) continue;
                originals[r] = r.sprite;
                r.sprite = h;
            }
        }
        catch (System.Exception e) { HeianPlugin.Log.LogError("Bannière : " + e); }
    }
 
    private static Sprite GetHeian(Sprite orig)
    {
        Sprite cached;
        if (heian.TryGetValue(orig.name, out cached)) return cached;
        string path = Path.Combine(HeianPlugin.ModDir, Path.Combine("textures", Path.Combine("banners", orig.name + "_Heian.png")));
        Sprite s = null;
        if (File.Exists(path)) s = TraitIcons.Load(orig, path);
        else HeianPlugin.Log.LogWarning("Bannière manquante : " + path); // une seule fois : l'absence est gardée
        heian[orig.name] = s;
        return s;
    }
}
