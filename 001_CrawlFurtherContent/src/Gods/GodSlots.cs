/*
 * Adds Silver and Gold custom-god entries to a deity-select panel's menu and, while one of them is
 * selected, takes over the panel's display: portrait, name, texts, the monster boxes (a fourth box
 * for gold) and the player's bound deity. A single component per panel holds the state, and static
 * entry points taking the panel find it and return early until AddItems has recorded the item
 * indices. PanelUpdate decides each frame whether the panel's own update should run and redraws
 * only when m_dirty is set or the tier changes. Choosing an entry opens the registered god editor
 * if any, then an OriginPicker; FinishSelect binds the final deity and starts the selection
 * effects.
 */
using System.Reflection;
using CrawlFurther.Content.Heroes;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods
{
    // Silver/gold god and monster panels: three clipped monster boxes refit in a row.
    public class GodSlots : MonoBehaviour
    {
        MenuDeitySelectPlayer m_panel;
        /// <summary>
        /// Menu indices of the two added items; m_gold below 0 means AddItems has not run.
        /// </summary>
        int m_silver = -1, m_gold = -1;
        /// <summary>
        /// Tier currently drawn; None or m_dirty forces the next PanelUpdate to redraw.
        /// </summary>
        SlotTier m_shown;
        GameObject m_box4;
        /// <summary>
        /// Original positions of the first three box parents, captured once so repeated layouts
        /// never drift.
        /// </summary>
        Vector3[] m_boxPos;
        bool m_four, m_dirty = true;
        /// <summary>
        /// Frame of the last confirm, so a second confirm in the same frame is ignored.
        /// </summary>
        int m_pid = -1, m_frame;
        MenuTextMenu m_list, m_trials;
        GameObject m_arrowL, m_arrowR;
        static MethodInfo s_setTrials;

        public SlotTier Confirmed { get; private set; }

        public static GodSlots Of(MenuDeitySelectPlayer panel)
        {
            return panel == null ? null : panel.GetComponent<GodSlots>();
        }

        public static void AddItems(MenuDeitySelectPlayer panel, MenuTextMenu menu)
        {
            // Defaults are only filled in when no editor is set, so an earlier registration is
            // kept.
            if (SlotEditors.God == null) SlotEditors.God = CustomGodEditor.For;
            if (SlotEditors.Hero == null) SlotEditors.Hero = CrawlFurther.Content.Heroes.HeroEditor.For;
            if (SlotEditors.Ghost == null) SlotEditors.Ghost = CrawlFurther.Content.Ghosts.GhostEditor.For;
            UnlockToast.Ensure();
            GodSlots self = panel.GetComponent<GodSlots>() ?? panel.gameObject.AddComponent<GodSlots>();
            // A panel already set up returns here, so the items are not added twice.
            if (self.m_gold >= 0) return;
            self.m_panel = panel;
            self.m_list = menu;
            self.m_trials = R.Get<MenuTextMenu>(panel, "m_menuTrials");
            self.m_arrowL = R.Get<GameObject>(panel, "m_arrowL");
            self.m_arrowR = R.Get<GameObject>(panel, "m_arrowR");
            self.m_pid = R.Get<int>(panel, "m_playerId");
            MenuItemImage prefab = R.Get<MenuItemImage>(panel, "m_prefabMenuItem");
            SlotTier[] tiers = { SlotTier.Silver, SlotTier.Gold };
            for (int i = 0; i < tiers.Length; i++)
            {
                MenuItemImage imgItem = menu.AddItem(new MenuTextMenuItemData
                {
                    m_enabled = true,
                    m_prefabMenuItem = prefab,
                    m_message = tiers[i] == SlotTier.Gold ? "MsgModGodGold" : "MsgModGodSilver"
                }) as MenuItemImage;
                if (imgItem != null)
                    imgItem.SetAnim(SlotArt.TierPip(tiers[i], Unlocks.IsUnlocked(Unlocks.IdFor("God", tiers[i]))));
            }
            int n = menu.GetItemCount();
            // Indices come from the count after appending, e.g. 3 items before gives 5, so silver
            // is 3 and gold 4.
            self.m_silver = n - 2; self.m_gold = n - 1;
        }

        public static void HideExtras(MenuDeitySelectPlayer panel)
        {
            GodSlots self = Of(panel);
            if (self == null) return;
            // Restores the three-box layout and clears the shown tier so the next visit redraws.
            self.Layout(false);
            self.m_shown = SlotTier.None;
            self.m_dirty = true;
            SlotLock.Show(panel, false);
        }

        public static void Invalidate(MenuDeitySelectPlayer panel)
        {
            GodSlots self = Of(panel);
            if (self != null) { self.m_dirty = true; self.m_shown = SlotTier.None; }
        }

        // The deity this panel's trinkets belong to (used at GAMEENTER).
        public static SlotTier Selected(MenuDeitySelectPlayer panel)
        {
            GodSlots self = Of(panel);
            if (self == null || self.m_gold < 0) return SlotTier.None;
            MenuTextMenu trials = R.Get<MenuTextMenu>(panel, "m_menuTrials");
            if (trials != null && trials.gameObject.activeSelf) return SlotTier.None; // trials part - no trinkets
            int id = R.Get<MenuTextMenu>(panel, "m_menu").GetSelectedId();
            return id == self.m_gold ? SlotTier.Gold : id == self.m_silver ? SlotTier.Silver : SlotTier.None;
        }

        int PlayerId { get { return m_pid; } }

        // Scrolling in the panel.
        public static bool PanelUpdate(MenuDeitySelectPlayer panel)
        {
            GodSlots self = Of(panel);
            // True lets the panel's own update run; false means this component handled the frame.
            if (self == null || self.m_gold < 0 || self.m_list == null) return true;
            MenuTextMenu menu = self.m_list, trials = self.m_trials;
            if (trials != null && trials.gameObject.activeSelf)
            {
                self.Leave();
                return true; // ordinary trial editing
            }
            int id = menu.GetSelectedId();
            SlotTier cur = id == self.m_gold ? SlotTier.Gold : id == self.m_silver ? SlotTier.Silver : SlotTier.None;
            if (cur == SlotTier.None)
            {
                self.Leave();
                // The item just before silver, e.g. id 2 when silver is 3.
                if (id == self.m_silver - 1) // our menu's blank first entry, then into trials
                {
                    if (s_setTrials == null)
                        s_setTrials = AccessTools.Method(typeof(MenuDeitySelectPlayer), "SetTrialsDeity");
                    s_setTrials.Invoke(panel, null);
                    self.Arrows(menu);
                    return false;
                }
                return true;
            }
            // Show is costly, so it runs only when dirty or the tier changed; otherwise only the
            // arrows update.
            if (self.m_dirty || self.m_shown != cur) self.Show(cur);
            self.Arrows(menu);
            return false;
        }

        void Arrows(MenuTextMenu menu)
        {
            if (m_arrowL != null) m_arrowL.SetActive(menu.HasPrevColumn());
            if (m_arrowR != null) m_arrowR.SetActive(menu.HasNextColumn());
        }

        void Leave()
        {
            // Nothing to undo when no tier is drawn and the layout is already three boxes.
            if (m_shown == SlotTier.None && !m_four) return;
            m_shown = SlotTier.None;
            Layout(false);
            SlotLock.Show(m_panel, false);
            SlotArt.ResetName(R.Get<TextMesh>(m_panel, "m_name"));
        }

        void Show(SlotTier t)
        {
            m_shown = t;
            m_dirty = false;
            R.Set(m_panel, "m_deity", null); // some god is always bound
            FieldInfo ft = AccessTools.Field(typeof(MenuDeitySelectPlayer), "m_selectedItemType");
            ft.SetValue(m_panel, System.Enum.ToObject(ft.FieldType, 0)); // GodPreviewThink branch
            bool unlocked = Unlocks.IsUnlocked(Unlocks.IdFor("God", t));
            exSpriteAnimation portrait = R.Get<exSpriteAnimation>(m_panel, "m_portrait");
            string idolName = t == SlotTier.Gold ? "DeityGoldIdol" : "DeitySilverIdol";
            // Locked tiers show the idol's Locked clip; unlocked ones a portrait built from the
            // record's perk god.
            exSpriteAnimClip clip = unlocked
                ? SlotGods.Portrait(t, CustomGod.Get(PlayerId, t).PerkGod, SlotArt.Clip(idolName, "Idle", true))
                : SlotArt.Clip(idolName, "Locked", true);
            if (portrait != null && clip != null)
            {
                Glitch glitch = portrait.GetComponent<Glitch>();
                if (glitch != null) glitch.enabled = false; // glitch material no longer bound; would flood material-clip warnings
                // The clip is added once and replayed by name afterwards.
                if (portrait.GetAnimation(clip.name) == null) portrait.AddAnimation(clip);
                portrait.Play(clip.name);
            }
            SlotLock.Show(m_panel, !unlocked);
            SlotArt.FitName(R.Get<TextMesh>(m_panel, "m_name"), CustomGod.TierName(t), 46f);
            GUIText text = R.Get<GUIText>(m_panel, "m_text");
            GUIText flav = R.Get<GUIText>(m_panel, "m_textFlavour");
            PlayerData pd = SystemPlayers.GetPlayer(PlayerId);
            UnlockDef def = Unlocks.Find(Unlocks.IdFor("God", t));
            // Laid out before the boxes are filled, because Img returns the fourth box only once
            // four-box mode is set.
            Layout(t == SlotTier.Gold);
            exSprite[] mons = R.Get<exSprite[]>(m_panel, "m_monsters");
            if (!unlocked)
            {
                if (text != null) text.SetText(def.text + "  " + Unlocks.ProgressShort(def.id));
                if (flav != null) flav.SetText("");
                PanelText.Fit(text, 4);
                // Hides all boxes while locked; the fourth is only reachable in four-box mode.
                for (int i = 0; i < 4; i++)
                {
                    exSprite box = Img(mons, i);
                    if (box != null) box.gameObject.SetActive(false);
                }
                return;
            }
            CustomGod.Record r = CustomGod.Get(PlayerId, t);
            if (text != null)
                text.SetText("Any " + CustomGod.Slots(t) + " starters, only " + CustomGod.GodName(r.PerkGod) + "'s perk");
            Deity deity = CustomGod.DeityFor(PlayerId, t);
            if (flav != null) flav.SetText(deity.GetTextFlavour());
            PanelText.Fit(text, 4);
            PanelText.Fit(flav, 4);
            for (int i = 0; i < 4; i++)
            {
                exSprite box = Img(mons, i);
                if (box == null) continue;
                // Slots without a record entry or with an unknown name hide their box.
                Player starter = i < r.starters.Count ? CustomGod.StarterByName(r.starters[i]) : null;
                if (starter == null)
                {
                    box.gameObject.SetActive(false);
                    continue;
                }
                exClipping clipping = box.GetComponent<exClipping>();
                if (clipping != null) clipping.RemovePlane(box); // UpdateClipping asserts if un-clipping records a ZERO rect
                box.gameObject.SetActive(true);
                starter.SetupPortrait(box, false);
                if (clipping != null) clipping.AddPlane(box);
            }
            // Only human players are rebound, and only when their deity differs.
            if (pd != null && !pd.IsBot && pd.GetDeity() != deity) pd.SetDeity(deity);
        }

        exSprite Img(exSprite[] mons, int i)
        {
            // The first three boxes come from the panel's array; the fourth is the first clipped
            // sprite under the cloned box, and only in four-box mode.
            if (i < 3)
                return mons != null && i < mons.Length ? mons[i] : null;
            if (!m_four || m_box4 == null) return null;
            foreach (exSprite s in m_box4.GetComponentsInChildren<exSprite>(true))
                if (s.GetComponent<exClipping>() != null) return s;
            return null;
        }

        // Three or four clipped monster boxes, centred in a row.
        void Layout(bool four)
        {
            exSprite[] mons = R.Get<exSprite[]>(m_panel, "m_monsters");
            // Needs the panel's three boxes; with fewer, the layout is left alone.
            if (mons == null || mons.Length < 3 || mons[2] == null) return;
            if (m_boxPos == null)
            {
                m_boxPos = new Vector3[3];
                for (int i = 0; i < 3; i++) m_boxPos[i] = mons[i].transform.parent.localPosition;
            }
            if (four && m_box4 == null)
            {
                GameObject prefab = mons[2].transform.parent.gameObject;
                // The fourth box is a clone of the third box's parent, made once and kept.
                m_box4 = Object.Instantiate(prefab);
                m_box4.name = "ModMonster4";
                m_box4.transform.SetParent(prefab.transform.parent, false);
                m_box4.transform.localScale = prefab.transform.localScale;
                BoxView.ResetCopiedClips(m_box4); // inactive instance's clip arrays are null; Reserve loops _clip.Length
            }
            m_four = four;
            // Gap is the original spacing: boxes at x -20, 0 and 20 give 20, and four-box mode
            // places them at -30, -10 and 10 with the fourth at 30.
            float gap = (m_boxPos[2].x - m_boxPos[0].x) / 2f;
            for (int i = 0; i < 3; i++)
            {
                Vector3 p = m_boxPos[i];
                mons[i].transform.parent.localPosition = four ? new Vector3(m_boxPos[1].x + (i - 1.5f) * gap, p.y, p.z) : p;
            }
            if (m_box4 != null) // always its own centred slot; repositioned per style change
            {
                m_box4.SetActive(four);
                m_box4.transform.localPosition = new Vector3(m_boxPos[1].x + 1.5f * gap, m_boxPos[2].y, m_boxPos[2].z);
            }
        }

        void OnDestroy()
        {
            if (m_box4 != null) BoxView.DestroyClipMaterials(m_box4); // Object.Destroy skips OnDisable
        }

        // Chosen. Locked god -> refused at the y/gamepad A path too.
        void MsgModGodSilver() { Confirm(SlotTier.Silver); }
        void MsgModGodGold() { Confirm(SlotTier.Gold); }
        void Confirm(SlotTier t)
        {
            // Also guards against the same confirm arriving twice in one frame.
            if (m_panel == null || Time.frameCount == m_frame) return;
            m_frame = Time.frameCount;
            PlayerData pd = SystemPlayers.GetPlayer(PlayerId);
            // Bots cannot confirm a custom god.
            if (pd == null || pd.IsBot) return;
            if (!Unlocks.IsUnlocked(Unlocks.IdFor("God", t)))
            {
                SlotLock.Deny(m_panel);
                return;
            }
            ISlotEditor ed = SlotEditors.God != null ? SlotEditors.God(m_panel) : null;
            if (ed == null)
            {
                Chosen(t);
                return;
            }
            // Finishing the editor chooses the tier; cancelling only marks the panel for redraw.
            ed.Open(m_panel, PlayerId, t, () => Chosen(t), () => m_dirty = true);
        }

        void Chosen(SlotTier t)
        {
            // Records the tier, binds the player's deity for it, then opens an OriginPicker,
            // reusing one already on the object.
            Confirmed = t;
            PlayerData pd = SystemPlayers.GetPlayer(PlayerId);
            if (pd != null) pd.SetDeity(CustomGod.DeityFor(PlayerId, t));
            m_dirty = true;
            OriginPicker pick = GetComponent<OriginPicker>() ?? gameObject.AddComponent<OriginPicker>();
            pick.Open(m_panel, false);
        }

        public static void FinishSelect(MenuDeitySelectPlayer panel)
        {
            GodSlots self = Of(panel);
            // Selected gives None in trials or on other items, and that None is passed on to
            // DeityFor unchanged.
            SlotTier t = Selected(panel);
            int pid = R.Get<int>(panel, "m_playerId");
            Deity want = CustomGod.DeityFor(pid, t);
            PlayerData pd = SystemPlayers.GetPlayer(pid);
            // Rebinds only when the bound deity differs from the wanted one.
            if (pd != null && pd.GetDeity() != want) pd.SetDeity(want);
            if (self != null) self.m_dirty = true;
            // Tells parent objects to queue the DeitySelected state.
            panel.SendMessageUpwards("MsgQueueState", "DeitySelected");
            exSpriteAnimation port = R.Get<exSpriteAnimation>(panel, "m_portrait");
            if (port != null) port.SendMessage("MsgPlaySpawnEffect", SendMessageOptions.DontRequireReceiver);
            Deity perk = CustomGod.Get(pid, t).PerkGod;
            // Plays the perk god's selection sound when it has one.
            try { if (perk != null && perk.GetSoundSelected() != null) SystemAudio.Play(perk.GetSoundSelected()); }
            catch { /* cosmetic */ }
        }
    }
}
