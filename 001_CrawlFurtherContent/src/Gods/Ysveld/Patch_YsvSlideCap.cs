/*
 * Runs after each PlayerMovement.FixedUpdate and, only while YsvSlide.Busy is above zero, calls
 * AfterMove on that object's YsvSlide if it has one.
 */
using HarmonyLib;

namespace CrawlFurther.Content.Gods.Ysveld
{
    [HarmonyPatch(typeof(PlayerMovement), "FixedUpdate")]
    internal static class Patch_YsvSlideCap
    {
        static void Postfix(PlayerMovement __instance)
        {
            if (YsvSlide.Busy <= 0) return;

            var slide = __instance.GetComponent<YsvSlide>();
            if (slide != null) slide.AfterMove();
        }
    }
}
