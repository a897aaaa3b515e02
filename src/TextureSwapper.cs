using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace HeianMod;
 
// Change entre les unités nordiques et heian en remplaçant les textures pixel par pixel (les objets restent les mêmes).
internal static class TextureSwapper
{
    // Nom de la texture d'origine -> fichier PNG (dans le dossier textures) pour la civilisation heian.
    private static readonly Dictionary<string, string> heianFiles = new Dictionary<string, string>
    {
        { "PartTex_Spriteshop", "PartTex_Spriteshop_Heian.png" },
        { "PartTex_Median_BlurAlpha", "PartTex_Median_BlurAlpha_Heian.png" },
        { "SpriteAtlasTexture-Sprites (Group 0)-2048x1024-fmt4", "Animations_Katana.png" },
        { "SpriteAtlasTexture-Sprites (Group 2)-1024x2048-fmt12", "Sprites_Naginata.png" },
        { "SpriteAtlasTexture-Sprites (Group 3)-64x64-fmt4", "Piece_Heian.png" },
        { "CampaignDeath", "CampaignDeath_Heian.png" },
        { "UI_Decoration", "UI_Decoration_Heian.png" },
        { "StartMenuShields", "StartMenuShields_Heian.png" },
        { "Palette", "Palette_Weapons_Heian.png" },
    };
 
    /// <summary>
    /// One backup per texture name, shared by every instance with that name, taken from the first
    /// instance switched to Heian.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> backups = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Heian versions cached per name, prepared in the format of the first target seen with that
    /// name.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> heianTex = new Dictionary<string, Texture2D>();
    // Textures déjà traitées (par référence) : on ne ré-applique pas à chaque image.
    private static readonly Dictionary<Texture2D, Civ> applied = new Dictionary<Texture2D, Civ>(new RefEq());
 
    /// <summary>
    /// Includes assets not in any scene. Runs once per mapped name on every Apply, so its cost
    /// grows with the number of loaded textures.
    /// </summary>
    private static List<Texture2D> FindAll(string name)
    {
        var list = new List<Texture2D>();
        foreach (var t in Resources.FindObjectsOfTypeAll<Texture2D>())
            if (t != null && t.name == name) list.Add(t);
        return list;
    }
 
    /// <summary>
    /// Each texture object is handled once per civ. A new object with the same name is not in
    /// applied yet, so it is processed again.
    /// </summary>
    internal static void Apply(Civ civ)
    {
        foreach (var kv in heianFiles)
        foreach (var target in FindAll(kv.Key))
        {
            Civ done;
            if (applied.TryGetValue(target, out done) && done == civ) continue;
            try
            {
                if (!backups.ContainsKey(kv.Key))
                {
                    // Si la toute première va sur nordique on ne sauvegarde pas encore :
                    // on stockera l'original juste avant de la remplacer (évite de mémoriser une texture déjà modifiée).
                    if (civ == Civ.Nordique) { applied[target] = civ; continue; }
                    // The backup is taken before the first Heian copy, so it always holds the
                    // game's own pixels.
                    backups[kv.Key] = Backup(target, kv.Key);
                }
                if (civ == Civ.Heian)
                {
                    var src = GetHeian(kv.Key, kv.Value, target);
                    // Nothing is recorded in applied here, so the next Apply looks for the file
                    // again and logs it again.
                    if (src == null) continue; // fichier manquant : on garde les textures nordiques
                    Copy(src, target, kv.Value);
                }
                else
                {
                    var orig = backups[kv.Key];
                    // CopyTexture needs the same format and mip count. Otherwise the PNG round
                    // trip reloads the target, which can change its format.
                    if (orig.format == target.format && orig.mipmapCount == target.mipmapCount)
                        Graphics.CopyTexture(orig, target);
                    else
                        target.LoadImage(orig.EncodeToPNG());
                }
                applied[target] = civ;
                HeianPlugin.Log.LogInfo("Texture " + kv.Key + " #" + target.GetInstanceID() + " -> " + civ);
            }
            catch (System.Exception e)
            {
                HeianPlugin.Log.LogError("Échec du changement de texture " + kv.Key + " : " + e);
                // Marked as done even on failure, so a failing texture is not retried until the
                // civ changes.
                applied[target] = civ;
            }
        }
    }
 
    // Sauvegarde une texture dans un format que l'on peut toujours lire et recopier tel quel.
    private static Texture2D Backup(Texture2D target, string key)
    {
        Texture2D b;
        // These formats can be copied as they are, keeping a mip chain when the target has one.
        if (target.format == TextureFormat.DXT1 || target.format == TextureFormat.DXT5 || target.format == TextureFormat.RGBA32)
        {
            b = new Texture2D(target.width, target.height, target.format, target.mipmapCount > 1);
            Graphics.CopyTexture(target, b);
        }
        else
        {
            // Format inconnu pour CopyTexture / ReadPixels : on passe par un RenderTexture
            var rt = RenderTexture.GetTemporary(target.width, target.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Graphics.Blit(target, rt);
            // The previous active target is restored before the temporary one is released, so the
            // caller's rendering is unaffected.
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            b = new Texture2D(target.width, target.height, TextureFormat.RGBA32, false);
            b.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
            b.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
        }
        b.name = key + "_Original";
        // Kept across scene loads, since the backups dictionary outlives scenes.
        Object.DontDestroyOnLoad(b);
        return b;
    }
 
    // Charge (et prépare une fois) la version heian dans le même format que la texture d'origine.
    private static Texture2D GetHeian(string key, string file, Texture2D target)
    {
        Texture2D cached;
        if (heianTex.TryGetValue(key, out cached) && cached != null) return cached;
        string path = Path.Combine(HeianPlugin.ModDir, Path.Combine("textures", file));
        if (!File.Exists(path)) { HeianPlugin.Log.LogError("Texture introuvable : " + path); return null; }
        bool mips = target.mipmapCount > 1;
        // LoadImage replaces the 2x2 size with the PNG's own size.
        var h = new Texture2D(2, 2, TextureFormat.RGBA32, mips);
        h.LoadImage(File.ReadAllBytes(path));
        // The size must match exactly for a copy. On a mismatch nothing is cached, so the check
        // and the log repeat on every call.
        if (h.width != target.width || h.height != target.height)
        {
            HeianPlugin.Log.LogError("Taille incorrecte pour " + file + " (" + h.width + "x" + h.height + ")");
            Object.Destroy(h);
            return null;
        }
        // Compress chooses its own DXT variant, so the format may still differ afterwards. Copy
        // then falls back to reloading the file.
        if (h.format != target.format)
            if (target.format == TextureFormat.DXT5 || target.format == TextureFormat.DXT1)
            { h.Compress(true); h.Apply(false, false); }
        // LoadImage may produce a format other than RGBA32. Repacking the pixels gives an RGBA32
        // copy with the target's mip setting.
        if (h.format != target.format && target.format == TextureFormat.RGBA32)
        {
            var r = new Texture2D(h.width, h.height, TextureFormat.RGBA32, mips);
            r.SetPixels32(h.GetPixels32());
            r.Apply(true, false);
            Object.Destroy(h);
            h = r;
        }
        h.name = key + "_Heian";
        Object.DontDestroyOnLoad(h);
        heianTex[key] = h;
        return h;
    }
 
    // Recopie format/mipmaps compatibles -> copie GPU directe ; sinon remplacement complet
    // (on remplace l'objet existant, toutes les références pointent sur lui).
    private static void Copy(Texture2D src, Texture2D target, string fileIfReload)
    {
        if (src.format == target.format && src.mipmapCount == target.mipmapCount)
            Graphics.CopyTexture(src, target);
        else
        {
            // Format GPU incompatible : on remplace les données du même objet (format compressé réel).
            HeianPlugin.Log.LogInfo("Format " + target.format + " : chargement direct de " + fileIfReload);
            // The file is read again from disk rather than taken from src, so the target gets the
            // PNG data directly.
            target.LoadImage(File.ReadAllBytes(Path.Combine(HeianPlugin.ModDir, Path.Combine("textures", fileIfReload))));
        }
    }
 
    /// <summary>
    /// Identity comparison keeps keys as distinct objects, whatever Unity's own equality or hash
    /// would say.
    /// </summary>
    private class RefEq : IEqualityComparer<Texture2D> { public bool Equals(Texture2D a, Texture2D b) { return ReferenceEquals(a, b); } public int GetHashCode(Texture2D t) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(t); } }
}
