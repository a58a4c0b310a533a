using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace CrawlFurther.Gods
{
    // Fit the deity panel's text labels to their PanelText box after each panel update.
    [HarmonyPatch]
    static class Patch_PanelTextFit
    {
        // The deity panel methods that fill in the labels.
        static IEnumerable<MethodBase> TargetMethods()
        {
            string[] names = { "SetRandomDeity", "SetTrialsDeity", "SetLockedDeity", "SetDeity" };
            foreach (string name in names)
            {
                MethodInfo mi = AccessTools.DeclaredMethod(typeof(MenuDeitySelectPlayer), name);
                if (mi != null) yield return mi;
            }
        }

        static void Postfix(GUIText ___m_text, GUIText ___m_textFlavour)
        {
            try
            {
                PanelText.Fit(___m_text, PanelText.DefaultMaxLines);
                PanelText.Fit(___m_textFlavour, PanelText.DefaultMaxLines);
            }
            catch (System.Exception e) { FurtherCore.Log.LogWarning("Panel text fit: " + e.Message); }
        }
    }
}
