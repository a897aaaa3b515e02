/*
 * Pins down the rules and error paths under the jobs: closing the picker by key, stable name
 * picks, translation fallbacks, guards on hue and on repeated or enemy stat tweaks, texture and
 * mesh swaps that fail without harm, pieces.txt parsing, helmet rig choice and campaigns
 * remembered on disk. Tests that point HeianPlugin.ModDir at a temp directory, or replace a static
 * field, put it back in a finally block so later tests see the real state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using HeianMod.Example;
using I2.Loc;
using UnityEngine;
using Voxels.TowerDefense;
using Voxels.TowerDefense.HeroGeneration;
using Voxels.TowerDefense.ProfileInternals;
using Xunit;

namespace HeianMod.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        readonly World W = Host.World;

        [Fact]
        public void StartupPicker_ReturnOrEscapeClosesItAndItIsOfferedOnce()
        {
            // Each key gets a fresh title menu. Three buttons show that the picker is open before
            // the key is pressed.
            foreach (var key in new[] { KeyCode.Return, KeyCode.Escape })
            {
                Host.Menus(title: true);
                Assert.Equal(3, Host.Frames().Count(d => d.kind == "Button"));
                FrameDriver.PressKey(key);
                Assert.Empty(Host.Frames().Drawn(8));
                // The picker stays closed for five more frames, so it is not offered a second time
                // after being dismissed.
                Assert.Empty(Host.Frames(5).Drawn(8));
            }
        }

        [Fact]
        public void HeianTexts_StablePicksFromTheTermAndPoolsByPrefix()
        {
            // The same term always gives the same pick. For "A", both the island and the hero name
            // are fixed values.
            Assert.Equal("Tomo-no-ura", HeianTexts.IslandFor("A"));
            Assert.Equal("Naozane", HeianTexts.NameFor("A"));
            Assert.Equal(HeianTexts.NameFor("HERO_NAMES/MALE/HERO_NAME_5"), HeianTexts.NameFor("HERO_NAMES/MALE/HERO_NAME_5"));
            // The pick is taken from the female or the male pool according to the term's prefix.
            Assert.Contains(HeianTexts.NameFor("HERO_NAMES/FEMALE/HERO_NAME_5"), HeianTexts.FemaleNames);
            Assert.Contains(HeianTexts.NameFor("HERO_NAMES/MALE/HERO_NAME_5"), HeianTexts.MaleNames);
        }

        [Fact]
        public void Translation_ShortNameTermsKeptVikingRecapitalisedUnknownIslandsNamedOthersNot()
        {
            Host.Switch(Civ.Heian);
            string t;
            // The hero-name term ending in "B" keeps the game's text. A raid text that starts with
            // the replaced word is capitalised as "Pirate".
            Assert.Equal(new[] { "Ulf", "Pirate en vue !" }, new[] { Translate("HERO_NAMES/MALE/B", out t) ? t : null, Translate("UI/RAID", out t) ? t : null });
            // An island term with no entry still succeeds, and its name is taken from the Heian
            // island pool.
            Assert.True(Translate("ISLAND_NAMES/NOT_IN_THE_TABLE", out t));
            Assert.Contains(t, HeianTexts.Islands);
            // Any other unknown term fails and leaves null, so the game's missing-text handling
            // still applies.
            Assert.False(Translate("UI/NOT_IN_THE_TABLE", out t));
            Assert.Null(t);
        }

        static bool Translate(string term, out string translation) { return LocalizationManager.TryGetTranslation(term, out translation); }

        [Fact]
        public void HeroColour_NaNOrNegativeHueKeepsTheGamesColour()
        {
            Host.Switch(Civ.Heian);
            foreach (var hue in new[] { float.NaN, -0.2f })
            {
                var def = new HeroDefinition { hue = hue };
                // NaN and negative hues are not mapped to the palette, so the clan colour is
                // returned unchanged.
                Assert.Equal(def.clanColor, def.color);
            }
        }

        [Fact]
        public void StatTweaks_OncePerUnitAndNeverForAnEnemyOrItsChildren()
        {
            Host.Switch(Civ.Heian);
            var archer = World.NewArcher();
            archer.Setup();
            // Setup runs twice, yet the cooldown stays 1.15 and does not become 1.15 × 1.15 =
            // 1.3225.
            archer.Setup();
            Assert.Equal(1.15f, archer._archerySettings[0].cooldown);
            var enemy = World.NewSwordsman("Ennemi");
            // The VikingAgent marks the swordsman as an enemy. The archer placed under it counts
            // as its child.
            enemy.gameObject.AddComponent<VikingAgent>();
            var enemyArcher = World.NewArcher();
            enemyArcher.transform.SetParent(enemy.transform, false);
            enemy.Setup();
            enemyArcher.Setup();
            // The enemy keeps the game's values: sword damage 20 and archer cooldown 1.
            Assert.Equal(20f, enemy.damageLevels[0]);
            Assert.Equal(1f, enemyArcher._archerySettings[0].cooldown);
        }

        static Texture2D BrownTexture(string name, int size)
        {
            // An uncompressed RGBA32 texture with no mipmaps, filled with size × size brown
            // pixels, so any pixel shows whether it was overwritten.
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = name };
            t.SetPixels32(Enumerable.Repeat(World.Brown, size * size).ToArray());
            return t;
        }

        [Fact]
        public void TextureSwapper_ASizeMismatchOrAMissingFileKeepsTheGamesTexture()
        {
            // The game's textures are Heian already, and the Heian versions read are forgotten.
            TextureSwapper.Apply(Civ.Heian);
            ((IDictionary)AccessTools.Field(typeof(TextureSwapper), "heianTex").GetValue(null)).Clear();
            var small = BrownTexture("StartMenuShields", 16);
            // The 16-pixel texture named like a swappable one does not match the size of the Heian
            // file, so it keeps its brown pixels and the mismatch is logged.
            TextureSwapper.Apply(Civ.Heian);
            Assert.Equal(World.Brown, small.GetPixels32()[0]);
            Assert.Contains("Taille incorrecte pour StartMenuShields_Heian.png", Host.Log.ToString());
            // The refused copy is let go each time: no texture is left over.
            int textures = Resources.FindObjectsOfTypeAll<Texture2D>().Length;
            // A second Apply leaves the texture count unchanged, which shows the refused copy is
            // destroyed.
            TextureSwapper.Apply(Civ.Heian);
            Assert.Equal(textures, Resources.FindObjectsOfTypeAll<Texture2D>().Length);

            string dir = HeianPlugin.ModDir;
            // The empty temp directory makes the file lookup fail. The finally block restores
            // ModDir even if Apply throws.
            HeianPlugin.ModDir = Directory.CreateTempSubdirectory().FullName;
            var lone = BrownTexture("CampaignDeath", 32);
            try { TextureSwapper.Apply(Civ.Heian); }
            finally { HeianPlugin.ModDir = dir; }
            Assert.Equal(World.Brown, lone.GetPixels32()[0]);
            Assert.Contains("Texture introuvable", Host.Log.ToString());
            // Both test textures are destroyed so they do not count in later texture tallies.
            UnityEngine.Object.Destroy(small);
            UnityEngine.Object.Destroy(lone);
        }

        [Fact]
        public void PiecesTxt_LinesWithAnotherFieldCountAreSkipped()
        {
            var entries = AccessTools.Field(typeof(PortraitParts), "entries");
            // The loaded entries are saved here and put back in the finally block, so later
            // portrait tests use the real table.
            object kept = entries.GetValue(null);
            string dir = HeianPlugin.ModDir;
            HeianPlugin.ModDir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(HeianPlugin.ModDir, "textures", "portrait"));
            File.WriteAllLines(Path.Combine(HeianPlugin.ModDir, "textures", "portrait", "pieces.txt"),
                new[] { "a@0,0|a.png|1|2|3|4", "b@0,0|b.png|1|2|3", "c@0,0|c.png|1|2|3|4|5", "# pièces" });
            try
            {
                // LoadEntries is private and static, so it is called by reflection with no
                // instance and no arguments.
                AccessTools.Method(typeof(PortraitParts), "LoadEntries").Invoke(null, null);
                Assert.Equal(new[] { "a@0,0" }, ((IDictionary)entries.GetValue(null)).Keys.Cast<string>());
            }
            finally
            {
                HeianPlugin.ModDir = dir;
                entries.SetValue(null, kept);
            }
        }

        [Fact]
        public void HelmetRig_EboshiForAPointyRigUnlessTheHeianHelmetSitsOverACrown()
        {
            Host.Switch(Civ.Heian);
            // A pointy rig gets the eboshi when uncrowned, and the kabuto when the helmet sits
            // over a crown.
            foreach (var (crowned, kind) in new[] { (false, "eboshi"), (true, "kabuto") })
            {
                var hero = W.Hero("HERO_NAMES/FEMALE/HERO_NAME_3", 12, 0.55f, crowned, "Pointy");
                hero.MakeHero(World.Bank());
                Assert.Equal("HeianChef_0_0_" + kind, hero.GetComponentsInChildren<SpriteRenderer>().First(r => r.name == "Acier").sprite.name);
            }
        }

        [Fact]
        public void Campaign_RememberedByAnEarlierRunAndNordiquesForAnUnknownSeed()
        {
            // Appends a "seed|choice" line to the real campagnes.txt. Choice 1 is Heian, as in the
            // new-game menu test.
            File.AppendAllText(Path.Combine(HeianPlugin.ModDir, "campagnes.txt"), "777|1" + Environment.NewLine);
            Host.Switch(Civ.Nordique);
            CampaignManager.GenerateCampaign(new CampaignSave { seed = 777 });
            Assert.Equal(Civ.Heian, HeianPlugin.CurrentCiv);
            // A seed with no saved line falls back to Nordique.
            CampaignManager.GenerateCampaign(new CampaignSave { seed = 31337 });
            Assert.Equal(Civ.Nordique, HeianPlugin.CurrentCiv);
        }

        [Fact]
        public void MeshSet_RestoresTheFirstOriginalAndLeavesAMeshWithoutFile()
        {
            var set = new MeshSet("bows", "Archer_Bow_Short_2", "Archer_Bow_Nowhere");
            var mf = new GameObject("Arc").AddComponent<MeshFilter>();
            var game = mf.sharedMesh = new Mesh { name = "Archer_Bow_Short_2" };
            Assert.True(set.Swap(mf, Civ.Heian));
            // A second Heian swap changes nothing and returns false.
            Assert.False(set.Swap(mf, Civ.Heian));
            Assert.True(set.Swap(mf, Civ.Nordique));
            // Restoring gives back the original mesh instance, not a copy.
            Assert.Same(game, mf.sharedMesh);
            var lone = new GameObject("Arc").AddComponent<MeshFilter>();
            var own = lone.sharedMesh = new Mesh { name = "Archer_Bow_Nowhere" };
            // There is no file for this mesh name, so the swap fails and the filter keeps its own
            // mesh.
            Assert.False(set.Swap(lone, Civ.Heian));
            Assert.Same(own, lone.sharedMesh);
        }
    }
}
