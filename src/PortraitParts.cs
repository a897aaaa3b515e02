using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace HeianMod
{
    /// <summary>
    /// Champion portraits are assembled from small sprites inside the 1024px sheet Heroes2_Spriteshop.png:
    /// round steel helmet, round steel shield, leather eyepatch, crown, etc. Each part stays hidden from
    /// Godai and its Heian twin is drawn instead, centered on the same pixel position (pivot compensation).
    /// </summary>
    internal static class PortraitParts
    {
        /// <summary>
        /// This is null until the first Build. LoadEntries then leaves it non-null even when
        /// pieces.txt is missing or fails to parse, so the file is read at most once per session.
        /// </summary>
        private static Dictionary<string, Entry> entries;   // key: "<spriteName>@<pixelX>,<pixelY>" of the sheet

        /// <summary>
        /// These are the margins, in pixels, that the replacement image adds around the sheet
        /// sprite; only padL and padB move the pivot.
        /// </summary>
        private class Entry { public string file; public int padL, padB, padR, padT; }

        /// <summary>
        /// This is static, so the part inventory is logged only for the first Heian hero of the
        /// session.
        /// </summary>
        private static bool loggedAgent;

        private static string Dir =>
            System.IO.Path.Combine(HeianPlugin.ModDir, System.IO.Path.Combine("textures", "portrait"));

        /// <summary>
        /// Each line is key|file|padL|padB|padR|padT. Lines with another field count are skipped,
        /// and a later duplicate key wins. A non-numeric pad throws FormatException, which ends the
        /// load with only the lines read so far.
        /// </summary>
        private static void LoadEntries()
        {
            entries = new Dictionary<string, Entry>();
            string meta = System.IO.Path.Combine(Dir, "pieces.txt");
            if (!System.IO.File.Exists(meta)) { HeianPlugin.Log.LogWarning("pieces.txt introuvable"); return; }
            foreach (var line in System.IO.File.ReadAllLines(meta))
            {
                var f = line.Split('|');
                if (f.Length != 6) continue;
                // Entries are stored by key "<spriteName>@<pixelX>,<pixelY>" matched against the live sheet sprite.
                entries[f[0]] = new Entry
                {
                    file = f[1], padL = int.Parse(f[2]), padB = int.Parse(f[3]), padR = int.Parse(f[4]), padT = int.Parse(f[5]),
                };
            }
        }

        // Live Heian portrait sprite for each piece (key = current sprite object), for in-place swapping.
        private static readonly Dictionary<Sprite, Sprite> toHeian = new Dictionary<Sprite, Sprite>();
        // Reverse map (Heian sprite -> original game sprite), for swapping back when switching civ at runtime.
        private static readonly Dictionary<Sprite, Sprite> toOriginal = new Dictionary<Sprite, Sprite>();
        /// <summary>
        /// This is null when MonoHero has no DrawAll; Apply then changes sprites without forcing a
        /// redraw.
        /// </summary>
        private static readonly MethodInfo drawAll = AccessTools.Method(typeof(Voxels.TowerDefense.HeroGeneration.MonoHero), "DrawAll");

        private static bool built;

        /// <summary>
        /// Builds a Heian sprite for every loaded sheet sprite listed in pieces.txt. built turns
        /// true only once a sprite was made, so while the sheet is not loaded, every Heian Apply
        /// rescans all sprites in memory.
        /// </summary>
        private static void Build()
        {
            if (built) return;
            if (entries == null) LoadEntries();
            int n = 0;
            foreach (Sprite live in Resources.FindObjectsOfTypeAll<Sprite>())
            {
                if (live == null || live.texture == null || live.texture.name != "Heroes2_Spriteshop") continue;
                Rect r = live.rect;
                // The key is the name plus the rounded rect origin, e.g.
                // "Heroes2_Spriteshop_#RoundSteel_0@128,512" for a rect at (127.6, 512.2). Two
                // sprites sharing a name therefore still get separate entries.
                string key = live.name + "@" + Mathf.RoundToInt(r.x) + "," + Mathf.RoundToInt(r.y);
                // ContainsKey skips sprites converted on an earlier pass, so a rescan never builds
                // a second copy.
                if (!entries.TryGetValue(key, out Entry e) || toHeian.ContainsKey(live)) continue;
                string path = System.IO.Path.Combine(Dir, e.file);
                if (!System.IO.File.Exists(path)) continue;
                // The 2x2 size is a placeholder; LoadImage replaces it with the file's own
                // dimensions.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(tex, System.IO.File.ReadAllBytes(path));
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.name = "Heian_" + e.file;
                UnityEngine.Object.DontDestroyOnLoad(tex);
                // New pivot = old pivot + the padding, so the drawn position is exactly preserved.
                float pivotPx = live.pivot.x + e.padL;
                // Sprite.pivot is in pixels, but Sprite.Create wants it normalized. A live pivot
                // of (20, 8) with padL 4 and padB 2 on a 40x30 image gives (24/40, 10/30) = (0.6,
                // 0.333).
                float pivotPy = live.pivot.y + e.padB;
                Vector2 pivot = new Vector2(pivotPx / tex.width, pivotPy / tex.height);
                // Using the original's pixels per unit makes one image pixel cover one sheet
                // pixel.
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot, live.pixelsPerUnit);
                // Keeping the sheet name lets IsCrown, HeianByName and the steel-helmet name
                // checks treat the replacement like the original.
                s.name = live.name;
                UnityEngine.Object.DontDestroyOnLoad(s);
                toHeian[live] = s;
                // The reverse entry is what lets a non-Heian Apply put the original back.
                toOriginal[s] = live;
                n++;
            }
            if (n > 0) built = true;
            HeianPlugin.Log.LogInfo("Pièces de portrait Heian prêtes : " + n);
        }

        // The original game parts we hide for the Heian portraits (Godai's silhouettes).
        private static readonly string[] hiddenParts =
        {
            "Crown", "Guilded", "Royal", "HeroGold", "EliteGold", "Noseguard", "Bolt",
            "bit?", "Lowbit", "Midbit", "#C0", "#C1", "#C2", "Cross", "Midline", "Linek", "Blobs", "GoldLines", "#N0", "#N1",
            "#ba", "#Ball", "#B0", "#B1", "#B2", "RimGold", "MaybeFlipXGold", "#RoundSteel_1", "#SquareSteel", "#BeanieSteel", "MaybeFlipXSteel",
        };
        // Renderers we disabled for the Heian portrait (so we can restore them for other civs).
        private static readonly HashSet<SpriteRenderer> hiddenCrowns = new HashSet<SpriteRenderer>();

        // The Godai portrait parts hidden for the Heian look: crowns, gold trims, nose guard and some steel helmets.
        private static bool IsCrown(string n)
        {
            // Godai pieces come from one of the two portrait sheets (Heroes2_Spriteshop for heroes,
            // PartTex_Spriteshop for the Godai vanguard); the distinguishing name part is enough.
            if (!n.StartsWith("Heroes2_Spriteshop") && !n.StartsWith("PartTex_Spriteshop")) return false;
            if (!n.StartsWith("Heroes2_Spriteshop")) return false; // full-portrait hide is for heroes only
            // This is an ordinal substring match, so "Crown" also hides CrownPlaceholder, and any
            // name containing a listed fragment is hidden.
            foreach (var p in hiddenParts)
                if (n.IndexOf(p, StringComparison.Ordinal) >= 0) return true;
            return false;
        }

        /// <summary>
        /// This is a linear scan by name that returns the first match, or null before Build has
        /// made any sprite.
        /// </summary>
        private static Sprite HeianByName(string n)
        {
            foreach (var kv in toHeian) if (kv.Key.name == n) return kv.Value;
            return null;
        }

        // --- Heian helmet placed over the hidden crown ----

        // The original headgear sprites we replace, stored so we can put them back for other civs.
        private class Saved { public Sprite sprite; public Vector3 pos, scale; public Color color; }
        /// <summary>
        /// Each renderer is saved once with its pre-Heian state and removed only when Apply
        /// restores it for another civ.
        /// </summary>
        private static readonly Dictionary<SpriteRenderer, Saved> headgear = new Dictionary<SpriteRenderer, Saved>();

        // Puts the Heian helmet on the head: the widest hidden crown renderer takes the helmet sprite,
        // scaled from the crown's width and seated from the crown's bottom.
        private static bool GiveHeadgear(Voxels.TowerDefense.HeroGeneration.MonoHero hero)
        {
            // Build has to run first, since the helmet sprite comes from toHeian.
            Build();
            SpriteRenderer crown = null;
            float crownWidth = 0f;
            bool steelHelmet = false;
            foreach (var o in hero.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // Part of the hero's own active portrait rig only.
                if (o == null || o.sprite == null || !ActiveUnder(o.transform, hero.transform)) continue;
                string n = o.sprite.name;
                if (!n.StartsWith("Heroes2_Spriteshop")) continue;
                // A visible steel helmet means the hero keeps his own headgear.
                if (o.enabled && (n.Contains("#RoundSteel_0") || n.Contains("#PointySteel_0"))) steelHelmet = true;
                // Only renderers that Apply itself disabled can host the helmet.
                if (o.enabled || !hiddenCrowns.Contains(o)) continue;
                if (!(n.Contains("Crown_0") || n.EndsWith("Guilded_0") || n.Contains("CrownPlaceholder"))) continue;
                float width = o.bounds.size.x;
                // The widest candidate wins; on equal widths the first one found is kept.
                if (width > crownWidth) { crownWidth = width; crown = o; }
            }
            // Heroes with a visible steel helmet, or without a hidden crown, get no Heian headgear.
            if (steelHelmet || crown == null) return false;
            // The replacement keeps the sheet name "#RoundSteel_0", so once placed and enabled it
            // counts as a visible steel helmet, and later calls stop at steelHelmet instead of
            // resizing it again.
            Sprite sprite = HeianByName("Heroes2_Spriteshop_#RoundSteel_0");
            if (sprite == null) return false;
            // Restore the crown's recorded placement before measuring, or record it the first time.
            if (headgear.TryGetValue(crown, out Saved sv)) { crown.transform.localPosition = sv.pos; crown.transform.localScale = sv.scale; }
            else headgear[crown] = new Saved { sprite = crown.sprite, pos = crown.transform.localPosition, scale = crown.transform.localScale, color = crown.color };
            // Measuring after restoring the recorded placement keeps repeated placements from
            // compounding scale or offset.
            float crownX = crown.bounds.size.x;
            var cb = crown.bounds;
            // This is the bottom-center of the crown, the point the helmet is seated on.
            var pivot = new Vector3(cb.center.x, cb.min.y, cb.center.z);
            crown.sprite = sprite;
            crown.color = Color.white;
            crown.enabled = true;
            hiddenCrowns.Remove(crown);
            // Size the helmet relative to the crown's width.
            float sx = crown.bounds.size.x;
            // The helmet ends up 25% wider than the crown. A crown 0.8 wide with a helmet 0.5 wide
            // at the crown's scale gives a factor of 0.8*1.25/0.5 = 2, so a width of 1.0. The
            // guard skips scaling for a zero-width sprite.
            if (sx > 1e-5f) crown.transform.localScale *= crownX * 1.25f / sx;
            // Re-seat the resized helmet on the crown's bottom, lowered by a part of the crown's height.
            var hb = crown.bounds;
            // Moves the helmet's bottom-center onto the crown's, then down by 35% of the crown
            // height, e.g. 0.14 for a crown 0.4 tall.
            crown.transform.position += pivot - new Vector3(hb.center.x, hb.min.y, hb.center.z)
                - new Vector3(0f, cb.size.y * 0.35f, 0f);
            return true;
        }

        /// <summary>
        /// True when t or some ancestor below the root is named "HeroSprite" and another starts
        /// with "Helmet #". The root itself is not examined.
        /// </summary>
        private static bool InHeroHelmet(Transform t, Transform root)
        {
            bool h = false, m = false;
            for (Transform x = t; x != null && x != root; x = x.parent)
            {
                if (x.name == "HeroSprite") h = true;
                if (x.name.StartsWith("Helmet #")) m = true;
            }
            return h && m;
        }

        /// <summary>
        /// Heian helmet sprites per original piece and kind ("kabuto", "eboshi"), loaded from transparent
        /// PNGs in the mod's herohelm folder; a missing file is cached as null.
        /// </summary>
        private static readonly Dictionary<string, Sprite> heroHelm = new Dictionary<string, Sprite>();

        private static Sprite HeroHelmFor(Sprite orig, string kind)
        {
            // The key is the truncated rect origin plus the kind, e.g. a rect at (256, 640) with
            // "kabuto" reads herohelm/256_640_kabuto.png.
            string key = ((int)orig.rect.x) + "_" + ((int)orig.rect.y) + "_" + kind;
            if (heroHelm.TryGetValue(key, out Sprite cached)) return cached;
            Sprite s = null;
            string path = System.IO.Path.Combine(System.IO.Path.Combine(HeianPlugin.ModDir, "herohelm"), key + ".png");
            if (System.IO.File.Exists(path))
            {
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(tex, System.IO.File.ReadAllBytes(path));
                tex.filterMode = FilterMode.Point;
                tex.wrapMode = TextureWrapMode.Clamp;
                UnityEngine.Object.DontDestroyOnLoad(tex);
                // The image may be wider than the native sprite: shift the pivot by half the difference
                // so it stays centered where the original drew.
                float midShift = (tex.width - orig.rect.width) / 2f;
                var pivot = new Vector2((orig.pivot.x + midShift) / tex.width, orig.pivot.y / tex.height);
                s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot, orig.pixelsPerUnit);
                // The "HeianChef_" prefix is how HeroHelmets recognizes a helmet it has already
                // swapped.
                s.name = "HeianChef_" + key;
                UnityEngine.Object.DontDestroyOnLoad(s);
            }
            // Misses are cached as null too, so a file added later is not found until restart.
            heroHelm[key] = s;
            return s;
        }

        /// <summary>
        /// Holds the original sprite of each swapped helmet renderer, while helmHidden lists the
        /// helmet parts disabled here. Both are undone only on a non-Heian pass.
        /// </summary>
        private static readonly Dictionary<SpriteRenderer, Sprite> helmOrig = new Dictionary<SpriteRenderer, Sprite>();
        private static readonly HashSet<SpriteRenderer> helmHidden = new HashSet<SpriteRenderer>();

        // True if the transform and every parent up to (excluding) the hero root are active.
        private static bool ActiveUnder(Transform t, Transform root)
        {
            for (Transform x = t; x != null && x != root; x = x.parent)
                if (!x.gameObject.activeSelf) return false;
            return true;
        }

        /// <summary>
        /// Allows one log line per hero, kind and sheet position.
        /// </summary>
        private static readonly HashSet<string> helmLogged = new HashSet<string>();

        /// <summary>
        /// The helmet kind of the hero's visible portrait: "eboshi" when a pointy steel helmet shows,
        /// "kabuto" otherwise.
        /// </summary>
        private static string PortraitKind(Voxels.TowerDefense.HeroGeneration.MonoHero hero)
        {
            // A pointy helmet decides at once; with neither helmet visible, the result is still
            // "kabuto".
            string kind = null;
            foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
            {
                // The hero's own active portrait rig only.
                if (r == null || r.sprite == null || !r.enabled || !ActiveUnder(r.transform, hero.transform)) continue;
                string n = r.sprite.name;
                if (!n.StartsWith("Heroes2_Spriteshop")) continue;
                if (n.Contains("#PointySteel_0")) return "eboshi";
                if (n.Contains("#RoundSteel_0")) kind = "kabuto";
            }
            return kind ?? "kabuto";
        }

        /// <summary>
        /// Swaps the steel helmet inside the hero's helmet rig for the Heian kabuto or eboshi and hides the
        /// other helmet parts; for other civs, restores the original sprites and shows the hidden parts.
        /// </summary>
        private static bool HeroHelmets(Voxels.TowerDefense.HeroGeneration.MonoHero hero, bool heian)
        {
            bool any = false;
            // A Heian helmet already given to this hero over his crown forces the kabuto.
            bool heianHolds = false;
            // Checks every recorded headgear renderer and keeps only those under this hero that
            // are active and now show the Heian helmet.
            if (heian)
                foreach (var kv in headgear)
                    if (kv.Key != null && kv.Key.enabled && kv.Key.transform.IsChildOf(hero.transform)
                        && ActiveUnder(kv.Key.transform, hero.transform)
                        && kv.Key.sprite != null && kv.Key.sprite.name.Contains("#RoundSteel_0")) { heianHolds = true; break; }
            foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (r == null) continue;
                // Restoring covers every renderer of the hero, not only the helmet rig.
                if (!heian)
                {
                    if (helmOrig.TryGetValue(r, out Sprite o)) { r.sprite = o; helmOrig.Remove(r); any = true; }
                    if (helmHidden.Remove(r)) { r.enabled = true; any = true; }
                    continue;
                }
                if (r.sprite == null || !InHeroHelmet(r.transform, hero.transform)) continue;
                string n = r.sprite.name;
                bool pointy = false;
                // The kind comes from the rig's node names, not from the sprite.
                for (Transform x = r.transform; x != null && x != hero.transform; x = x.parent)
                    if (x.name.StartsWith("Helmet #Pointy")) { pointy = true; break; }
                string kind = (!heianHolds && pointy) ? "eboshi" : "kabuto";
                // The original sprite, not the Heian image, is passed to HeroHelmFor, so the key
                // keeps the sheet position.
                if (n.StartsWith("HeianChef_"))
                {
                    // An already-swapped helmet follows the kind read on this pass.
                    if (helmOrig.TryGetValue(r, out Sprite o0))
                    {
                        Sprite held = HeroHelmFor(o0, kind);
                        if (held != null && held != r.sprite) { r.sprite = held; any = true; }
                    }
                    continue;
                }
                // Only this exact part is swapped; if its image is missing, it stays unchanged.
                if (n == "PartTex_Spriteshop_Steel_0")
                {
                    Sprite helm = HeroHelmFor(r.sprite, kind);
                    string nm = (hero.heroDef != null ? hero.heroDef.nameTerm : hero.name) + "/" + kind
                        + "/" + ((int)r.sprite.rect.x) + "_" + ((int)r.sprite.rect.y);
                    if (helmLogged.Add(nm)) HeianPlugin.Log.LogInfo("Coiffe du chef : " + nm + (helm != null ? " -> appliquée" : " -> image introuvable"));
                    if (helm != null)
                    {
                        helmOrig[r] = r.sprite;
                        r.sprite = helm;
                        any = true;
                    }
                    continue;
                }
                // Any other enabled sheet part in the rig is disabled and recorded so it can be
                // restored.
                if (n.StartsWith("PartTex_Spriteshop_") && r.enabled && !n.StartsWith("HeianChef_"))
                {
                    // The other helmet parts would show around the Heian helmet: hide them.
                    r.enabled = false;
                    helmHidden.Add(r);
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// Swaps the portrait pieces between civilizations. Called every time a portrait is drawn, so the
        /// heroes always match the civ currently displayed.
        /// Godai is the default: we only touch what the Heian build (re)assigns.
        /// </summary>
        internal static void Apply(Voxels.TowerDefense.HeroGeneration.MonoHero hero)
        {
            // Exceptions are logged and swallowed, so a failing portrait keeps whatever swaps were
            // done before the failure.
            try
            {
                // This is read once per call, and all swaps below follow this value.
                bool heian = HeianPlugin.CurrentCiv == Civ.Heian;
                bool changed = false;
                foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    if (r == null) continue;
                    // Crowns must be disabled before GiveHeadgear runs, because it only takes
                    // renderers listed in hiddenCrowns.
                    if (heian && r.enabled && r.sprite != null && IsCrown(r.sprite.name)) { r.enabled = false; hiddenCrowns.Add(r); changed = true; }
                    else if (!heian && !r.enabled && hiddenCrowns.Remove(r)) { r.enabled = true; changed = true; }
                    // Back to Godai: restore the recorded crown sprite, placement and color.
                    if (!heian && headgear.TryGetValue(r, out Saved sv))
                        { r.sprite = sv.sprite; r.transform.localPosition = sv.pos; r.transform.localScale = sv.scale; r.color = sv.color; headgear.Remove(r); changed = true; }
                }
                // One-time inventory of the hero's portrait parts, to know which headgear sprite to use.
                if (heian && !loggedAgent)
                {
                    // The flag is set before logging so a failure here is not retried on every
                    // draw.
                    loggedAgent = true;
                    foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
                        if (r != null && r.sprite != null && r.sprite.name.StartsWith("PartTex"))
                        {
                            string path = r.name;
                            Transform px = r.transform.parent;
                            while (px != null && px != hero.transform) { path = px.name + "/" + path; px = px.parent; }
                            HeianPlugin.Log.LogInfo("Agent : " + path + " = " + r.sprite.name + (r.enabled && r.gameObject.activeInHierarchy ? "" : " (caché)"));
                        }
                }
                if (heian) Build();
                if (heian)
                    changed |= GiveHeadgear(hero);
                // With no sheet sprite built, the sheet swap would find nothing, but helmets are
                // still handled and the portrait is redrawn.
                if (toHeian.Count == 0)
                {
                    changed |= HeroHelmets(hero, heian);
                    if (changed && drawAll != null) drawAll.Invoke(hero, null);
                    return;
                }
                // A non-Heian pass maps every Heian sprite back through toOriginal.
                foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    if (r == null || r.sprite == null) continue;
                    Sprite target;
                    if (heian && toHeian.TryGetValue(r.sprite, out target)) { r.sprite = target; changed = true; }
                    else if (!heian && toOriginal.TryGetValue(r.sprite, out target)) { r.sprite = target; changed = true; }
                }
                // This must run after GiveHeadgear, whose helmet sets heianHolds and forces the
                // kabuto.
                changed |= HeroHelmets(hero, heian);
                // The portrait is drawn from its sprites, so when we change them we force a redraw
                // through the game's own DrawAll.
                if (changed && drawAll != null) drawAll.Invoke(hero, null);
            }
            catch (Exception e) { HeianPlugin.Log.LogError("Portrait : " + e); }
        }
    }
}
