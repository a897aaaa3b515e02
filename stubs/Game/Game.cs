// Stand-in for the game's own assembly (Assembly-CSharp.dll), written from the mod's calls: the types it
// names, the members it reads and the methods it patches, each doing plainly what the game would, so that
// the patches run on real calls. No mod logic here. Patched methods are kept from inlining, as in the game's
// build, so that their patches see every call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ControlledRandomness;
using RTM.UISystem;
using UnityEngine;
using Voxels.TowerDefense.ProfileInternals;

namespace RTM.UISystem
{
    /// <summary>A menu of the game's UI system, open or closed.</summary>
    public class UIMenu : MonoBehaviour
    {
        public bool isOpen;
    }
}

namespace ControlledRandomness
{
    public struct Tag
    {
        public string key, value;
        public Tag(string key, string value) { this.key = key; this.value = value; }
    }

    /// <summary>The tags that a hero is generated from.</summary>
    public class PropertyBank
    {
        private List<Tag> tags = new List<Tag>();
        public void AddTag(string key, string value) { tags.Add(new Tag(key, value)); }
        internal List<Tag> Tags { get { return tags; } }
    }
}

namespace Voxels.TowerDefense.ProfileInternals
{
    public class CampaignSave
    {
        public int seed;
    }
}

namespace Voxels.TowerDefense
{
    public struct AttackSettings
    {
        public float damage, knockback;
    }

    public class Archery : MonoBehaviour
    {
        public struct ArcherySettings
        {
            public float cooldown, spread;
            public AttackSettings attackSettings;
        }

        public ArcherySettings[] _archerySettings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }
    }

    public class Spear : MonoBehaviour
    {
        public float spearLength;
        public AttackSettings[] attackSettings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }
    }

    public class Swordsman : MonoBehaviour
    {
        public float[] damageLevels, knockbackLevels;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }
    }

    public class Shield : MonoBehaviour { }

    /// <summary>Marks a unit played by the enemy.</summary>
    public class VikingAgent : MonoBehaviour { }

    public class HeroUpgradeDefinition : ScriptableObject
    {
        public Sprite infoSprite;
    }

    public static class CampaignManager
    {
        public static CampaignSave current;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GenerateCampaign(CampaignSave campaignSave) { current = campaignSave; }
    }
}

namespace Voxels.TowerDefense.HeroGeneration
{
    public class HeroDefinition
    {
        public float hue;
        public string nameTerm;
        public Color clanColor = new Color(0.2f, 0.3f, 0.7f);

        public Color color { [MethodImpl(MethodImplOptions.NoInlining)] get { return clanColor; } }
    }

    public class MonoHero : MonoBehaviour
    {
        public int seed;
        public HeroDefinition heroDef;
        public Dictionary<string, Color> colorDict;
        /// <summary>How many times the portrait was drawn.</summary>
        public int drawCount;

        /// <summary>Takes the colours of the bank's "#RRGGBBAA" tags, then draws the portrait.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MakeHero(PropertyBank propertyBank)
        {
            colorDict = new Dictionary<string, Color>();
            foreach (var t in propertyBank.Tags)
            {
                Color c;
                if (ColorUtility.TryParseHtmlString(t.value, out c)) colorDict[t.key] = c;
            }
            DrawAll();
        }

        private void DrawAll() { drawCount++; }
    }
}

namespace Voxels.TowerDefense.UI
{
    public class NewGameOptionsPopup : UIMenu
    {
        private static NewGameOptionsPopup instance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenMenuInternal()
        {
            instance = this;
            isOpen = true;
        }

        /// <summary>Leaves the menus for the campaign of that seed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartCampaign(int campaignSeed)
        {
            isOpen = false;
            var menu = Object.FindObjectOfType<MainMenu>();
            if (menu != null) menu.isOpen = false;
            CampaignManager.GenerateCampaign(new CampaignSave { seed = campaignSeed });
        }
    }

    public class MainMenu : UIMenu { }

    /// <summary>The title screen.</summary>
    public class AccountLoader : UIMenu
    {
        private Transform logoContainer;
    }

    public static class MetaMenuHelpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExitToMainMenu()
        {
            CampaignManager.current = null;
            var menu = Object.FindObjectOfType<MainMenu>();
            if (menu != null) menu.isOpen = true;
        }
    }
}

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>The game's term table: term -> translation in the current language.</summary>
        public static readonly Dictionary<string, string> Terms = new Dictionary<string, string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetTranslation(string Term, out string Translation) { return Terms.TryGetValue(Term, out Translation); }
    }
}
