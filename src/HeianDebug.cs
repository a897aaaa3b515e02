/*
 * Holds a single static flag, dumped, that any code in the assembly can set.
 */
using HarmonyLib;
using UnityEngine;
namespace HeianMod;
 
internal static class HeianDebug
{
    internal static bool dumped;
}
