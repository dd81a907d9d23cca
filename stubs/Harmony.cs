// Stand-in for the one member of BepInEx's Harmony build that the served Lib.Harmony lacks: Harmony.CreateAndPatchAll.
// It hands on to Lib.Harmony, which applies the type's [HarmonyPatch] methods.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId = null)
            {
                Harmony harmony = new Harmony(harmonyInstanceId ?? $"harmony-auto-{Guid.NewGuid()}");
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
