/*
 * Builds the scene the demo plays in. Loader puts the plug-in on a new game object. World.Build
 * makes a canvas with the title screen, main menu and new-game popup, brown textures named and
 * sized as the mod's files, sprite sheets cut into named pieces, units with fixed attack values,
 * loose meshes and a French term table, and keeps on World what Program reads later. Hero
 * assembles a hero from the renderers its portrait uses, and Bank gives the tags drawn for it.
 */
using System.Collections.Generic;
using ControlledRandomness;
using HarmonyLib;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Voxels.TowerDefense;
using Voxels.TowerDefense.HeroGeneration;
using Voxels.TowerDefense.UI;

namespace HeianMod.Example
{
    /// <summary>
    /// Le chargeur de plug-ins : un objet de jeu, le plug-in dessus (Awake s'exécute à l'ajout).
    /// </summary>
    public static class Loader
    {
        public static HeianPlugin Load()
        {
            // Awake runs inside AddComponent, so the plug-in has started when Load returns.
            return new GameObject("Chargeur de plug-ins").AddComponent<HeianPlugin>();
        }
    }

    /// <summary>
    /// Le jeu, tel que le mod le voit : menus, textures, unités, héros, termes et traits, faits avec les
    /// stand-ins. Le jeu dessine en brun ; les fichiers heian du mod sont d'une autre couleur.
    /// </summary>
    public class World
    {
        public static readonly Color32 Brown = new Color32(150, 90, 40, 255);

        public AccountLoader title;
        public MainMenu mainMenu;
        public NewGameOptionsPopup popup;
        public readonly List<Texture2D> textures = new List<Texture2D>();
        public Archery archer;
        public Spear spear;
        public Swordsman swordsman, enemy;
        public MeshFilter bow, shield, house, ship;
        public Image coin;
        public HeroUpgradeDefinition trait, heroClass;
        public Sprite heroSheetHair;
        Sprite crown, gold, steel, trim, banner;

        public static World Build()
        {
            var w = new World();
            // Écran titre : le logo sous un Canvas, menus fermés.
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            w.title = Child(canvas.transform, "Titre").AddComponent<AccountLoader>();
            // Passing typeof(RectTransform) makes its transform a RectTransform, which the cast
            // and sizeDelta need.
            var logo = (RectTransform)new GameObject("Logo", typeof(RectTransform)).transform;
            logo.SetParent(w.title.transform, false);
            logo.localPosition = new Vector3(960f, 860f, 0f);
            logo.sizeDelta = new Vector2(800f, 200f);
            // logoContainer is not public, so Harmony's AccessTools sets it by reflection. With
            // the centre pivot the logo spans (560, 760) to (1360, 960), so Program's first click
            // at (1120, 870) falls inside it.
            AccessTools.Field(typeof(AccountLoader), "logoContainer").SetValue(w.title, logo);
            w.mainMenu = Child(canvas.transform, "Menu principal").AddComponent<MainMenu>();
            w.popup = Child(canvas.transform, "Nouvelle partie").AddComponent<NewGameOptionsPopup>();

            // Les neuf textures que le mod échange, à la taille de ses fichiers.
            w.Tex("PartTex_Spriteshop", 64, 64, TextureFormat.RGBA32, false);
            w.Tex("PartTex_Median_BlurAlpha", 32, 32, TextureFormat.RGBA32, false);
            w.Tex("SpriteAtlasTexture-Sprites (Group 0)-2048x1024-fmt4", 2048, 1024, TextureFormat.RGBA32, false);
            w.Tex("SpriteAtlasTexture-Sprites (Group 2)-1024x2048-fmt12", 1024, 2048, TextureFormat.DXT5, false);
            w.Tex("SpriteAtlasTexture-Sprites (Group 3)-64x64-fmt4", 64, 64, TextureFormat.RGBA32, false);
            w.Tex("CampaignDeath", 32, 32, TextureFormat.RGBA32, false);
            w.Tex("UI_Decoration", 32, 32, TextureFormat.RGBA32, true);
            w.Tex("StartMenuShields", 32, 32, TextureFormat.RGBA32, false);
            w.Tex("Palette", 16, 16, TextureFormat.ARGB32, false);

            // Planches de sprites : portraits des héros, pièces du casque, bannières, emblèmes, pièces d'or.
            var heroes = w.Tex("Heroes2_Spriteshop", 128, 32, TextureFormat.RGBA32, false);
            w.crown = Piece(heroes, "Heroes2_Spriteshop_Crown_0", 0, 32, 16);
            Piece(heroes, "Heroes2_Spriteshop_#RoundSteel_0", 32, 16, 16);
            w.heroSheetHair = Piece(heroes, "Heroes2_Spriteshop_Hair_0", 64, 16, 16);
            w.gold = Piece(heroes, "Heroes2_Spriteshop_HeroGold_0", 96, 16, 16);
            // textures[0] is the 64x64 PartTex_Spriteshop; steel and trim are 16x16 squares at x 0
            // and x 16 of its bottom edge.
            w.steel = Piece(w.textures[0], "PartTex_Spriteshop_Steel_0", 0, 16, 16);
            w.trim = Piece(w.textures[0], "PartTex_Spriteshop_Trim_0", 16, 16, 16);
            var ui = w.Tex("UI_Sprites", 256, 64, TextureFormat.RGBA32, false);
            // UI_Sprites is cut from left to right: banner at x 0 to 32 (32x64), trait emblem 32
            // to 96, class emblem 96 to 160, coin 160 to 192 (32x32).
            w.banner = Piece(ui, "Hero_Banner_0", 0, 32, 64);
            // Trait and class stay on World so Program can log their emblem textures before and
            // after the return to the menu.
            w.trait = new HeroUpgradeDefinition { name = "Géant", infoSprite = Piece(ui, "Traits_Giant", 32, 64, 64) };
            w.heroClass = new HeroUpgradeDefinition { name = "Archers", infoSprite = Piece(ui, "Hero_Class_Archer", 96, 64, 64) };
            w.coin = Child(canvas.transform, "Pièces").AddComponent<Image>();
            w.coin.sprite = Piece(ui, "UI_Coin", 160, 32, 32);
            w.coin.material = new Material { name = "UI_Default" };

            // Unités du joueur, un ennemi, une maison, un navire.
            w.archer = NewArcher();
            // Index 0 is the bow mesh NewArcher adds; the search starts at the archer itself,
            // which has no MeshFilter of its own.
            w.bow = w.archer.GetComponentsInChildren<MeshFilter>()[0];
            w.spear = NewSpearman();
            w.swordsman = NewSwordsman("Épéiste");
            w.shield = AddMesh(w.swordsman.transform, "Weapons_Shield_1");
            // The shield is a child of the swordsman; the enemy is another swordsman with
            // VikingAgent, so both start with damage levels 20 and 25.
            w.shield.gameObject.AddComponent<Shield>();
            w.enemy = NewSwordsman("Ennemi");
            w.enemy.gameObject.AddComponent<VikingAgent>();
            w.house = AddMesh(null, "Village_House_1");
            w.ship = AddMesh(null, "Ship_Longship_1");

            // Table des termes du jeu (en français).
            var terms = LocalizationManager.Terms;
            terms["ISLAND_NAMES/ISLAND_07"] = "Skarðsey";
            terms["HERO_NAMES/MALE/HERO_NAME_12"] = "Bjorn";
            terms["HERO_NAMES/FEMALE/HERO_NAME_3"] = "Astrid";
            terms["HERO_NAMES/MALE/B"] = "Ulf";
            terms["UPGRADES/ARCHER/CLASS/NAME"] = "Archers";
            terms["UI/RAID"] = "Viking en vue !";
            terms["UI/RAID_HINT"] = "Les Vikings attaquent au printemps";
            terms["UI/PLAY"] = "Jouer";
            return w;
        }

        /// <summary>
        /// Un héros et son portrait : couronne (s'il en a), cheveux, dorure, le casque de la silhouette
        /// (HeroSprite/Helmet #Round ou #Pointy) et la bannière du clan.
        /// </summary>
        public MonoHero Hero(string nameTerm, int seed, float hue, bool crowned, string helmet)
        {
            // Crown, hair, gilding and banner are direct children of the hero. Steel and trim sit
            // two levels down, under HeroSprite and then Helmet #Round or #Pointy, so the helmet
            // shape is carried only by that object's name.
            var hero = new GameObject("Héros " + nameTerm).AddComponent<MonoHero>();
            hero.seed = seed;
            hero.heroDef = new HeroDefinition { nameTerm = nameTerm, hue = hue };
            // A hero without a crown gets five sprite renderers instead of six.
            if (crowned) AddRenderer(hero.transform, "Couronne", crown, new Vector3(0f, 0.3f, 0f));
            AddRenderer(hero.transform, "Cheveux", heroSheetHair, new Vector3(0f, 0.2f, 0f));
            AddRenderer(hero.transform, "Dorure", gold, new Vector3(0f, 0.1f, 0f));
            var rig = Child(Child(hero.transform, "HeroSprite").transform, "Helmet #" + helmet).transform;
            AddRenderer(rig, "Acier", steel, Vector3.zero);
            AddRenderer(rig, "Bordure", trim, Vector3.zero);
            AddRenderer(hero.transform, "Bannière", banner, new Vector3(0.5f, 0f, 0f));
            return hero;
        }

        /// <summary>Les étiquettes que le jeu tire pour un héros.</summary>
        public static PropertyBank Bank()
        {
            // Each call makes a new bank with the same tags: a Crown helmet and colours given as
            // #RRGGBBAA strings.
            var bank = new PropertyBank();
            bank.AddTag("Helmet", "Crown");
            bank.AddTag("SkinColor", "#E0B090FF");
            bank.AddTag("HairColor", "#C08030FF");
            bank.AddTag("BeardColor", "#C08030FF");
            bank.AddTag("SteelColor", "#A0A0A8FF");
            return bank;
        }

        /// <summary>
        /// Fills the whole texture with Brown and appends it to textures, so list order is creation
        /// order; the pixel array has width*height entries, e.g. 2048*1024 = 2097152 for the Group
        /// 0 atlas.
        /// </summary>
        Texture2D Tex(string name, int width, int height, TextureFormat format, bool mips)
        {
            var t = new Texture2D(width, height, format, mips) { name = name };
            var px = new Color32[width * height];
            for (int i = 0; i < px.Length; i++) px[i] = Brown;
            t.SetPixels32(px);
            textures.Add(t);
            return t;
        }

        static Sprite Piece(Texture2D sheet, string name, int x, int width, int height)
        {
            // Every rect starts at y 0, so each piece is cut from the sheet's bottom edge; pivot
            // (0.5, 0) is the bottom centre, at 100 pixels per unit.
            var s = Sprite.Create(sheet, new Rect(x, 0, width, height), new Vector2(0.5f, 0f), 100f);
            s.name = name;
            return s;
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            // With worldPositionStays false the local position is left unchanged, so the new child
            // sits at its parent's origin until it is moved.
            go.transform.SetParent(parent, false);
            return go;
        }

        static void AddRenderer(Transform parent, string name, Sprite sprite, Vector3 at)
        {
            var r = Child(parent, name).AddComponent<SpriteRenderer>();
            r.sprite = sprite;
            // Set after parenting, so the offset is relative to the parent: the crown sits 0.3
            // above the hero's origin.
            r.transform.localPosition = at;
        }

        static MeshFilter AddMesh(Transform parent, string meshName)
        {
            var mf = (parent != null ? Child(parent, meshName) : new GameObject(meshName)).AddComponent<MeshFilter>();
            mf.sharedMesh = new Mesh { name = meshName };
            return mf;
        }

        public static Archery NewArcher()
        {
            var a = new GameObject("Archer").AddComponent<Archery>();
            a._archerySettings = new[] { new Archery.ArcherySettings { cooldown = 1f, spread = 0.5f, attackSettings = new AttackSettings { damage = 10f, knockback = 2f } } };
            AddMesh(a.transform, "Archer_Bow_Short_1");
            return a;
        }

        public static Spear NewSpearman()
        {
            var s = new GameObject("Lancier").AddComponent<Spear>();
            s.spearLength = 2f;
            s.attackSettings = new[] { new AttackSettings { damage = 10f, knockback = 5f } };
            return s;
        }

        public static Swordsman NewSwordsman(string name)
        {
            var s = new GameObject(name).AddComponent<Swordsman>();
            // Two levels each: damage 20 then 25, knockback 4 then 5; Program logs only index 0.
            s.damageLevels = new[] { 20f, 25f };
            s.knockbackLevels = new[] { 4f, 5f };
            return s;
        }
    }
}
