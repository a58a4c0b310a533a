using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Art;
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Content.Gods;
using CrawlFurther.Gods;
using CrawlFurther.Ghosts;
using CrawlFurther.Heroes;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Heroes
{
    // Origin picker layered over the base game's god picker. The base god lists are
    // hidden while it is open, and cloned lists show one page at a time: origins,
    // ghost forms, and the blob variants of the chosen form.
    public class OriginPicker : MonoBehaviour
    {
        private MenuDeitySelectPlayer m_menu;
        private int m_pid = -1;
        private bool m_trials;

        private int m_index;              // picked origin
        private int m_openFrame;
        private int m_prevChoice;
        private int m_stage;              // 0 = origin, 1 = ghost form, 2 = blob variant
        private int m_ghostIndex;         // picked form
        private int m_prevGhost;          // form before the picker opened
        private bool m_trialsWasActive;   // which god list was showing when the picker opened
        private MenuTextMenu m_originList;
        private MenuTextMenu m_ghostList;
        private MenuTextMenu m_blobList;
        private GhostBlobBoxes m_blobBoxes;
        private GhostFormEntry m_blobForm;   // the form whose blobs are on offer
        private readonly List<GhostBlobDef> m_blobEntries = new List<GhostBlobDef>();
        private Dictionary<string, string> m_prevBlobs;     // form id -> blob id, for cancel
        private bool m_listsRecorded;                  // m_trialsWasActive holds a real reading
        private Func<exSpriteAnimClip> m_portraitFn;   // whatever the portrait is showing right now
        private float m_nextPortraitCheck;
        private int m_blobIndex;

        public static readonly List<OriginPicker> Live = new List<OriginPicker>();

        public bool IsOpen { get; private set; }

        public int CancelFrame { get; private set; }

        private void Awake() { Live.Add(this); }

        private void OnDestroy()
        {
            Live.Remove(this);
            if (m_blobBoxes != null) m_blobBoxes.Destroy();
        }

        public void Open(MenuDeitySelectPlayer menu, bool trials)
        {
            m_menu = menu;
            m_pid = R.Get<int>(menu, "m_playerId");
            m_editing = false;
            m_listsRecorded = false;
            m_trials = trials;
            MenuTextMenu godList = R.Get<MenuTextMenu>(menu, "m_menu");
            if (!trials && godList.GetSelectedId() == 0)
            {
                int rnd = SystemDeity.GetRandomUnlockedDeityId();
                if (rnd >= 0)
                {
                    godList.SetSelectedItem(rnd + 1);
                    AccessTools.Method(typeof(MenuDeitySelectPlayer), "SetDeity")
                        .Invoke(menu, new object[] { SystemDeity.GetDeity(rnd), true });
                }
            }
            m_index = HeroClasses.Chosen.TryGetValue(m_pid, out int s) ? s : 0;
            m_prevChoice = m_index;
            m_stage = 0;
            m_ghostIndex = GhostPack.Chosen.TryGetValue(m_pid, out int g) ? g : 0;
            m_prevGhost = m_ghostIndex;
            m_prevBlobs = GhostBlobs.PicksOf(m_pid);
            if (m_blobBoxes != null) m_blobBoxes.Destroy();
            m_blobBoxes = new GhostBlobBoxes(menu, m_pid);

            // The picker's art is meant for the god lists; this menu keeps its own.
            foreach (exSprite monster in R.Get<exSprite[]>(menu, "m_monsters"))
                if (monster != null) monster.gameObject.SetActive(false);
            GodSlots.HideExtras(menu);
            R.Get<GameObject>(menu, "m_arrowL").SetActive(false);
            R.Get<GameObject>(menu, "m_arrowR").SetActive(false);

            // The base game's god lists are hidden, not unloaded, so closing the picker
            // shows them again as they were.
            SetGodListsVisible(false);
            IsOpen = true;
            m_openFrame = Time.frameCount;
            ShowStage();
        }

        // Replays the portrait when the clip it is showing has gone.
        private void CheckPortrait()
        {
            if (Time.unscaledTime < m_nextPortraitCheck) return;
            m_nextPortraitCheck = Time.unscaledTime + 0.25f;
            exSpriteAnimation portrait = R.Get<exSpriteAnimation>(m_menu, "m_portrait");
            exSpriteAnimState cur = portrait != null ? portrait.GetCurrentAnimation() : null;
            if (cur != null && !SlotArt.Alive(cur.clip)) PlayPortrait(portrait);
        }

        private int PlayerId { get { return m_pid; } }

        // Shows or hides the base game's god lists. Which of the two was showing is read
        // once when they are first hidden and used again when they are shown.
        private void SetGodListsVisible(bool on)
        {
            MenuTextMenu godList = R.Get<MenuTextMenu>(m_menu, "m_menu");
            MenuTextMenu trialsList = R.Get<MenuTextMenu>(m_menu, "m_menuTrials");
            if (!on && trialsList != null && !m_listsRecorded)
            {
                m_trialsWasActive = trialsList.gameObject.activeSelf;
                m_listsRecorded = true;
            }
            if (on) m_listsRecorded = false;
            if (godList != null) { godList.enabled = on; godList.gameObject.SetActive(on && !m_trialsWasActive); }
            if (trialsList != null) { trialsList.enabled = on; trialsList.gameObject.SetActive(on && m_trialsWasActive); }
        }

        // Enables or disables the base god lists' components without hiding them.
        private void SetGodListsEnabled(bool on)
        {
            MenuTextMenu godList = R.Get<MenuTextMenu>(m_menu, "m_menu");
            MenuTextMenu trialsList = R.Get<MenuTextMenu>(m_menu, "m_menuTrials");
            if (godList != null) godList.enabled = on;
            if (trialsList != null) trialsList.enabled = on;
        }

        // Clones the base god list and adds one pip per option, each sending MsgModPick.
        private MenuTextMenu BuildList(string name, int count, Func<int, exSpriteAnimClip> icon,
                                       int selected)
        {
            MenuTextMenu godList = R.Get<MenuTextMenu>(m_menu, "m_menu");
            MenuTextMenu list = CloneGodList(name);
            int cols = Mathf.Max(1, R.Get<int>(godList, "m_columns"));
            // Lists of more than three rows scroll; shorter ones do not.
            R.Set(list, "m_maxItems", Mathf.CeilToInt((float)count / cols) > 3 ? 2 : 0);
            list.gameObject.SetActive(true);
            MenuItemImage prefab = R.Get<MenuItemImage>(m_menu, "m_prefabMenuItem");
            for (int i = 0; i < count; i++)
            {
                var item = list.AddItem(new MenuTextMenuItemData
                {
                    m_enabled = true,
                    m_prefabMenuItem = prefab,
                    m_message = "MsgModPick",
                }) as MenuItemImage;
                if (item != null) item.SetAnim(icon(i));
            }
            list.SetSelectedItem(Mathf.Clamp(selected, 0, count - 1));
            List<MenuTextMenuItem> items = R.Get<List<MenuTextMenuItem>>(list, "m_items");
            Plugin.Log.LogInfo(name + ": " + items.Count + " pips at " + list.transform.position
                               + (items.Count > 0 ? ", first at " + items[0].transform.position : "")
                               + " (god list at " + godList.transform.position + ")");
            return list;
        }

        private MenuTextMenu CloneGodList(string name)
        {
            MenuTextMenu src = R.Get<MenuTextMenu>(m_menu, "m_menu");
            bool wasActive = src.gameObject.activeSelf;
            src.gameObject.SetActive(false); // inactive instantiate runs no Awake on the clone
            GameObject clone = UnityEngine.Object.Instantiate(src.gameObject);
            src.gameObject.SetActive(wasActive);
            clone.name = name;
            clone.transform.SetParent(src.transform.parent, false);
            clone.transform.localPosition = src.transform.localPosition;
            clone.transform.localRotation = src.transform.localRotation;
            clone.transform.localScale = src.transform.localScale;
            // Drop the clone's children; the caller adds its own items.
            var kids = new List<GameObject>();
            foreach (Transform child in clone.transform)
                kids.Add(child.gameObject);
            foreach (GameObject kid in kids)
                UnityEngine.Object.DestroyImmediate(kid);
            MenuTextMenu list = clone.GetComponent<MenuTextMenu>();
            R.Set(list, "m_initialised", true);
            R.Set(list, "m_scrollOffset", 0);
            R.Set(list, "m_selectedItem", -1);
            list.SetOwner(gameObject); // our own message receiver
            list.SetPlayerId(m_pid);
            list.enabled = true;
            list.SetActive(true);
            // Placement is the caller's job.
            return list;
        }

        // One page is on at a time: an origin, then the ghost form, then an optional
        // blob variant, then confirm. Cancel always backs out one page first.
        private void ShowStage()
        {
            exSpriteAnimClip vanillaPip = ModIcons.VanillaPip(m_menu);
            exSpriteAnimClip modPip = ModIcons.VioletPip(m_menu) ?? vanillaPip;
            if (m_stage == 0)
            {
                if (m_originList == null)
                    m_originList = BuildList("ModOriginList", HeroClasses.All.Count, i =>
                        SlotArt.OriginPip(HeroClasses.All[i], m_menu,
                            Unlocks.IdFor("Hero", HeroClasses.All[i].tier)) ?? modPip,
                        m_index);
                m_originList.gameObject.SetActive(true);
                m_originList.enabled = true;
                m_originList.SetSelectedItem(m_index);
                if (m_ghostList != null) m_ghostList.gameObject.SetActive(false);
                CloseBlobStep();
            }
            else if (m_stage == 2)
            {
                if (m_ghostList != null) m_ghostList.gameObject.SetActive(false);
                if (m_originList != null) m_originList.gameObject.SetActive(false);
                if (!BuildBlobStep()) { m_stage = 1; Confirm(); return; } // one form, nothing to pick
            }
            else
            {
                CloseBlobStep();
                if (m_ghostList == null)
                    m_ghostList = BuildList("ModGhostList", GhostPack.Forms.Count, i =>
                    {
                        SlotTier t = SlotCompat.GhostTier(GhostPack.Forms[i]);
                        if (t != SlotTier.None)
                            return SlotArt.TierPip(t, Unlocks.IsUnlocked(Unlocks.IdFor("Ghost", t)))
                                   ?? modPip;
                        if (i == 0) return vanillaPip; // the unevolved ghost is the game's own
                        return modPip; // the diamond where the form has none of its own
                    }, m_ghostIndex);
                m_ghostList.gameObject.SetActive(true);
                m_ghostList.enabled = true;
                m_ghostList.SetSelectedItem(m_ghostIndex);
                if (m_originList != null) m_originList.gameObject.SetActive(false);
            }
            Show();
        }

        // Fills in the name, text and portrait for the current page's pick.
        private void Show()
        {
            GUIText text = R.Get<GUIText>(m_menu, "m_text");
            GUIText flav = R.Get<GUIText>(m_menu, "m_textFlavour");
            exSpriteAnimation portrait = R.Get<exSpriteAnimation>(m_menu, "m_portrait");
            if (m_stage == 2) { ShowBlob(text, flav); return; }
            if (m_stage == 1)
            {
                GhostFormEntry f = GhostPack.Forms[m_ghostIndex];
                SlotTier t = SlotCompat.GhostTier(f);
                bool open = t == SlotTier.None || Unlocks.IsUnlocked(Unlocks.IdFor("Ghost", t));
                SlotArt.FitName(R.Get<TextMesh>(m_menu, "m_name"), f.name, 46f);
                if (text != null) text.SetText(open
                    ? GhostControls.Personalise(f.summary, GhostControls.Name(PlayerId))
                    : LockedText("Ghost", t));
                if (flav != null) flav.SetText(f.flavour);
                PanelText.Fit(text, 4); PanelText.Fit(flav, 4);
                int want = m_ghostIndex;
                m_portraitFn = () =>
                {
                    GhostFormEntry e = GhostPack.Forms[want];
                    return SlotCompat.GhostPortrait(e, PlayerId)
                           ?? Portrait("ghost_" + e.name, e.portraitArt);
                };
                PlayPortrait(portrait);
                SlotLock.Show(m_menu, !open);
                if (open) GhostPack.Chosen[PlayerId] = m_ghostIndex;
                return;
            }
            OriginDef def = HeroClasses.All[m_index];
            bool unlocked = def.tier == SlotTier.None
                            || Unlocks.IsUnlocked(Unlocks.IdFor("Hero", def.tier));
            SlotArt.FitName(R.Get<TextMesh>(m_menu, "m_name"), def.name, 46f);
            if (text != null) text.SetText(unlocked
                ? def.summary : LockedText("Hero", def.tier));
            if (flav != null) flav.SetText(def.flavour);
            PanelText.Fit(text, 4); PanelText.Fit(flav, 4);
            int heroWant = m_index;
            m_portraitFn = () =>
            {
                OriginDef h = HeroClasses.All[heroWant];
                return HeroClasses.PortraitClip(h, PlayerId) ?? Portrait(h.id, h.portraitArt);
            };
            PlayPortrait(portrait);
            SlotLock.Show(m_menu, !unlocked);
            if (!unlocked) return;
            HeroClasses.Chosen[PlayerId] = m_index;
            PlayerData live = SystemPlayers.GetPlayer(PlayerId);
            if (live != null && live.GetDeity() != null) live.SetDeity(live.GetDeity()); // armour art
        }

        // Plays the current portrait clip, or the portrait's default when it cannot be played.
        private void PlayPortrait(exSpriteAnimation portrait)
        {
            if (portrait == null || m_portraitFn == null) return;
            if (!SlotArt.SafePlay(portrait, m_portraitFn())) portrait.PlayDefault();
        }

        // The unlock's text and progress for a padlocked option.
        private static string LockedText(string list, SlotTier t)
        {
            UnlockDef u = Unlocks.Find(Unlocks.IdFor(list, t));
            if (u != null) return u.text + "  " + Unlocks.ProgressShort(u.id);
            return "Locked";
        }

        // One clip per portrait, built once and kept.
        private static readonly Dictionary<string, exSpriteAnimClip> s_clips
            = new Dictionary<string, exSpriteAnimClip>();

        private static exSpriteAnimClip Portrait(string key, string art)
        {
            exSpriteAnimClip cached;
            if (s_clips.TryGetValue(key, out cached) && cached != null) return cached;
            SpriteSheet s = SpriteSheets.Get(art);
            if (s == null || !s.Has("Idle")) return null;
            var clip = new ClipBuilder(s, "Idle", "ModOrigin_" + key).Loop().Build();
            s_clips[key] = clip;
            return clip;
        }

        // Follows the selection of the current page's list; the cancel key backs out one page.
        private void Update()
        {
            if (!IsOpen || m_menu == null) return;
            // The slot editor owns the screen and the keyboard until it closes.
            if (m_editing) return;
            CheckPortrait();
            MenuTextMenu source = m_stage == 0 ? m_originList
                : (m_stage == 1 ? m_ghostList : m_blobList);
            if (source != null)
            {
                int sel = source.GetSelectedId();
                if (m_stage == 0 && sel >= 0 && sel != m_index) { m_index = sel; Show(); }
                if (m_stage == 1 && sel >= 0 && sel != m_ghostIndex) { m_ghostIndex = sel; Show(); }
                if (m_stage == 2 && sel >= 0 && sel != m_blobIndex) { m_blobIndex = sel; Show(); }
            }
            if (m_stage == 2 && m_blobBoxes != null) m_blobBoxes.Tick();
            // The press that opened this page is not read as a cancel.
            if (Time.frameCount <= m_openFrame + 1) return;
            if (SystemInput.InputDown(eInput.CANCEL, m_pid))
            {
                if (m_stage == 2)
                {
                    Plugin.Log.LogInfo("Blob step: back for player " + (m_pid + 1));
                    m_stage = 1;
                    CancelFrame = Time.frameCount;
                    m_openFrame = Time.frameCount;
                    ShowStage();
                }
                else if (m_stage == 1) { m_stage = 0; CancelFrame = Time.frameCount; m_openFrame = Time.frameCount;
                    GhostPack.Chosen[m_pid] = m_prevGhost; m_ghostIndex = m_prevGhost; ShowStage(); }
                else Cancel();
            }
        }

        // Sent by a list item when it is picked. A padlocked option is refused with the
        // shared noise instead of standing in for a pick.
        private void MsgModPick()
        {
            if (!IsOpen || m_editing || Time.frameCount <= m_openFrame + 1) return;
            if (m_stage == 0)
            {
                if (m_originList != null) m_index = Mathf.Max(0, m_originList.GetSelectedId());
                SlotTier t = HeroClasses.All[m_index].tier;
                if (t != SlotTier.None && !Unlocks.IsUnlocked(Unlocks.IdFor("Hero", t)))
                { SlotLock.Deny(m_menu); return; }
                Action then = () => { m_stage = 1; m_openFrame = Time.frameCount; ShowStage(); };
                if (t != SlotTier.None && SlotEditors.Hero != null)
                    OpenEditor(SlotEditors.Hero, t, then);
                else then();
            }
            else if (m_stage == 1)
            {
                if (m_ghostList != null) m_ghostIndex = Mathf.Max(0, m_ghostList.GetSelectedId());
                SlotTier t = SlotCompat.GhostTier(GhostPack.Forms[m_ghostIndex]);
                if (t != SlotTier.None && !Unlocks.IsUnlocked(Unlocks.IdFor("Ghost", t)))
                { SlotLock.Deny(m_menu); return; }
                if (t != SlotTier.None && SlotEditors.Ghost != null)
                    OpenEditor(SlotEditors.Ghost, t, AfterForm);
                else AfterForm();
            }
            else
            {
                if (m_blobList != null) m_blobIndex = Mathf.Max(0, m_blobList.GetSelectedId());
                GhostBlobDef pick = m_blobIndex < m_blobEntries.Count ? m_blobEntries[m_blobIndex] : null;
                if (pick == null || !GhostBlobs.IsOpen(pick)) { if (m_blobBoxes != null) m_blobBoxes.Deny(); return; }
                GhostBlobs.SetPick(m_pid, m_blobForm, pick);
                Plugin.Log.LogInfo("Blob step: confirm for player " + (m_pid + 1) + ": " + pick.id + " (" + m_blobForm.id + ")");
                Confirm();
            }
        }

        // Padlocked blobs send their own message, so they get the refusal feedback.
        private void MsgModBlobLocked()
        {
            if (!IsOpen || m_stage != 2 || Time.frameCount <= m_openFrame + 1) return;
            Plugin.Log.LogInfo("Blob step: locked blob for player " + (m_pid + 1));
            if (m_blobBoxes != null) m_blobBoxes.Deny();
        }

        // The form has been confirmed: its blob step comes next, unless the player is
        // missing, a bot, or the form has no blob to choose.
        private void AfterForm()
        {
            PlayerData p = SystemPlayers.GetPlayer(m_pid);
            GhostFormEntry form = GhostPack.Forms[m_ghostIndex];
            if (p == null || p.IsBot || !HasBlobChoice(form)) { Confirm(); return; }
            Plugin.Log.LogInfo("Blob step: open for player " + (m_pid + 1) + " (" + form.id + ")");
            m_blobForm = form;
            m_stage = 2;
            m_openFrame = Time.frameCount;
            ShowStage();
        }

        private static bool HasBlobChoice(GhostFormDef form)
        {
            foreach (GhostBlobDef b in GhostBlobs.ChoicesFor(form))
                if (b != GhostBlobs.Regular && GhostBlobs.IsOpen(b)) return true;
            return false;
        }

        // The blob boxes, built per form from the choices that form declares.
        private bool BuildBlobStep()
        {
            m_blobEntries.Clear();
            m_blobEntries.AddRange(GhostBlobs.ChoicesFor(m_blobForm));
            int n = m_blobEntries.Count;
            if (n < 2) return false;
            if (m_blobBoxes == null || !m_blobBoxes.Show(m_blobForm, m_blobEntries)) return false;
            if (m_blobList != null) { m_blobList.gameObject.SetActive(false); UnityEngine.Object.Destroy(m_blobList.gameObject); m_blobList = null; }
            MenuTextMenu list = CloneGodList("ModBlobList");
            // The list sits centred over the boxes with one column per blob, and each
            // item's click rect is taken from its own box.
            Vector3 left = m_blobBoxes.WorldCentre(0);
            Vector3 right = m_blobBoxes.WorldCentre(n - 1);
            float top = m_blobBoxes.WorldRect(0).yMax;
            MenuTextMenu godList = R.Get<MenuTextMenu>(m_menu, "m_menu");
            list.transform.position = new Vector3((left.x + right.x) * 0.5f, top + 2.5f, godList.transform.position.z);
            R.Set(list, "m_columns", n);
            R.Set(list, "m_columnSpacing", (right.x - left.x) / (n - 1));
            R.Set(list, "m_maxItems", 0);
            list.gameObject.SetActive(true);
            MenuItemImage prefabOn = R.Get<MenuItemImage>(m_menu, "m_prefabMenuItem");
            MenuItemImage prefabOff = R.Get<MenuItemImage>(m_menu, "m_prefabMenuItemLocked") ?? prefabOn;
            exSpriteAnimClip pip = ModIcons.VanillaPip(m_menu);
            // The base game's locked deity portrait marks a padlocked blob.
            exSpriteAnimClip lockedPip = R.Get<exSpriteAnimClip>(m_menu, "m_deityPortraitLocked") ?? pip;
            for (int i = 0; i < n; i++)
            {
                bool open = GhostBlobs.IsOpen(m_blobEntries[i]);
                var item = list.AddItem(new MenuTextMenuItemData
                {
                    m_enabled = true,
                    m_prefabMenuItem = open ? prefabOn : prefabOff,
                    m_message = open ? "MsgModPick" : "MsgModBlobLocked",
                }) as MenuItemImage;
                if (item == null) continue;
                item.SetAnim(open ? pip : lockedPip);
                Rect wr = m_blobBoxes.WorldRect(i);
                Vector2 origin = item.transform.position;
                // X is the box itself; Y runs from the box's bottom up past the item.
                R.Set(item, "m_mouseRect", Rect.MinMaxRect(
                    wr.xMin - origin.x, wr.yMin - origin.y, wr.xMax - origin.x, 2f));
            }
            GhostBlobDef cur = GhostBlobs.ChoiceFor(SystemPlayers.GetPlayer(m_pid), m_blobForm);
            m_blobIndex = Mathf.Max(0, m_blobEntries.IndexOf(cur));
            list.SetSelectedItem(m_blobIndex);
            m_blobList = list;
            Plugin.Log.LogInfo("ModBlobList: " + n + " entries for player " + (m_pid + 1)
                               + " at " + list.transform.position
                               + ", starting on " + m_blobEntries[m_blobIndex].id
                               + (list.isActiveAndEnabled ? "" : " (NOT ACTIVE: it will take no input)"));
            return true;
        }

        // The selected blob's name and text (or its unlock text when padlocked), and the
        // boxes marking both the selected and the active blob.
        private void ShowBlob(GUIText text, GUIText flav)
        {
            GhostBlobDef b = m_blobIndex < m_blobEntries.Count ? m_blobEntries[m_blobIndex] : null;
            if (b == null) return;
            SlotArt.FitName(R.Get<TextMesh>(m_menu, "m_name"), b.name.ToUpperInvariant(), 46f);
            bool open = GhostBlobs.IsOpen(b);
            string body;
            if (open) body = GhostControls.Personalise(b.summary, GhostControls.Name(m_pid));
            else
            {
                UnlockDef u = Unlocks.Find(b.unlock);
                body = u == null ? "Locked" : u.text + "  " + Unlocks.ProgressShort(u.id);
            }
            if (text != null) text.SetText(body);
            if (flav != null) flav.SetText(m_blobForm != null ? m_blobForm.flavour : "");
            SlotLock.Show(m_menu, false);
            GhostBlobDef cur = GhostBlobs.ChoiceFor(SystemPlayers.GetPlayer(m_pid), m_blobForm);
            if (m_blobBoxes != null) m_blobBoxes.Refresh(m_blobIndex, m_blobEntries.IndexOf(cur));
        }

        private void CloseBlobStep()
        {
            DestroyBlobList();
            if (m_blobBoxes != null) m_blobBoxes.Hide();
        }

        private void DestroyBlobList()
        {
            if (m_blobList == null) return;
            m_blobList.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(m_blobList.gameObject);
            m_blobList = null;
        }

        // True while a slot editor holds the screen.
        private bool m_editing;

        private void OpenEditor(Func<MenuDeitySelectPlayer, ISlotEditor> factory,
                                SlotTier t, Action then)
        {
            ISlotEditor editor = factory(m_menu);
            if (editor == null) { then(); return; }
            MenuTextMenu list = m_stage == 0 ? m_originList : m_ghostList;
            if (list != null) { list.enabled = false; list.gameObject.SetActive(false); }
            if (m_blobList != null) { m_blobList.gameObject.SetActive(false); UnityEngine.Object.Destroy(m_blobList.gameObject); m_blobList = null; }
            if (m_blobBoxes != null) m_blobBoxes.Hide();
            m_editing = true;
            editor.Open(m_menu, m_pid, t, () =>
            {
                m_editing = false;
                if (!IsOpen) return;
                m_openFrame = Time.frameCount; // the key ending the edit is not this page's own
                ShowStageAfterEditor();
                then();
            }, () =>
            {
                m_editing = false;
                if (!IsOpen) return;
                m_openFrame = Time.frameCount;
                ShowStageAfterEditor();
            });
        }

        private void ShowStageAfterEditor()
        {
            SetGodListsVisible(false);
            foreach (exSprite monster in R.Get<exSprite[]>(m_menu, "m_monsters"))
                if (monster != null) monster.gameObject.SetActive(false);
            GodSlots.HideExtras(m_menu);
            R.Get<GameObject>(m_menu, "m_arrowL").SetActive(false);
            R.Get<GameObject>(m_menu, "m_arrowR").SetActive(false);
            ShowStage();
        }

        private void HideLists()
        {
            if (m_originList != null) m_originList.gameObject.SetActive(false);
            if (m_ghostList != null) m_ghostList.gameObject.SetActive(false);
            if (m_blobBoxes != null) m_blobBoxes.Hide();
            if (m_blobList != null) { m_blobList.gameObject.SetActive(false); UnityEngine.Object.Destroy(m_blobList.gameObject); m_blobList = null; }
        }

        private void Close()
        {
            IsOpen = false;
            HideLists();
            SlotLock.Show(m_menu, false);
            SlotArt.ResetName(R.Get<TextMesh>(m_menu, "m_name"));
            SetGodListsVisible(true); // hand the screen back to the base game's picker
            // The god lists stay disabled for a couple of frames so the closing press
            // does not reach them.
            SetGodListsEnabled(false);
            StartCoroutine(EnableMenusNextFrame());
            // Clear the base menu's deity and selection type.
            R.Set(m_menu, "m_deity", (object)null);
            FieldInfo sel = AccessTools.Field(typeof(MenuDeitySelectPlayer), "m_selectedItemType");
            sel.SetValue(m_menu, Enum.ToObject(sel.FieldType, 0));
        }

        private void Confirm()
        {
            HeroClasses.Chosen[m_pid] = m_index;
            GhostPack.Chosen[m_pid] = m_ghostIndex;
            Close();
            // Run the base menu's own confirm path, with deity rerouting bypassed.
            Patch_DeityOnSelect.Bypass = true;
            try
            {
                AccessTools.Method(typeof(MenuDeitySelectPlayer), "OnSelect")
                    .Invoke(m_menu, new object[] { m_trials });
            }
            catch (Exception e) { Plugin.Log.LogError("Origin confirm failed: " + e); }
            finally { Patch_DeityOnSelect.Bypass = false; }
        }

        // Enables the base god lists again two frames later, unless the picker reopened.
        private IEnumerator EnableMenusNextFrame()
        {
            yield return null;
            yield return null;
            if (!IsOpen) SetGodListsEnabled(true);
        }

        // Restores the picks from before the picker opened and closes it.
        private void Cancel()
        {
            CancelFrame = Time.frameCount;
            HeroClasses.Chosen[m_pid] = m_prevChoice;
            GhostPack.Chosen[m_pid] = m_prevGhost;
            GhostBlobs.RestorePicks(m_pid, m_prevBlobs);
            Close();
        }

        // Disabling while open ends any editor, restores the previous picks and gives the
        // screen back to the base game's picker.
        private void OnDisable()
        {
            m_editing = false;
            bool was = IsOpen;
            IsOpen = false;
            var editor = GetComponent<SlotEditorUI>();
            if (editor != null && editor.IsOpen) editor.Abort();
            if (!was)
            {
                if (m_menu != null) SetGodListsEnabled(true);
                return;
            }
            SlotLock.Show(m_menu, false);
            SlotArt.ResetName(R.Get<TextMesh>(m_menu, "m_name"));
            HeroClasses.Chosen[m_pid] = m_prevChoice;
            GhostPack.Chosen[m_pid] = m_prevGhost;
            GhostBlobs.RestorePicks(m_pid, m_prevBlobs);
            HideLists();
            if (m_menu != null)
            {
                SetGodListsVisible(true);
                R.Set(m_menu, "m_deity", (object)null);
            }
        }
    }
}
