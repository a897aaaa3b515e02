/*
 * Swaps coin sprites between the game's own and one Heian sprite loaded from the mod's textures
 * folder. Get builds that sprite once and caches it. ApplyOld walks every UI Image and world
 * SpriteRenderer, keeps each coin's first sprite in a shared map before replacing it, and puts it
 * back and drops the entry when the civ is not Heian. Apply only reports each coin Image once,
 * keyed by instance ID. A sprite counts as a coin when its name contains "Coin" in any case.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
namespace HeianMod;
 
// Pièces (UI et monde) : ApplyOld leur met le sprite pièce heian ; Apply ne fait que journaliser les pièces UI.
internal static class CoinIcons
{
    private static Sprite heian;
    /// <summary>
    /// Keyed by Component, so Images and SpriteRenderers share one map of sprites to restore.
    /// </summary>
    private static readonly Dictionary<UnityEngine.Component, Sprite> originals = new Dictionary<UnityEngine.Component, Sprite>();
    /// <summary>
    /// Instance IDs already reported by Apply; HashSet.Add returns false on a repeat, so each Image
    /// is logged once.
    /// </summary>
    private static readonly HashSet<int> logged = new HashSet<int>();
 
    private static Sprite Get()
    {
        // Cached after the first successful load; a missing file returns null and is checked again
        // on every call.
        if (heian != null) return heian;
        string path = Path.Combine(HeianPlugin.ModDir, Path.Combine("textures", "Piece_Heian.png"));
        if (!File.Exists(path)) return null;
        // 2x2 is only a starting size; LoadImage resizes the texture to the PNG's own dimensions.
        var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        t.LoadImage(File.ReadAllBytes(path));
        t.wrapMode = TextureWrapMode.Clamp;
        Object.DontDestroyOnLoad(t);
        heian = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
        // This name contains "Coin", so IsCoin also matches the replacement, which is why ApplyOld
        // compares against the cached sprite.
        heian.name = "UI_Coin_BlurAlpha";
        Object.DontDestroyOnLoad(heian);
        return heian;
    }
 
    private static bool IsCoin(Sprite s) { return s != null && s.name.IndexOf("Coin", System.StringComparison.OrdinalIgnoreCase) >= 0; }
 
    internal static void Apply(Civ civ)
    {
        try
        {
            foreach (var img in Object.FindObjectsOfType<Image>())
            {
                if (img.sprite == null || !IsCoin(img.sprite)) continue;
                if (logged.Add(img.GetInstanceID()))
                    HeianPlugin.Log.LogInfo("Pièce UI : " + img.name + " sprite=" + img.sprite.name + " tex=" + (img.sprite.texture ? img.sprite.texture.name + " #" + img.sprite.texture.GetInstanceID() : "?") + " mat=" + (img.material ? img.material.name : "?"));
            }
        }
        catch { }
    }
 
    internal static void ApplyOld(Civ civ)
    {
        try
        {
            // Null when the civ is not Heian or the PNG is missing; under Heian with no PNG,
            // neither branch below runs and nothing changes.
            var heian = civ == Civ.Heian ? Get() : null;
            foreach (var img in Object.FindObjectsOfType<Image>())
            {
                if (civ == Civ.Heian && heian != null && IsCoin(img.sprite) && img.sprite != heian)
                {
                    // Only the first sprite seen is stored, so a later pass can never record the
                    // Heian sprite as the original.
                    if (!originals.ContainsKey(img)) originals[img] = img.sprite;
                    img.sprite = heian;
                }
                else if (civ != Civ.Heian && originals.ContainsKey(img))
                {
                    // Restores the recorded sprite, and removing the entry lets a later switch to
                    // Heian record it afresh.
                    img.sprite = originals[img];
                    originals.Remove(img);
                }
            }
            foreach (var sr in Object.FindObjectsOfType<SpriteRenderer>())
            {
                if (civ == Civ.Heian && heian != null && IsCoin(sr.sprite) && sr.sprite != heian)
                {
                    if (!originals.ContainsKey(sr)) originals[sr] = sr.sprite;
                    sr.sprite = heian;
                }
                else if (civ != Civ.Heian && originals.ContainsKey(sr))
                {
                    sr.sprite = originals[sr];
                    originals.Remove(sr);
                }
            }
        }
        catch (System.Exception e) { HeianPlugin.Log.LogWarning("Pièces : " + e.Message); }
    }
}
