/*
 * Adds a choice between a Nordic base civilisation (0) and a Heian civilisation (1) to the game,
 * using a Unity MonoBehaviour and Harmony patches. HeianUI polls on unscaled time: every 0.4 s it
 * reads the new-game popup's static instance by reflection and refreshes the title and main-menu
 * state. Every second it reapplies the mesh, texture and icon swaps for the current civilisation.
 * OnGUI draws the picker, title badge, toast and petals from that polled state. Prefixes on
 * campaign start, popup opening, campaign generation and exit to menu keep CurrentCiv in step with
 * SelectedCiv or the civilisation remembered for a campaign, while other patches restyle heroes
 * and rewrite translations when Heian is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using I2.Loc;
using RTM.UISystem;
using UnityEngine;
using ControlledRandomness;
using Voxels.TowerDefense;
using Voxels.TowerDefense.HeroGeneration;
using Voxels.TowerDefense.ProfileInternals;
using Voxels.TowerDefense.UI;

namespace HeianMod {
    /// <summary>
    /// Polls game state in Update and only draws in OnGUI, so OnGUI never searches the scene or
    /// uses reflection itself.
    /// </summary>
    public class HeianUI : MonoBehaviour {
        /// <summary>
        /// Holds the popup only while it is open, so every "popup == null" test in OnGUI means the
        /// new-game menu is closed.
        /// </summary>
        private NewGameOptionsPopup popup;
        bool wasOpen;
        float nextPopupCheck, nextHouseCheck;
        GUIStyle titleStyle, btnStyle, btnOnStyle, boxStyle;
        bool started;
        bool startupPick;
        bool startupDone;
        float toastUntil;
        AccountLoader title;
        MainMenu mainMenuRef;
        bool inMenus;
        RectTransform logo;
        Rect logoScreen;
        bool showBadge;
        bool loggedLogo;
        GUIStyle badgeStyle, badgeShadow;
        Texture2D titleTex;
        bool titleTried;
        /// <summary>
        /// Reflection handles to the popup's static instance field and the title screen's logo
        /// field, both resolved once per type load.
        /// </summary>
        static readonly System.Reflection.FieldInfo popupInstance = AccessTools.Field(typeof(NewGameOptionsPopup), "instance");
        static readonly System.Reflection.FieldInfo titleLogo = AccessTools.Field(typeof(AccountLoader), "logoContainer");

        void Update() {
            if (!started) {
                started = true;
                HeianPlugin.Log.LogInfo("Interface du mod active (v1.1.2). Raccourci : F9 pour changer de civilisation.");
            }
            // While the startup picker is shown, Return or Escape dismisses it without needing the
            // picker's button.
            if (startupPick) {
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) {
                    startupPick = false;
                }
            }
            // F9 toggles the stored choice: 0 becomes 1, and 1 (or any other non-zero value)
            // becomes 0. The new civilisation is applied at once, and a toast shows for 3 s.
            if (Input.GetKeyDown(KeyCode.F9)) {
                HeianPlugin.SelectedCiv.Value = HeianPlugin.SelectedCiv.Value == 0 ? 1 : 0;
                HeianPlugin.SetCiv((Civ)HeianPlugin.SelectedCiv.Value);
                toastUntil = Time.unscaledTime + 3f;
            }
            // Throttles the popup lookup and menu refresh to one pass every 0.4 s of unscaled
            // time, so they still run while the game is paused.
            if (Time.unscaledTime >= nextPopupCheck) {
                nextPopupCheck = Time.unscaledTime + 0.4f;
                var p = popupInstance.GetValue(null) as NewGameOptionsPopup;
                bool open = p != null && p.isOpen;
                // Logs only on an open/closed transition, not on every poll.
                if (open != wasOpen) { wasOpen = open; HeianPlugin.Log.LogInfo(open ? "Menu Nouvelle partie ouvert : affichage du choix de civilisation" : "Menu Nouvelle partie fermé"); }
                popup = open ? p : null;
                UpdateMainMenu();
                // Offers the startup picker exactly once, on the first poll where the title screen
                // or the main menu is visible.
                if (!startupDone && (showBadge || (mainMenuRef != null && mainMenuRef.isOpen))) {
                    startupDone = true;
                    startupPick = true;
                    HeianPlugin.Log.LogInfo("Choix de civilisation proposé au lancement");
                }
                // Nested inside the 0.4 s check, so the asset swaps run on the first poll after
                // the 1 s deadline, about every 1.2 s in practice.
                if (Time.unscaledTime >= nextHouseCheck) {
                    nextHouseCheck = Time.unscaledTime + 1f;
                    HouseMeshes.Apply(HeianPlugin.CurrentCiv);
                    ShipMeshes.Apply(HeianPlugin.CurrentCiv);
                    TextureSwapper.Apply(HeianPlugin.CurrentCiv);
                    WeaponMeshes.Apply(HeianPlugin.CurrentCiv);
                    CoinIcons.Apply(HeianPlugin.CurrentCiv);
                }
                // While the new-game popup is open, a selection that differs from the current
                // civilisation is pushed through SetCiv.
                if (popup != null && (int)HeianPlugin.CurrentCiv != HeianPlugin.SelectedCiv.Value) {
                    HeianPlugin.SetCiv((Civ)HeianPlugin.SelectedCiv.Value);
                }
            }
        }

        /// <summary>
        /// Caches failures as null too, so a missing or unreadable picker image is tried only once.
        /// </summary>
        readonly Dictionary<string, Texture2D> pickTex = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Loads picker/&lt;n&gt;.png from the mod folder into a clamped RGBA texture kept across
        /// scene loads. Any exception is swallowed and leaves null.
        /// </summary>
        Texture2D PickerTex(string n) {
            Texture2D t;
            if (pickTex.TryGetValue(n, out t)) return t;
            t = null;
            try {
                string p = Path.Combine(HeianPlugin.ModDir, Path.Combine("picker", n + ".png"));
                if (File.Exists(p)) {
                    t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    ImageConversion.LoadImage(t, File.ReadAllBytes(p));
                    t.wrapMode = TextureWrapMode.Clamp;
                    UnityEngine.Object.DontDestroyOnLoad(t);
                }
            } catch { }
            pickTex[n] = t;
            return t;
        }

        /// <summary>
        /// Draws the panel and the two civilisation cards for the current choice. It returns true
        /// only on the GUI event where the confirm button is clicked, which needs withButton.
        /// </summary>
        bool DrawPicker(bool bottom, bool withButton) {
            int civ = HeianPlugin.SelectedCiv.Value;
            string nom = civ == 1 ? "heian" : "nordique";
            Texture2D panel = PickerTex("Panneau_" + nom);
            // With no panel image nothing is drawn and false is returned, so the startup picker
            // can then only be closed with Return or Escape.
            if (panel == null) return false;
            // Scales from a 1080-pixel-high layout, clamped to 0.55–1.5. For example, 720 px gives
            // u ≈ 0.667, and 540 px gives 0.5, which is raised to 0.55.
            float u = Mathf.Clamp(Screen.height / 1080f, 0.55f, 1.5f);
            float w = 700f * u, h = 372f * u;
            float x = (Screen.width - w) / 2f;
            float y = bottom ? Screen.height - h - 20f * u : 10f * u;
            GUI.DrawTexture(new Rect(x, y, w, h), panel);
            Rect cn = new Rect(x + 40f * u, y + 84f * u, 300f * u, 196f * u);
            Rect ch = new Rect(x + 360f * u, y + 84f * u, 300f * u, 196f * u);
            GUI.DrawTexture(cn, PickerTex(civ == 0 ? "Carte_nordique_on" : "Carte_nordique_off"));
            GUI.DrawTexture(ch, PickerTex(civ == 1 ? "Carte_heian_on" : "Carte_heian_off"));
            if (GUI.Button(cn, GUIContent.none, GUIStyle.none)) HeianPlugin.SelectedCiv.Value = 0;
            if (GUI.Button(ch, GUIContent.none, GUIStyle.none)) HeianPlugin.SelectedCiv.Value = 1;
            // civ was read before the card buttons, so a click this event is applied through
            // SetCiv immediately.
            if (civ != HeianPlugin.SelectedCiv.Value) HeianPlugin.SetCiv((Civ)HeianPlugin.SelectedCiv.Value);
            if (!withButton) return false;
            Rect bEntendu = new Rect(x + 250f * u, y + 290f * u, 200f * u, 46f * u);
            // Chooses the "_survol" button image while the mouse is over the button.
            bool hover = bEntendu.Contains(Event.current.mousePosition);
            GUI.DrawTexture(bEntendu, PickerTex("Bouton_" + nom + (hover ? "_survol" : "")));
            return GUI.Button(bEntendu, GUIContent.none, GUIStyle.none);
        }

        void DrawStartupPick() {
            // Closes the startup picker when its button is clicked; it is drawn at the bottom of
            // the screen.
            if (DrawPicker(true, true)) startupPick = false;
        }

        /// <summary>
        /// Builds the GUI styles once, from GUI.skin, on first use inside OnGUI.
        /// </summary>
        void InitStyles() {
            if (titleStyle != null) return;
            titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 20, alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            titleStyle.normal.textColor = new Color(0.95f, 0.92f, 0.85f);
            btnStyle = new GUIStyle(GUI.skin.button) { fontSize = 18 };
            btnOnStyle = new GUIStyle(btnStyle);
            btnOnStyle.normal.textColor = new Color(1f, 0.82f, 0.3f);
            btnOnStyle.hover.textColor = btnOnStyle.normal.textColor;
            btnOnStyle.fontStyle = FontStyle.Bold;
            boxStyle = new GUIStyle(GUI.skin.box);
        }

        /// <summary>
        /// Caches the title screen and main menu, searching again while either is missing. It sets
        /// showBadge (title screen open and popup closed) and inMenus, which drives the petals.
        /// </summary>
        void UpdateMainMenu() {
            if (title == null) title = UnityEngine.Object.FindObjectOfType<AccountLoader>();
            if (mainMenuRef == null) mainMenuRef = UnityEngine.Object.FindObjectOfType<MainMenu>();
            showBadge = title != null && title.isOpen && title.isActiveAndEnabled && popup == null;
            inMenus = showBadge || popup != null || (mainMenuRef != null && mainMenuRef.isOpen);
            if (!showBadge) return;
            // Caches the logo transform from the title screen's private field.
            if (logo == null) logo = titleLogo.GetValue(title) as RectTransform;
            logoScreen = new Rect(0, 0, 0, 0);
            if (logo != null) {
                Vector3[] c = new Vector3[4];
                logo.GetWorldCorners(c);
                var canvas = logo.GetComponentInParent<Canvas>();
                // Screen-space overlay canvases need a null camera for WorldToScreenPoint, and
                // other canvases use their world camera.
                Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                var a = RectTransformUtility.WorldToScreenPoint(cam, c[0]);
                var b = RectTransformUtility.WorldToScreenPoint(cam, c[2]);
                // Corners 0 and 2 are opposite, giving the bounds. Y is flipped because screen
                // points start at the bottom while GUI rectangles start at the top.
                logoScreen = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Screen.height - Mathf.Max(a.y, b.y),
                    Mathf.Max(a.x, b.x), Screen.height - Mathf.Min(a.y, b.y));
                if (!loggedLogo) { loggedLogo = true; HeianPlugin.Log.LogInfo("Logo du menu trouvé : " + logoScreen.ToString()); }
            }
        }

        /// <summary>
        /// Tries to load textures/Titre_Heian.png only once. titleTried stops a missing or failing
        /// file from being retried every frame.
        /// </summary>
        Texture2D TitleTex() {
            if (titleTex != null || titleTried) return titleTex;
            titleTried = true;
            try {
                string path = Path.Combine(HeianPlugin.ModDir, Path.Combine("textures", "Titre_Heian.png"));
                if (File.Exists(path)) {
                    titleTex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    ImageConversion.LoadImage(titleTex, File.ReadAllBytes(path));
                    titleTex.filterMode = FilterMode.Bilinear;
                    titleTex.wrapMode = TextureWrapMode.Clamp;
                    UnityEngine.Object.DontDestroyOnLoad(titleTex);
                }
            } catch (Exception e) { HeianPlugin.Log.LogWarning("Titre : " + e.Message); }
            return titleTex;
        }

        /// <summary>
        /// Draws the title image centred near the top, keeping its aspect ratio. It is 11.5% of
        /// screen height on the main menu and 19% on the title screen, capped to 80% of screen
        /// width. For example, at 1920×1080 with ratio 8, w = 1641.6 exceeds 1536, so w = 1536 and
        /// h = 192.
        /// </summary>
        void DrawBadge(bool mainMenu) {
            Texture2D tex = TitleTex();
            if (tex == null) return;
            float ratio = (float)tex.width / tex.height;
            Rect r;
            if (mainMenu) {
                float h = Screen.height * 0.115f;
                float w = h * ratio;
                r = new Rect((Screen.width - w) / 2f, Screen.height * 0.004f, w, h);
            } else {
                float h = Screen.height * 0.19f;
                float w = h * ratio;
                if (w > Screen.width * 0.8f) { w = Screen.width * 0.8f; h = w / ratio; }
                r = new Rect((Screen.width - w) / 2f, Screen.height * 0.035f, w, h);
            }
            GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit, true);
        }

        readonly Sakura sakura = new Sakura();

        void OnGUI() {
            // Petals fall only in menus and only for the Heian choice.
            sakura.Draw(inMenus && HeianPlugin.SelectedCiv.Value == 1);   // petales de cerisier

            // The badge is hidden while the new-game popup is open; the title-screen size takes
            // precedence over the main-menu size.
            if (HeianPlugin.SelectedCiv.Value == 1 && popup == null) {
                if (showBadge) DrawBadge(false);
                else if (mainMenuRef != null && mainMenuRef.isOpen) DrawBadge(true);
            }

            // The startup picker ends the GUI pass, so neither the toast nor the popup picker
            // draws on the same frame.
            if (startupPick && popup == null) { DrawStartupPick(); return; }

            if (popup == null && Time.unscaledTime < toastUntil) {
                InitStyles();
                // A fixed 460×40 px banner at the top centre, drawn as a 75% opaque black box with
                // the civilisation name over it.
                Rect toast = new Rect((Screen.width - 460f) / 2f, 12f, 460f, 40f);
                Color bg = GUI.color; GUI.color = new Color(0, 0, 0, 0.75f);
                GUI.Box(toast, GUIContent.none, boxStyle);
                GUI.color = bg;
                GUI.Label(toast, "Civilisation : " + (HeianPlugin.SelectedCiv.Value == 1 ? "Japon – époque Heian" : "Nordiques (base)"), titleStyle);
            }
            if (popup == null) return;
            // Inside the new-game popup the picker sits at the top with no confirm button; a
            // choice takes effect just by clicking a card.
            DrawPicker(false, false);
        }
    }

    [HarmonyPatch(typeof(NewGameOptionsPopup), "StartCampaign")]
    static class Patch_StartCampaign {
        static void Prefix(int campaignSeed) {
            var civ = (Civ)HeianPlugin.SelectedCiv.Value;
            HeianPlugin.RememberCampaign(campaignSeed, civ);
            HeianPlugin.SetCiv(civ);
        }
    }

    [HarmonyPatch(typeof(NewGameOptionsPopup), "OpenMenuInternal")]
    static class Patch_OpenNewGame {
        static void Prefix() {
            HeianPlugin.SetCiv((Civ)HeianPlugin.SelectedCiv.Value);
        }
    }

    [HarmonyPatch(typeof(CampaignManager), "GenerateCampaign")]
    static class Patch_GenerateCampaign {
        static void Prefix(CampaignSave campaignSave) {
            HeianPlugin.SetCiv(HeianPlugin.CivForCampaign(campaignSave));
        }
    }

    [HarmonyPatch(typeof(MetaMenuHelpers), "ExitToMainMenu")]
    static class Patch_ExitToMenu {
        static void Prefix() {
            HeianPlugin.SetCiv((Civ)HeianPlugin.SelectedCiv.Value);
        }
    }

    [HarmonyPatch(typeof(MonoHero), "MakeHero")]
    static class Patch_MakeHero {
        private static readonly System.Reflection.FieldInfo tagsField = AccessTools.Field(typeof(PropertyBank), "tags");
        static readonly Color[] hairColors = new Color[] {
            new Color(0.07f, 0.06f, 0.06f), new Color(0.10f, 0.08f, 0.07f),
            new Color(0.13f, 0.10f, 0.08f), new Color(0.05f, 0.05f, 0.07f) };
        static void Prefix(MonoHero __instance, PropertyBank propertyBank) {
            TextureSwapper.Apply(HeianPlugin.CurrentCiv);
            ClanBanner.Before(__instance);
            if (HeianPlugin.CurrentCiv != Civ.Heian || propertyBank == null) return;
            propertyBank.AddTag("HeianCiv", "Heian");
            // Edits the property bank's private tag list in place; if the field cannot be read,
            // the hero keeps its default tags.
            var tags = tagsField.GetValue(propertyBank) as List<Tag>;
            if (tags == null) return;
            int seed = __instance.seed;
            // graine tirée du nom du héros
            int nameSeed = seed;
            if (__instance.heroDef != null && !string.IsNullOrEmpty(__instance.heroDef.nameTerm)) {
                nameSeed = 17;
                string nm = __instance.heroDef.nameTerm;
                for (int i = 0; i < nm.Length; i++) nameSeed = nameSeed * 31 + nm[i];
            }
            // casque rond ou pointu
            SetTag(tags, "Helmet", Mathf.Abs(nameSeed % 5) < 3 ? "Round" : "Pointy");
            SetTag(tags, "SteelColor", "#FFFFFFFF");
            // maille : un peu plus claire que le kimono du clan
            Color kc = __instance.heroDef != null ? __instance.heroDef.color : new Color(0.80f, 0.12f, 0.16f);
            // The mail is the clan colour moved 15% toward white, or the first palette red when
            // the hero has no definition.
            SetTag(tags, "MailleColor", "#" + ColorUtility.ToHtmlStringRGBA(Color.Lerp(kc, Color.white, 0.15f)));
            // cuir rouge, blanc nacré de la doublure
            SetTag(tags, "LeatherColor", "#8C2A22FF");
            SetTag(tags, "PaddingColor", "#E9E2D0FF");
            SetTag(tags, "GuildedColor", "#FFFFFFFF");
            SetTag(tags, "HairColor", "#" + ColorUtility.ToHtmlStringRGBA(hairColors[Mathf.Abs(seed) % hairColors.Length]));
            // Every color tag whose key contains Hair or Beard is reset to a dark shade chosen by
            // seed plus list index, including the HairColor just set. Keys at different positions
            // can therefore differ slightly.
            for (int i = 0; i < tags.Count; i++) {
                Tag t = tags[i];
                if (t.key == null || !t.key.EndsWith("Color")) continue;
                if (t.key.IndexOf("Hair", StringComparison.OrdinalIgnoreCase) >= 0 || t.key.IndexOf("Beard", StringComparison.OrdinalIgnoreCase) >= 0) {
                    Color c = hairColors[Mathf.Abs(seed + i) % hairColors.Length];
                    tags[i] = new Tag(t.key, "#" + ColorUtility.ToHtmlStringRGBA(c));
                }
            }
        }

        /// <summary>
        /// Replaces the first tag with this key, or appends a new one if none exists.
        /// </summary>
        static void SetTag(List<Tag> tags, string key, string value) {
            for (int i = 0; i < tags.Count; i++) if (tags[i].key == key) { tags[i] = new Tag(key, value); return; }
            tags.Add(new Tag(key, value));
        }

        static void Postfix(MonoHero __instance) {
            PortraitParts.Apply(__instance);
            ClanBanner.After(__instance);
            // Logs the hero colour keys once per session, using a shared flag.
            if (!HeianDebug.dumped && __instance.colorDict != null) {
                HeianDebug.dumped = true;
                HeianPlugin.Log.LogInfo("Clés de couleur des héros : " + string.Join(", ", new List<string>(__instance.colorDict.Keys).ToArray()));
            }
        }
    }

    [HarmonyPatch(typeof(HeroDefinition), "color", MethodType.Getter)]
    static class Patch_HeroColor {
        internal static readonly Color[] palette = new Color[] {
            new Color(0.80f, 0.12f, 0.16f), new Color(0.93f, 0.40f, 0.18f), new Color(0.93f, 0.66f, 0.10f),
            new Color(0.48f, 0.62f, 0.20f), new Color(0.18f, 0.55f, 0.62f), new Color(0.16f, 0.27f, 0.55f),
            new Color(0.45f, 0.26f, 0.58f), new Color(0.20f, 0.19f, 0.21f) };
        static void Postfix(HeroDefinition __instance, ref Color __result) {
            if (HeianPlugin.CurrentCiv != Civ.Heian) return;
            float hue = __instance.hue;
            // NaN or negative hues keep the game's own colour; Repeat wraps values of 1 or more
            // back into 0..1.
            if (float.IsNaN(hue) || hue < 0f) return;
            int i = Mathf.FloorToInt(Mathf.Repeat(hue, 1f) * palette.Length) % palette.Length;
            __result = palette[i];
        }
    }

    [HarmonyPatch(typeof(LocalizationManager), "TryGetTranslation")]
    static class Patch_Translation {
        static void Postfix(string Term, ref string Translation, ref bool __result) {
            if (HeianPlugin.CurrentCiv != Civ.Heian || Term == null) return;
            if (Term.StartsWith("ISLAND_NAMES/")) { Translation = HeianTexts.IslandFor(Term); __result = true; return; }
            if (Term.StartsWith("HERO_NAMES/MALE/") || Term.StartsWith("HERO_NAMES/FEMALE/")) {
                // "HERO_NAMES/MALE/" has 16 characters and "HERO_NAMES/FEMALE/" has 18. A male
                // term needs at least two characters after its prefix, while any female term
                // passes.
                if (Term.Length > 17) { Translation = HeianTexts.NameFor(Term); __result = true; }
                return;
            }
            string nj;
            if (HeianTexts.Terms.TryGetValue(Term, out nj)) { Translation = nj; __result = true; return; }
            // Applies only when the game found a translation. For example, "Viking raid" becomes
            // "pirate raid" and is then capitalised to "Pirate raid".
            if (__result && Translation != null && Translation.IndexOf("iking", StringComparison.OrdinalIgnoreCase) >= 0) {
                Translation = Translation.Replace("Vikings", "pirates").Replace("vikings", "pirates")
                    .Replace("Viking", "pirate").Replace("viking", "pirate");
                if (Translation.Length > 0) Translation = char.ToUpper(Translation[0]) + Translation.Substring(1);
            }
        }
    }

}
