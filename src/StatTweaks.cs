/*
 * Decides whether a combat component gets the Heian stat changes: only under Heian, not under a
 * VikingAgent, and once per instance.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Voxels.TowerDefense;
 
namespace HeianMod;
 
internal static class StatTweaks
{
    internal static readonly HashSet<int> done = new HashSet<int>();
 
    internal static bool IsPlayerHeian(Component c)
    {
        if (HeianPlugin.CurrentCiv != Civ.Heian || c == null) return false;
        if (c.GetComponentInParent<VikingAgent>() != null) return false; // ennemi joué par le nord
        // Add returns false for an ID already seen.
        return done.Add(c.GetInstanceID());
    }
}
