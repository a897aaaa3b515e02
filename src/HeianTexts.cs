/*
 * Holds the mod's Heian wording: a table from game text keys to French replacement strings, pools
 * of male and female period names, and a list of island names. Two lookups turn any key into a
 * name or an island by hashing the key's characters and reducing the hash modulo the pool length.
 * The same key therefore always gets the same pick, across calls and runs, with no stored state.
 */
using System.Collections.Generic;

namespace HeianMod
{
    /// <summary>Terms/phrases of the game mapped to their Heian-era wording.</summary>
    internal static class HeianTexts
    {
        /// <summary>
        /// Built with indexer initializers, so a key written twice keeps its last value instead of
        /// throwing. Keys cover unit classes and their veteran and elite ranks, upgrades, items and
        /// commander traits; some wordings repeat under several keys.
        /// </summary>
        internal static readonly Dictionary<string, string> Terms = new Dictionary<string, string>
        {
            ["UPGRADES/INFANTRY/CLASS/NAME"] = "Bushi",
            ["UPGRADES/INFANTRY/CLASS/DESC"] = "Guerriers en armure ō-yoroi, armés du sabre courbe tachi et du bouclier tate. Solides au corps à corps et protégés des flèches.",
            ["UPGRADES/INFANTRY/VETERAN/NAME"] = "Bushi aguerris",
            ["UPGRADES/INFANTRY/ELITE/NAME"] = "Gardes du palais",
            ["UPGRADES/GENERIC/LEVEL_CLASS/INFANTRY"] = "Bushi",
            ["UPGRADES/GENERIC/LEVEL_CLASS/VETERAN_INFANTRY"] = "Bushi aguerris",
            ["UPGRADES/GENERIC/LEVEL_CLASS/ELITE_INFANTRY"] = "Gardes du palais",
            ["UPGRADES/ARCHER/CLASS/NAME"] = "Yumi-shi",
            ["UPGRADES/ARCHER/CLASS/DESC"] = "Archers au grand arc asymétrique yumi, l'arme noble des premiers samouraïs. Ils frappent de loin mais craignent le corps à corps.",
            ["UPGRADES/ARCHER/VETERAN/NAME"] = "Yumi-shi aguerris",
            ["UPGRADES/ARCHER/ELITE/NAME"] = "Maîtres du yumi",
            ["UPGRADES/GENERIC/LEVEL_CLASS/ARCHERS"] = "Yumi-shi",
            ["UPGRADES/GENERIC/LEVEL_CLASS/VETERAN_ARCHERS"] = "Yumi-shi aguerris",
            ["UPGRADES/GENERIC/LEVEL_CLASS/ELITE_ARCHERS"] = "Maîtres du yumi",
            ["UPGRADES/PIKE/CLASS/NAME"] = "Sōhei",
            ["UPGRADES/PIKE/CLASS/DESC"] = "Moines-guerriers des grands temples, armés de la naginata. Leur longue lame tient l'ennemi à distance.",
            ["UPGRADES/PIKE/VETERAN/NAME"] = "Sōhei aguerris",
            ["UPGRADES/PIKE/ELITE/NAME"] = "Sōhei du mont Hiei",
            ["UPGRADES/GENERIC/LEVEL_CLASS/PIKES"] = "Sōhei",
            ["UPGRADES/GENERIC/LEVEL_CLASS/VETERAN_PIKES"] = "Sōhei aguerris",
            ["UPGRADES/GENERIC/LEVEL_CLASS/ELITE_PIKES"] = "Sōhei du mont Hiei",
            ["UPGRADES/GENERIC/LEVEL_CLASS/MILITIA"] = "Kondei",
            ["UPGRADES/ARCHER/FIRE_ARROWS/NAME"] = "Hiya (flèches de feu)",
            ["UPGRADES/ARCHER/LONGBOW/NAME"] = "Grand yumi",
            ["UPGRADES/ARCHER/SHORTBOW/NAME"] = "Yumi court",
            ["UPGRADES/ARCHER/VOLLEY/NAME"] = "Pluie de flèches",
            ["UPGRADES/INFANTRY/JAVELIN/NAME"] = "Uchi-ne (dards de jet)",
            ["UPGRADES/INFANTRY/PLUNGE/NAME"] = "Assaut au tachi",
            ["UPGRADES/INFANTRY/SHIELD_BASH/NAME"] = "Poussée du tate",
            ["UPGRADES/PIKE/CHARGE/NAME"] = "Charge des sōhei",
            ["UPGRADES/PIKE/RETREAT/NAME"] = "Repli ordonné",
            ["UPGRADES/PIKE/SHARP/NAME"] = "Naginata affûtées",
            ["UPGRADES/ITEM/BOMB/NAME"] = "Pot de feu",
            ["UPGRADES/ITEM/CORNUCOPIA/NAME"] = "Maillet de la fortune",
            ["UPGRADES/ITEM/GRAIL/NAME"] = "Coupe de saké sacré",
            ["UPGRADES/ITEM/HORN/NAME"] = "Horagai (conque de guerre)",
            ["UPGRADES/ITEM/MINE/NAME"] = "Makibishi (chausse-trapes)",
            ["UPGRADES/ITEM/PHIL_STONE/NAME"] = "Joyau hōju",
            ["UPGRADES/ITEM/RELIC/NAME"] = "Relique du temple",
            ["UPGRADES/ITEM/SIZE/NAME"] = "Gunbai (éventail de commandement)",
            ["UPGRADES/ITEM/WARHAMMER/NAME"] = "Kanabō",
            ["UPGRADES/LEVEL/MILITIA/NAME"] = "Kondei",
            // Commander heroes.
            ["HERO_TRAITS/EXTRA_ARMOUR/NAME"] = "Kikkō",
            ["HERO_TRAITS/BLUNT_WEAPONS/NAME"] = "Porteur de kanabō",
            ["HERO_TRAITS/CHEAPER_SKILLS/NAME"] = "Élève des tengu",
            ["HERO_TRAITS/CHEAPER_ITEMS/NAME"] = "Faveur de la cour",
            ["HERO_TRAITS/EXTRA_UNIT/NAME"] = "Chef de clan",
            ["HERO_TRAITS/ABILITY_EXTRA_USES/NAME"] = "Char de guerre",
            ["HERO_TRAITS/FAST_MOVE/NAME"] = "Flèche du vent",
            ["HERO_TRAITS/FAST_REPLENISH/NAME"] = "Béni du sanctuaire",
            ["HERO_TRAITS/GIANT/NAME"] = "Force de Benkei",
            ["HERO_TRAITS/NO_FLEE/NAME"] = "Flamme de Fudō",
            ["HERO_TRAITS/SHARP_WEAPONS/NAME"] = "Lame de Munechika",
            ["HERO_TRAITS/ABILITY_SHORT_COOLDOWN/NAME"] = "Esprit du sakura",
            ["HERO_TRAITS/STURDY/NAME"] = "Racines du pin",
            ["HERO_TRAITS/GIANT/DESC"] = "Ce commandant est un colosse, comme le moine Benkei, qui domine tous ses soldats",
            ["HERO_TRAITS/GIANT/DESC_SHORT"] = "Commandant colosse",
        };

        // Noms d'homme et de femme de l'ère Heian, classés par sexe.
        internal static readonly string[] MaleNames =
        {
            "Yoshitsune", "Yoritomo", "Kiyomori", "Tadanori", "Atsumori", "Masakado", "Tametomo", "Yorimitsu",
            "Shigemori", "Munemori", "Koremori", "Yoshinaka", "Naozane", "Tomomori", "Noritsune", "Yoshiie",
            "Yoriyoshi", "Tsunemoto", "Sumitomo", "Hidesato", "Michizane", "Narihira", "Yorimasa", "Kanehira",
            "Tadamori", "Benkei", "Kagetoki", "Shigetada", "Yoshitomo", "Tameyoshi", "Yasumasa", "Tsuna",
            "Suetake", "Sadamitsu", "Kintoki", "Yukiie", "Michinaga", "Korechika", "Tadatsune", "Kagekiyo",
            "Moritoshi", "Sanemori", "Tsunemasa", "Shigehira", "Kiyotsune", "Yoshimitsu", "Tadamasa", "Mitsunaka",
        };

        /// <summary>
        /// Used by NameFor only for keys under the female hero-name prefix; MaleNames is used for
        /// every other key. Reordering, adding or removing entries changes the name every existing
        /// key maps to.
        /// </summary>
        internal static readonly string[] FemaleNames =
        {
            "Tomoe", "Shizuka", "Tokiwa", "Hangaku", "Murasaki", "Sei", "Izumi", "Akazome",
            "Ise", "Komachi", "Giō", "Hotoke", "Kogō", "Yokobue", "Senju", "Kozaishō",
            "Tamakazura", "Ukifune", "Fujitsubo", "Aoi", "Oborozuki", "Yūgao", "Akashi", "Yamabuki",
            "Teishi", "Shōshi", "Masako", "Tokuko", "Kenshi", "Nijō", "Sadako", "Ōiko",
        };

        /// <summary>Island name for a term, picked stably from a hash of the term.</summary>
        internal static string IslandFor(string term)
        {
            // FNV-1a 32-bit offset basis. An empty term leaves it unchanged, so every empty term
            // maps to the same fixed island; a null term throws at the foreach.
            uint h = 2166136261u;
            // Each char is a full UTF-16 code unit, not a byte, so accented letters hash as their
            // single code unit. The multiply by the FNV prime wraps around modulo 2^32 instead of
            // throwing, since the code is not in a checked context.
            foreach (char c in term) { h ^= c; h *= 16777619u; }
            // The unsigned modulo keeps the index in [0, Islands.Length) before the cast to int.
            // For "a" the hash is 3826002220; 3826002220 % 40 = 20, giving "Mukaishima". Changing
            // the array's length or order remaps every term.
            return Islands[(int)(h % (uint)Islands.Length)];
        }

        /// <summary>
        /// Picks a stable hero name for a text key, using the same hashing as IslandFor.
        /// </summary>
        internal static string NameFor(string term)
        {
            // Only an exact "HERO_NAMES/FEMALE/" prefix selects the female pool; any other key,
            // including other hero-name keys, falls back to MaleNames.
            string[] pool = term.StartsWith("HERO_NAMES/FEMALE/") ? FemaleNames : MaleNames;
            // Repeats IslandFor's hash, so a term's name and island come from the same 32-bit
            // value reduced by different pool lengths.
            uint h = 2166136261u;
            foreach (char c in term) { h ^= c; h *= 16777619u; }
            // For "a": 3826002220 % 48 = 28, giving "Yoshitomo" from MaleNames. Two different keys
            // can land on the same name, since nothing prevents collisions within a pool.
            return pool[(int)(h % (uint)pool.Length)];
        }
        /// <summary>Real islands of the Setouchi sea, where the action of the age took place.</summary>
        internal static readonly string[] Islands =
        {
            "Hiburi-jima", "Itsukushima", "Awaji", "Shōdoshima", "Naoshima", "Innoshima",
            "Ōmishima", "Ikuchijima", "Yashima", "Dan-no-ura", "Suma", "Akashi",
            "Tomo-no-ura", "Kurahashi", "Etajima", "Nōmijima", "Shiwaku", "Teshima",
            "Inujima", "Sanagi", "Mukaishima", "Hakatajima", "Ōshima", "Nakajima", "Gogoshima",
            "Yugeshima", "Iwagijima", "Ikina", "Kitagi", "Manabe", "Hirashima", "Kasado",
            "Ushimado", "Shiraishi", "Kamagari", "Tsuwajima", "Okamura", "Uoshima", "Kōjima", "Mitarai",
        };
    }
}
