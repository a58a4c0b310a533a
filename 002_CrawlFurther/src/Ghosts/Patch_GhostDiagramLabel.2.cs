using System;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    /// Adds a line under the player's input diagram on the join menu. The
    /// line names the button bound to the ghost power. It is shown only on
    /// the "InputDiagram" state, outside cabinet mode and for human players,
    /// and is hidden otherwise.
    ///
    /// The line is made once, as a child of the diagram on the diagram's
    /// layer, and is reused on later visits. A failure leaves the line off
    /// and is logged.
    [HarmonyPatch(typeof(MenuJoinPlayer), "OnEnterState")]
    internal static class Patch_GhostDiagramLabel
    {
        public const string Label = "Ghost power, blob special";
        const string Name = "ModGhostButtonLine";

        static void Postfix(MenuJoinPlayer __instance)
        {
            try
            {
                var states = R.Get<MenuStateMachine>(__instance, "m_states");
                var diagram = R.Get<exSpriteAnimation>(__instance, "m_inputDiagram");
                if (states == null || diagram == null) return;
                var existing = diagram.transform.Find(Name);
                bool show = states.GetStateName() == "InputDiagram"
                            && !SystemInput.GetCabinetMode();
                var pl = R.Get<PlayerData>(__instance, "m_data");
                if (!show || pl == null || pl.IsBot)
                {
                    if (existing != null) existing.gameObject.SetActive(false);
                    return;
                }
                var tm = existing != null
                    ? existing.GetComponent<TextMesh>()
                    : Make(__instance, diagram);
                if (tm == null) return;
                tm.gameObject.SetActive(true);
                Place(tm, diagram);
                // Fit the line to the picture's width plus a small margin,
                // never wider than 46 units; 46 when the picture has no
                // usable bounds.
                var ren = diagram.GetComponent<Renderer>();
                float width = ren != null && ren.bounds.size.x > 1f
                    ? ren.bounds.size.x + 6f : 46f;
                SlotArt.FitName(tm, Label + ": " + GhostControls.Name(pl),
                                Mathf.Min(46f, width));
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button line on the controls picture: "
                    + e.Message);
            }
        }

        static TextMesh Make(MenuJoinPlayer join, exSpriteAnimation diagram)
        {
            // The line copies its look from the deity select's "TextWorships"
            // text, or from its name text when that is missing.
            var deitySelect = R.Get<MenuDeitySelectPlayer>(join, "m_deitySelect");
            GameObject anchor = null;
            if (deitySelect != null)
            {
                var worships = deitySelect.transform.Find("TextWorships");
                anchor = worships != null
                    ? worships.gameObject
                    : R.Get<TextMesh>(deitySelect, "m_name") != null
                        ? R.Get<TextMesh>(deitySelect, "m_name").gameObject
                        : null;
            }
            if (anchor == null) return null;
            var tm = SlotArt.Text(anchor, diagram.transform, Name, Vector3.zero,
                                  SlotArt.Body, TextAnchor.UpperCenter);
            tm.gameObject.layer = diagram.gameObject.layer;
            // Divide out the diagram's scale so the line keeps the anchor's
            // size on screen.
            var aScale = anchor.transform.lossyScale;
            var pScale = diagram.transform.lossyScale;
            tm.transform.localScale = new Vector3(
                pScale.x != 0f ? Mathf.Abs(aScale.x / pScale.x) : 1f,
                pScale.y != 0f ? Mathf.Abs(aScale.y / pScale.y) : 1f,
                1f);
            FurtherCore.Log.LogInfo("Controls picture: ghost button line added for "
                                    + ((UnityEngine.Object)join).name);
            return tm;
        }

        /// Puts the line centred two units below the diagram's lower edge,
        /// slightly in front of the diagram. Without usable bounds it sits
        /// on the diagram's position.
        static void Place(TextMesh tm, exSpriteAnimation diagram)
        {
            var ren = diagram.GetComponent<Renderer>();
            var pos = diagram.transform.position;
            if (ren != null)
            {
                if (ren.bounds.size.y > 1f)
                    pos = new Vector3(ren.bounds.center.x,
                                       ren.bounds.min.y - 2f, pos.z);
            }
            var at = new Vector3(pos.x, pos.y, diagram.transform.position.z - 0.5f);
            tm.transform.position = at;
        }
    }
}
