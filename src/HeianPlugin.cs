using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Voxels.TowerDefense.ProfileInternals;

namespace HeianMod
{
    /// <summary>
    /// Le plug-in : réglage de la civilisation, patches Harmony, interface, et civilisation affichée.
    /// </summary>
    [BepInPlugin("heianmod", "HeianMod", "1.1.2")]
    public class HeianPlugin : BaseUnityPlugin
    {
        public static ManualLogSource Log;
        /// <summary>Dossier de la DLL : picker/, textures/, herohelm/ et meshes/ y sont lus.</summary>
        public static string ModDir;
        /// <summary>Choix du menu, gardé entre les parties : 0 Nordique, 1 Heian.</summary>
        public static ConfigEntry<int> SelectedCiv;
        /// <summary>La civilisation affichée maintenant.</summary>
        public static Civ CurrentCiv { get; private set; }

        void Awake()
        {
            Log = Logger;
            ModDir = Path.GetDirectoryName(typeof(HeianPlugin).Assembly.Location);
            SelectedCiv = Config.Bind("Civilisation", "Choix", 0, "0 : Nordiques (base), 1 : Japon - époque Heian");
            new Harmony("heianmod").PatchAll(typeof(HeianPlugin).Assembly);
            gameObject.AddComponent<HeianUI>();
            SetCiv((Civ)SelectedCiv.Value);
        }

        internal static void SetCiv(Civ civ)
        {
            if (civ == CurrentCiv) return;
            CurrentCiv = civ;
            Log.LogInfo("Civilisation active : " + civ);
            TraitIcons.Apply(civ);
        }

        // Une ligne graine|civ par campagne, comme pieces.txt ; la dernière ligne d'une graine l'emporte.
        static string CampaignFile => Path.Combine(ModDir, "campagnes.txt");

        static Dictionary<int, Civ> Campaigns()
        {
            var d = new Dictionary<int, Civ>();
            if (!File.Exists(CampaignFile)) return d;
            foreach (var line in File.ReadAllLines(CampaignFile))
            {
                var f = line.Split('|');
                int seed, civ;
                if (f.Length == 2 && int.TryParse(f[0], out seed) && int.TryParse(f[1], out civ)) d[seed] = (Civ)civ;
            }
            return d;
        }

        internal static void RememberCampaign(int seed, Civ civ)
        {
            try
            {
                var d = Campaigns();
                d[seed] = civ;
                var lines = new List<string>();
                foreach (var kv in d) lines.Add(kv.Key + "|" + (int)kv.Value);
                File.WriteAllLines(CampaignFile, lines);
            }
            catch (Exception e) { Log.LogWarning("Campagnes : " + e.Message); }
        }

        /// <summary>La civilisation de la campagne, Nordique (celle du jeu) pour une graine jamais vue.</summary>
        internal static Civ CivForCampaign(CampaignSave save)
        {
            try
            {
                Civ civ;
                if (save != null && Campaigns().TryGetValue(save.seed, out civ)) return civ;
            }
            catch (Exception e) { Log.LogWarning("Campagnes : " + e.Message); }
            return Civ.Nordique;
        }
    }
}
