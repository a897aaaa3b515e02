/*
 * Each test drives one job of the mod through the shared Host: its World holds the game objects,
 * Switch and Menus set the civilisation and the open menus, and Frames steps frames and returns
 * what was drawn. FrameDriver supplies the key presses and clicks. Most tests switch to Heian,
 * check game objects, drawn items, translations or the log, then switch to Nordique and check that
 * the game's own state comes back. The civilisation lives in HeianPlugin statics and the world is
 * shared, so each test first sets the civ and menus it needs instead of relying on what an earlier
 * test left.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ControlledRandomness;
using HarmonyLib;
using HeianMod.Example;
using I2.Loc;
using UnityEngine;
using Voxels.TowerDefense;
using Voxels.TowerDefense.HeroGeneration;
using Voxels.TowerDefense.ProfileInternals;
using Voxels.TowerDefense.UI;
using Xunit;

namespace HeianMod.Tests
{
    /// <summary>One test for each job of the mod, in the order of ../shared/JOBS.md.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this field is read from Host.World again
        /// at the start of each test.
        /// </summary>
        readonly World W = Host.World;

        [Fact]
        public void Start_BindsTheSavedChoiceAppliesThePatchesAndStartsTheUI()
        {
            Assert.Equal(Civ.Heian, Host.StartCiv);
            Assert.NotNull(Host.StartUI);
            // Counts the methods patched by every Harmony instance in the process, so a patch
            // added or removed anywhere changes this number.
            Assert.Equal(10, Harmony.GetAllPatchedMethods().Count());
            // The log line is only checked after a frame has run.
            Host.Frames();
            Assert.Contains("Interface du mod active (v1.1.2)", Host.Log.ToString());
        }

        [Fact]
        public void F9_SwitchesTheSavedChoiceAndTheCivWithAToast()
        {
            Host.Menus();
            // The switch to Nordique happens first, so the F9 press has a state to move away from.
            // The assertions then expect Heian, saved as choice 1.
            Host.Switch(Civ.Nordique);
            FrameDriver.PressKey(KeyCode.F9);
            var drawn = Host.Frames();
            Assert.Equal(Civ.Heian, HeianPlugin.CurrentCiv);
            Assert.Contains("Choix = 1", File.ReadAllText("BepInEx/config/heianmod.cfg"));
            Assert.Contains(drawn, d => d.text == "Civilisation : Japon – époque Heian");
            // The toast label is drawn during the next 25 frames and is gone in the 6 after that.
            Assert.Contains(Host.Frames(25), d => d.kind == "Label");
            Assert.DoesNotContain(Host.Frames(6), d => d.kind == "Label");
        }

        [Fact]
        public void StartupPicker_DrawnAtTheBottomACardChoosesAtOnceTheButtonCloses()
        {
            Host.Menus(title: true);
            Host.Switch(Civ.Nordique);
            var drawn = Host.Frames();
            // The picker spans x 610 to 1310 and y 688 to 1060, and the four items returned by
            // Drawn(8) include it.
            Assert.Equal(new Rect(610, 688, 700, 372), drawn.Drawn(8)[0].rect);
            Assert.Equal(4, drawn.Drawn(8).Length);
            Assert.Equal(3, drawn.Count(d => d.kind == "Button"));
            // The point (1120, 870) lies inside the picker rect. One click picks the civ at once,
            // with no confirm step.
            FrameDriver.Click(new Vector2(1120, 870));
            Host.Frames();
            Assert.Equal(Civ.Heian, HeianPlugin.CurrentCiv);
            // The point (960, 1000) lies near the bottom of the picker. After this click nothing
            // from Drawn(8) is drawn for five frames.
            FrameDriver.Click(new Vector2(960, 1000));
            Assert.Empty(Host.Frames(5).Drawn(8));
        }

        [Fact]
        public void NewGameMenu_SetsTheSavedChoiceShowsTheCardsOnTopAndFollowsTheChoice()
        {
            Host.Menus();
            // The stored choice says Heian while the live civ is Nordique. Opening the new-game
            // menu must apply the stored choice.
            HeianPlugin.SelectedCiv.Value = 1;
            HeianPlugin.SetCiv(Civ.Nordique);
            W.popup.OpenMenuInternal();
            Assert.Equal(Civ.Heian, HeianPlugin.CurrentCiv);
            var drawn = Host.Frames();
            // In this menu the cards sit at y 10, at the top, instead of the bottom position used
            // by the startup picker.
            Assert.Equal(10f, drawn.Drawn(8)[0].rect.y);
            Assert.Equal(2, drawn.Count(d => d.kind == "Button"));
            FrameDriver.Click(new Vector2(800, 192));
            Host.Frames();
            Assert.Equal(Civ.Nordique, HeianPlugin.CurrentCiv);
            HeianPlugin.SetCiv(Civ.Heian);
            // A SetCiv call from code is overridden within five frames while the menu is open, so
            // the menu's own choice wins.
            Host.Frames(5);
            Assert.Equal(Civ.Nordique, HeianPlugin.CurrentCiv);
        }

        [Fact]
        public void Campaign_IsGeneratedAndReloadedWithTheCivItWasStartedWith()
        {
            Host.Switch(Civ.Heian);
            // The campaign is started under Heian with seed 5005, which ties that seed to Heian.
            W.popup.StartCampaign(5005);
            Assert.Equal(5005, CampaignManager.current.seed);
            Host.Switch(Civ.Nordique);
            // Regenerating the same seed while Nordique is active switches back to Heian. Leaving
            // to the main menu then restores Nordique.
            CampaignManager.GenerateCampaign(new CampaignSave { seed = 5005 });
            Assert.Equal(Civ.Heian, HeianPlugin.CurrentCiv);
            MetaMenuHelpers.ExitToMainMenu();
            Assert.Equal(Civ.Nordique, HeianPlugin.CurrentCiv);
        }

        [Fact]
        public void TitleBadge_LargeOnTheTitleSmallOnTheMainMenuNotInTheNewGameMenu()
        {
            Host.Menus(title: true);
            Host.Switch(Civ.Heian);
            // The badge height is 1080 × 0.19 = 205.2 on the title screen, compared to three
            // decimal places.
            Assert.Equal(1080 * 0.19f, Host.Frames().Drawn(400)[0].rect.height, 3);
            Host.Menus(mainMenu: true);
            // On the main menu the height is 1080 × 0.115 = 124.2.
            Assert.Equal(1080 * 0.115f, Host.Frames().Drawn(400)[0].rect.height, 3);
            W.popup.OpenMenuInternal();
            Assert.Empty(Host.Frames(5).Drawn(400));
        }

        [Fact]
        public void Petals_FadeInOverTheMenusWithHeianAndOutOtherwise()
        {
            Host.Menus(mainMenu: true);
            Host.Switch(Civ.Heian);
            // Two samples of the petal alpha are taken two frames apart. The second must be
            // higher, which shows the petals fade in rather than appear at once.
            float a1 = Host.Frames(2).Drawn(48).Max(d => d.color.a);
            float a2 = Host.Frames(2).Drawn(48).Max(d => d.color.a);
            Assert.True(0 < a1 && a1 < a2);
            Host.Switch(Civ.Nordique);
            // After the switch to Nordique the alpha drops below its peak, and within ten frames
            // no petals are drawn.
            Assert.True(Host.Frames().Drawn(48).Max(d => d.color.a) < a2);
            Assert.Empty(Host.Frames(10).Drawn(48));
            Host.Switch(Civ.Heian);
            // With Heian active but the main menu closed, no petals are drawn.
            W.mainMenu.isOpen = false;
            Assert.Empty(Host.Frames(15).Drawn(48));
        }

        [Fact]
        public void HeianHero_IsTaggedBeforeTheGameBuildsItAndItsColourKeysLoggedOnce()
        {
            Host.Switch(Civ.Heian);
            var bank = World.Bank();
            var hero = W.Hero("HERO_NAMES/MALE/HERO_NAME_1", 7, 0.3f, true, "Round");
            hero.MakeHero(bank);
            // The private tags list is read by reflection using its field name, so renaming that
            // field breaks this test at run time.
            var tags = (List<Tag>)AccessTools.Field(typeof(PropertyBank), "tags").GetValue(bank);
            Assert.Contains(new Tag("HeianCiv", "Heian"), tags);
            Assert.Contains(new Tag("Helmet", "Round"), tags);
            string Html(string key) => ColorUtility.ToHtmlStringRGBA(hero.colorDict[key]);
            // Hue 0.3 selects palette[2], the same mapping checked in
            // HeianHeroColour_ComesFromThePaletteByHue. The maille colour is that entry moved 15%
            // toward white.
            Assert.Equal(ColorUtility.ToHtmlStringRGBA(Color.Lerp(Patch_HeroColor.palette[2], Color.white, 0.15f)), Html("MailleColor"));
            // These four colour keys get fixed values whatever the hue. Steel and guilded are both
            // opaque white.
            Assert.Equal(new[] { "FFFFFFFF", "8C2A22FF", "E9E2D0FF", "FFFFFFFF" }, new[] { Html("SteelColor"), Html("LeatherColor"), Html("PaddingColor"), Html("GuildedColor") });
            Assert.DoesNotContain("C08030FF", new[] { Html("HairColor"), Html("BeardColor") });
            var other = World.Bank();
            // This second hero is also asked for "Round", but its bank gets a Pointy helmet tag,
            // so the Helmet tag does not just copy the requested helmet.
            W.Hero("HERO_NAMES/MALE/HERO_NAME_3", 8, 0.3f, true, "Round").MakeHero(other);
            Assert.Contains(new Tag("Helmet", "Pointy"), (List<Tag>)AccessTools.Field(typeof(PropertyBank), "tags").GetValue(other));
            // Two heroes were built, but the colour-key message appears in the log only once.
            Assert.Equal(1, Host.Count("Clés de couleur des héros"));
        }

        [Fact]
        public void HeianHeroColour_ComesFromThePaletteByHue()
        {
            // The definition is built before either switch. Its colour changes with the active
            // civ, so it is worked out when read, not stored.
            var def = new HeroDefinition { hue = 0.3f };
            Host.Switch(Civ.Heian);
            Assert.Equal(Patch_HeroColor.palette[2], def.color);
            Host.Switch(Civ.Nordique);
            Assert.Equal(def.clanColor, def.color);
        }

        static string T(string term)
        {
            // If no translation exists, the value of t is whatever TryGetTranslation leaves in its
            // out parameter.
            string t;
            LocalizationManager.TryGetTranslation(term, out t);
            return t;
        }

        [Fact]
        public void HeianTexts_NameIslandsAndHeroesOverrideTermsAndTurnVikingsIntoPirates()
        {
            Host.Switch(Civ.Heian);
            // Under Heian, island names, hero names and a class name are replaced, and "Vikings"
            // becomes lower-case "pirates" in the middle of a sentence.
            Assert.Equal(new[] { "Tsuwajima", "Mitsunaka", "Yumi-shi", "Les pirates attaquent au printemps" },
                new[] { T("ISLAND_NAMES/ISLAND_07"), T("HERO_NAMES/MALE/HERO_NAME_12"), T("UPGRADES/ARCHER/CLASS/NAME"), T("UI/RAID_HINT") });
            Host.Switch(Civ.Nordique);
            // Under Nordique the same terms give the game's own texts again.
            Assert.Equal(new[] { "Skarðsey", "Bjorn", "Archers", "Les Vikings attaquent au printemps" },
                new[] { T("ISLAND_NAMES/ISLAND_07"), T("HERO_NAMES/MALE/HERO_NAME_12"), T("UPGRADES/ARCHER/CLASS/NAME"), T("UI/RAID_HINT") });
        }

        [Fact]
        public void HeianCombat_ChangesThePlayersArchersSpearsAndSwords()
        {
            Host.Switch(Civ.Heian);
            var archer = World.NewArcher();
            var spear = World.NewSpearman();
            var sword = World.NewSwordsman("Épéiste");
            // Setup applies the tweaks, so every field read below is read after it.
            archer.Setup();
            spear.Setup();
            sword.Setup();
            var s = archer._archerySettings[0];
            // Heian archer values: cooldown 1.15, spread 0.4, damage 12.5. A Nordic archer keeps
            // cooldown 1.
            Assert.Equal(new[] { 1.15f, 0.4f, 12.5f }, new[] { s.cooldown, s.spread, s.attackSettings.damage });
            Assert.Equal(new[] { 2.4f, 11f, 4.5f }, new[] { spear.spearLength, spear.attackSettings[0].damage, spear.attackSettings[0].knockback });
            // Both sword levels keep a 1.25 ratio (23 × 1.25 = 28.75, 3.4 × 1.25 = 4.25). The
            // first value, 23, is 1.15 times the 20 that an enemy sword keeps in RuleTests.
            Assert.Equal(new[] { 23f, 28.75f, 3.4f, 4.25f }, sword.damageLevels.Concat(sword.knockbackLevels));
            Host.Switch(Civ.Nordique);
            var nordic = World.NewArcher();
            nordic.Setup();
            Assert.Equal(1f, nordic._archerySettings[0].cooldown);
        }

        [Fact]
        public void TextureSwap_TheNineTexturesTakeTheHeianPixelsAndGetTheirOwnBack()
        {
            // The first nine textures are captured before the switch, so the same objects are
            // checked after the swap and after the restore.
            var nine = W.textures.Take(9).ToArray();
            Host.Menus();
            Host.Switch(Civ.Heian);
            // Thirteen frames are stepped before checking. Only the first and last pixel of each
            // texture are compared.
            Host.Frames(13);
            Assert.All(nine, t => Assert.Equal(new[] { Host.Heian, Host.Heian }, new[] { t.GetPixels32()[0], t.GetPixels32().Last() }));
            Host.Switch(Civ.Nordique);
            Host.Frames(13);
            Assert.All(nine, t => Assert.Equal(new[] { World.Brown, World.Brown }, new[] { t.GetPixels32()[0], t.GetPixels32().Last() }));
        }

        [Fact]
        public void MeshSwaps_BowsShieldsHousesAndShipsTakeTheHeianMeshesAndGetTheirOwnBack()
        {
            var filters = new[] { W.bow, W.shield, W.house, W.ship };
            Host.Menus();
            Host.Switch(Civ.Heian);
            Host.Frames(13);
            // A swapped mesh is named after its transform plus "_Heian".
            Assert.All(filters, f => Assert.Equal(f.sharedMesh.name, f.transform.name + "_Heian"));
            // Six triangle indices means each Heian mesh holds two triangles.
            Assert.All(filters, f => Assert.Equal(6, f.sharedMesh.triangles.Length));
            Host.Switch(Civ.Nordique);
            Host.Frames(13);
            // After the switch back, each filter holds a mesh named exactly after its transform.
            Assert.All(filters, f => Assert.Equal(f.sharedMesh.name, f.transform.name));
        }

        [Fact]
        public void CoinImages_AreEachLoggedOnce()
        {
            Host.Menus();
            Host.Frames(25);
            // The coin message is logged once even though the menus run for 25 frames.
            Assert.Equal(1, Host.Count("Pièce UI : Pièces sprite=UI_Coin"));
        }

        [Fact]
        public void Emblems_FollowTheCivAtEverySwitch()
        {
            Host.Switch(Civ.Heian);
            Assert.Equal(new[] { "Traits_Giant_Heian", "Hero_Class_Archer_Heian" }, new[] { W.trait.infoSprite.texture.name, W.heroClass.infoSprite.texture.name });
            Host.Switch(Civ.Nordique);
            // After the switch back, both emblems are drawn from the UI_Sprites sheet again.
            Assert.Equal(new[] { "UI_Sprites", "UI_Sprites" }, new[] { W.trait.infoSprite.texture.name, W.heroClass.infoSprite.texture.name });
        }

        [Fact]
        public void HeianPortrait_HelmetOverTheCrownSheetPiecesSwappedAllRestoredForNordiques()
        {
            Host.Switch(Civ.Heian);
            var hero = W.Hero("HERO_NAMES/MALE/HERO_NAME_1", 7, 0.3f, true, "Round");
            // Child renderers, inactive ones included, are keyed by name. ToDictionary throws if
            // two children share a name.
            var r = hero.GetComponentsInChildren<SpriteRenderer>(true).ToDictionary(x => x.name);
            hero.MakeHero(World.Bank());
            Assert.Equal(new[] { "Heian_RoundSteel.png", "Heian_Hair.png" }, new[] { r["Couronne"].sprite.texture.name, r["Cheveux"].sprite.texture.name });
            // The crown is widened by 1.25: 0.32 × 1.25 = 0.4, checked to four decimals.
            Assert.Equal(0.32f * 1.25f, r["Couronne"].bounds.size.x, 4);
            // The helmet image is shown on the crown renderer, while the gilding and border
            // renderers are hidden.
            Assert.Equal(new[] { true, false, false }, new[] { r["Couronne"].enabled, r["Dorure"].enabled, r["Bordure"].enabled });
            Assert.Equal("HeianChef_0_0_kabuto", r["Acier"].sprite.name);
            Assert.Equal(2, hero.drawCount);
            Host.Switch(Civ.Nordique);
            // The same hero is rebuilt after the switch. Every renderer must be enabled again, use
            // the game's sheets, and have the crown scale set back to one.
            hero.MakeHero(World.Bank());
            Assert.All(r.Values, x => Assert.True(x.enabled));
            Assert.All(r.Values, x => Assert.Contains(x.sprite.texture.name, new[] { "Heroes2_Spriteshop", "PartTex_Spriteshop", "UI_Sprites" }));
            Assert.Equal("Heroes2_Spriteshop_Crown_0", r["Couronne"].sprite.name);
            Assert.Equal(Vector3.one, r["Couronne"].transform.localScale);
        }

        [Fact]
        public void ClanBanner_HeianForAHeroMadeAsHeianTheGamesOtherwise()
        {
            Host.Switch(Civ.Heian);
            var hero = W.Hero("HERO_NAMES/MALE/HERO_NAME_1", 7, 0.3f, true, "Round");
            var banner = hero.GetComponentsInChildren<SpriteRenderer>().First(x => x.name == "Bannière");
            // The game's sprite is kept before MakeHero, so the final check can require that exact
            // instance back.
            var game = banner.sprite;
            hero.MakeHero(World.Bank());
            Assert.Equal("Hero_Banner_0_Heian", banner.sprite.texture.name);
            // The Heian banner keeps the pivot of the game's sprite, so it sits in the same place.
            Assert.Equal(game.pivot, banner.sprite.pivot);
            Host.Switch(Civ.Nordique);
            hero.MakeHero(World.Bank());
            Assert.Same(game, banner.sprite);
        }
    }
}
