/*
 * Plays a short session of the game from a console, driving frames and input through FrameDriver
 * and printing each step through Say. The plug-in is added before World.Build creates the scene.
 * The session then goes from the title screen to the main menu and campaign 4242, makes two hero
 * portraits, dumps the translations and unit values, and goes back to the menu to resume the same
 * campaign. HeianPlugin.CurrentCiv is logged after each screen or campaign change.
 */
using System;
using System.IO;
using System.Linq;
using I2.Loc;
using UnityEngine;
using Voxels.TowerDefense;
using Voxels.TowerDefense.HeroGeneration;
using Voxels.TowerDefense.ProfileInternals;
using Voxels.TowerDefense.UI;

namespace HeianMod.Example
{
    /// <summary>
    /// Une courte partie, image par image : le chargeur, le jeu et le joueur sont joués ici, le mod tourne
    /// tel quel. Sa propre sortie est son journal ; le reste est écrit entre crochets.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Le dossier du jeu : le réglage du mod s'y garde (BepInEx/config) d'un lancement à l'autre.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Say("Chargement du plug-in");
            // AddComponent sends Awake at once, so the plug-in is running before any scene object
            // exists.
            Loader.Load();
            var w = World.Build();
            Say("Civilisation au lancement : " + HeianPlugin.CurrentCiv);

            Say("Écran titre");
            w.title.isOpen = true;
            Frames(3);
            Draws();
            Say("Clic sur la carte heian, puis sur le bouton");
            // One frame runs after each click before its result is logged or drawn.
            FrameDriver.Click(new Vector2(1120f, 870f));
            Frames(1);
            Say("Civilisation : " + HeianPlugin.CurrentCiv);
            FrameDriver.Click(new Vector2(960f, 1000f));
            Frames(1);
            Draws();

            Say("Menu principal");
            w.title.isOpen = false;
            w.mainMenu.isOpen = true;
            Frames(8);
            Draws();

            Say("Menu Nouvelle partie, puis campagne 4242");
            w.popup.OpenMenuInternal();
            Frames(5);
            Draws();
            // The same seed later goes into the CampaignSave used to resume the campaign.
            w.popup.StartCampaign(4242);
            Say("Civilisation de la campagne : " + HeianPlugin.CurrentCiv);
            Frames(13);

            Say("Deux héros");
            // The crowned first hero is kept so its portrait can be made again after the return to
            // the menu.
            var chief = w.Hero("HERO_NAMES/MALE/HERO_NAME_12", 7, 0.3f, true, "Round");
            Portrait(chief);
            Portrait(w.Hero("HERO_NAMES/FEMALE/HERO_NAME_3", 12, 0.55f, false, "Pointy"));

            Say("Traductions");
            foreach (var term in LocalizationManager.Terms.Keys.ToArray())
            {
                string t;
                LocalizationManager.TryGetTranslation(term, out t);
                Say(term + " -> " + t);
            }

            Say("Unités");
            // Setup runs before the values are logged, so the printed figures are those Setup
            // leaves, not necessarily the ones World set (cooldown 1, spread 0.5, damage 10, spear
            // length 2, sword damage 20).
            w.archer.Setup();
            w.spear.Setup();
            w.swordsman.Setup();
            w.enemy.Setup();
            Say("Archer : recharge " + w.archer._archerySettings[0].cooldown + ", dispersion " + w.archer._archerySettings[0].spread
                + ", dégâts " + w.archer._archerySettings[0].attackSettings.damage);
            Say("Lance : " + w.spear.spearLength + " ; épée : " + w.swordsman.damageLevels[0] + " ; ennemi : " + w.enemy.damageLevels[0]);
            Say("Meshes : " + string.Join(", ", new[] { w.bow, w.shield, w.house, w.ship }.Select(m => m.sharedMesh.name)));
            Say("Emblèmes : " + w.trait.infoSprite.texture.name + ", " + w.heroClass.infoSprite.texture.name);

            Say("Retour au menu principal");
            MetaMenuHelpers.ExitToMainMenu();
            Say("Civilisation : " + HeianPlugin.CurrentCiv);
            Say("F9");
            FrameDriver.PressKey(KeyCode.F9);
            Frames(1);
            Draws();
            Say("Reprise de la campagne 4242");
            CampaignManager.GenerateCampaign(new CampaignSave { seed = 4242 });
            Say("Civilisation de la campagne : " + HeianPlugin.CurrentCiv);
            MetaMenuHelpers.ExitToMainMenu();
            Say("Retour au menu : " + HeianPlugin.CurrentCiv + " ; le héros refait");
            Portrait(chief);
            Frames(13);
            Say("Meshes : " + string.Join(", ", new[] { w.bow, w.shield, w.house, w.ship }.Select(m => m.sharedMesh.name)));
            Say("Emblèmes : " + w.trait.infoSprite.texture.name + ", " + w.heroClass.infoSprite.texture.name);
        }

        static void Say(string text) { Console.WriteLine("[Démo] " + text); }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++) FrameDriver.Frame();
        }

        /// <summary>Ce que la dernière image a dessiné ; les pétales (texture 48x48) sont comptés.</summary>
        static void Draws()
        {
            // Draws with a texture 48 pixels wide count as petals: they are summed up as a count
            // and their highest alpha to two decimals, e.g. a highest alpha of 0.754 prints as
            // 0.75.
            var drawn = FrameDriver.LastFrame;
            var petals = drawn.Where(d => d.texture != null && d.texture.width == 48).ToArray();
            foreach (var d in drawn.Except(petals))
                Say("  " + d.kind + " " + d.rect + (d.texture != null ? " " + d.texture.width + "x" + d.texture.height : "") + (string.IsNullOrEmpty(d.text) ? "" : " \"" + d.text + "\""));
            if (petals.Length > 0) Say("  pétales : " + petals.Length + ", opacité " + petals.Max(d => d.color.a).ToString("F2"));
        }

        static void Portrait(MonoHero hero)
        {
            // Each call gets a new bank with the same five tags, so the redrawn portrait starts
            // from the same input.
            hero.MakeHero(World.Bank());
            foreach (var r in hero.GetComponentsInChildren<SpriteRenderer>(true))
                Say("  " + r.name + " : " + r.sprite.name + (r.enabled ? "" : " (caché)") + " " + r.sprite.texture.name);
            // Colours print as RRGGBBAA hex, e.g. (1, 0.5, 0, 1) gives FF8000FF.
            Say("  couleurs : " + string.Join(", ", hero.colorDict.Select(kv => kv.Key + "=" + ColorUtility.ToHtmlStringRGBA(kv.Value)))
                + " ; portrait dessiné " + hero.drawCount + " fois");
        }
    }
}
