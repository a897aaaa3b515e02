/*
 * Harmony postfixes run after the Setup methods of Archery, Spear and Swordsman and scale the
 * weapon stats the game has just set. Each first calls StatTweaks.IsPlayerHeian, which also
 * records the component, so running Setup again on it does not apply the multipliers twice.
 */
using HarmonyLib;
using UnityEngine;
using Voxels.TowerDefense;
 
namespace HeianMod;
 
// Archers heian : tir plus lent mais plus précis et plus fort.
[HarmonyPatch(typeof(Archery), "Setup")]
internal static class Patch_ArcherySetup
{
    private static void Postfix(Archery __instance)
    {
        if (!StatTweaks.IsPlayerHeian(__instance) || __instance._archerySettings == null) return;
        for (int i = 0; i < __instance._archerySettings.Length; i++)
        {
            // Each element goes into a local, is scaled, then is stored back at the same index, so
            // the change sticks even if the element is a value type.
            Archery.ArcherySettings s = __instance._archerySettings[i];
            // With a cooldown of 1.0, a spread of 0.5 and a damage of 10, the results are 1.15,
            // 0.4 and 12.5.
            s.cooldown *= 1.15f;
            s.spread *= 0.8f;
            s.attackSettings.damage *= 1.25f;
            __instance._archerySettings[i] = s;
        }
    }
}
 
// Lances heian : plus longues, un peu plus de dégâts, un peu moins de recul.
[HarmonyPatch(typeof(Spear), "Setup")]
internal static class Patch_SpearSetup
{
    private static void Postfix(Spear __instance)
    {
        if (!StatTweaks.IsPlayerHeian(__instance)) return;
        // A length of 2.0 becomes 2.4; each damage goes up 10% and each knockback goes down 10%.
        __instance.spearLength *= 1.2f;
        if (__instance.attackSettings != null)
            for (int i = 0; i < __instance.attackSettings.Length; i++)
            {
                AttackSettings a = __instance.attackSettings[i];
                a.damage *= 1.1f;
                a.knockback *= 0.9f;
                __instance.attackSettings[i] = a;
            }
    }
}
 
// Sabres heian : plus de dégâts, moins de recul.
[HarmonyPatch(typeof(Swordsman), "Setup")]
internal static class Patch_SwordSetup
{
    private static void Postfix(Swordsman __instance)
    {
        if (!StatTweaks.IsPlayerHeian(__instance)) return;
        // Every upgrade level is scaled: a damage of 20 becomes 23 and a knockback of 10 becomes
        // 8.5.
        for (int i = 0; i < __instance.damageLevels.Length; i++)
            __instance.damageLevels[i] *= 1.15f;
        for (int i = 0; i < __instance.knockbackLevels.Length; i++)
            __instance.knockbackLevels[i] *= 0.85f;
    }
}
