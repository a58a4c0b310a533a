/*
 * Adds or updates a text line under a join slot's controls picture each time the slot's state
 * machine enters a state. The postfix reads the slot's private fields by reflection and decides
 * whether the line should show. It then either hides an existing line, or makes one when first
 * needed, places it under the picture's renderer bounds and fits the ghost button name into it.
 * The line is a child of the picture with a fixed object name, so later calls find and reuse it
 * rather than making a second one.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    // A line under the controls picture naming the ghost button. It is rewritten every time
    // the join slot changes state.
    [HarmonyPatch(typeof(MenuJoinPlayer), "OnEnterState")]
    internal static class Patch_GhostDiagramLabel
    {
        public const string Label = "Ghost power, blob special";
        /// <summary>
        /// Child object name under the picture; the Find on this name is what lets later calls
        /// reuse the line instead of building another.
        /// </summary>
        private const string Name = "ModGhostButtonLine";

        private static void Postfix(MenuJoinPlayer __instance)
        {
            // A failure is only logged as a warning, so the game's own state change goes on
            // unaffected.
            try
            {
                var states = Util.R.Get<MenuStateMachine>(__instance, "m_states");
                var diagram = Util.R.Get<exSpriteAnimation>(__instance, "m_inputDiagram");
                // Without either field nothing can be placed, so the call returns and leaves any
                // earlier line as it was.
                if (states == null || diagram == null) return;

                var existing = diagram.transform.Find(Name);
                // Only on the input diagram page, and not in cabinet mode.
                bool show = states.GetStateName() == "InputDiagram" && !SystemInput.GetCabinetMode();

                // The mod's own control diagram replaces the line entirely.
                PlayerData data = Util.R.Get<PlayerData>(__instance, "m_data");
                // The tests stop at the first true one, so ControlDiagrams.Apply is only reached
                // for a human player on the diagram page; when it returns true the line is hidden
                // as well.
                if (!show || data == null || data.IsBot || ControlDiagrams.Apply(diagram, data))
                {
                    if (existing != null) existing.gameObject.SetActive(false);
                    return;
                }

                // Make returns null when no deity select text is found to copy, and the call then
                // ends with no line.
                TextMesh tm = existing != null ? existing.GetComponent<TextMesh>() : Make(__instance, diagram);
                if (tm == null) return;

                tm.gameObject.SetActive(true);
                Place(tm, diagram);
                var own = diagram.GetComponent<Renderer>();
                // Worked example: a picture 30 wide gives 36; a renderer 1 wide or less, or none,
                // gives 46; Min then caps the room at 46, so a 50 wide picture also gets 46.
                float width = own != null && own.bounds.size.x > 1f ? own.bounds.size.x + 6f : 46f;
                Gods.SlotArt.FitName(tm, Label + ": " + GhostControls.Name(data), Mathf.Min(46f, width));
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button line on the controls picture: " + e.Message); }
        }

        /// <summary>
        /// Takes the text style from the deity select slot: its "TextWorships" child when present,
        /// else the object of its m_name TextMesh, else no line is made.
        /// </summary>
        private static TextMesh Make(MenuJoinPlayer join, exSpriteAnimation diagram)
        {
            // Same text style as the text on the deity select slot.
            var select = Util.R.Get<MenuDeitySelectPlayer>(join, "m_deitySelect");
            GameObject parent = null;
            if (select != null)
            {
                var boast = select.transform.Find("TextWorships");
                parent = boast != null ? boast.gameObject
                    : (Util.R.Get<TextMesh>(select, "m_name") != null ? Util.R.Get<TextMesh>(select, "m_name").gameObject : null);
            }
            if (parent == null) return null;

            // Made as a child of the picture at local zero; Place moves it to its real spot on
            // every call.
            var tm = Gods.SlotArt.Text(parent, diagram.transform, Name, Vector3.zero, Gods.SlotArt.Body, TextAnchor.UpperCenter);
            // The line takes the picture's layer so the same camera draws it.
            tm.gameObject.layer = diagram.gameObject.layer;
            var ps = parent.transform.lossyScale; var ds = diagram.transform.lossyScale;
            // The ratio of world scales keeps the text at the source text's world size under the
            // picture's scale: a source scale of 2 over a picture scale of 4 gives 0.5. An axis
            // where the picture's scale is zero falls back to 1 instead of dividing by zero.
            tm.transform.localScale = new Vector3(ds.x != 0 ? Mathf.Abs(ps.x / ds.x) : 1f, ds.y != 0 ? Mathf.Abs(ps.y / ds.y) : 1f, 1f);
            FurtherCore.Log.LogInfo("Controls picture: ghost button line added for " + join.name);
            return tm;
        }

        // Just under the picture, slightly in front of it.
        private static void Place(TextMesh tm, exSpriteAnimation diagram)
        {
            var r = diagram.GetComponent<Renderer>();
            var world = diagram.transform.position;
            // Only with a bounds height over 1 is the line centred under the picture, 2 units
            // below its bottom edge; otherwise it sits at the picture's own position.
            if (r != null && r.bounds.size.y > 1f)
                world = new Vector3(r.bounds.center.x, r.bounds.min.y - 2f, world.z);
            // The z is always half a unit less than the picture's, whichever branch set x and y.
            tm.transform.position = new Vector3(world.x, world.y, diagram.transform.position.z - 0.5f);
        }
    }
}
