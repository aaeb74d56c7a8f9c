/*
 * Stand-in for the one call of the mod loader's Harmony fork that Lib.Harmony lacks: UnpatchSelf
 * removes the patches this Harmony id made, handing on to UnpatchAll(Id).
 */
namespace HarmonyLib {
    public static class HarmonyUnpatchSelf {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
