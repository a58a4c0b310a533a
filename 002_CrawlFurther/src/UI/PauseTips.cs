using System;
using System.Collections.Generic;
using System.Text;
using CrawlFurther.Gods;
using CrawlFurther.Ghosts;
using UnityEngine;
using CrawlFurther.Util;
using R = CrawlFurther.Util.R;

namespace CrawlFurther.UI
{
    // Adds the mod's own pages to the tips on the pause screen. The first pages describe the monster
    // (or ghost form) each pausing player is now. The topics of their gods come next, and the rest of
    // the mod's topics follow the game's own pages.
    //
    // The pages are copies of one of the game's tip pages. They are added in place to the tips
    // MenuStateMachine of the pause menu.
    public static class PauseTips
    {
        // Body text box and footer position, in page units
        public const float BodyLeft = -94f;
        public const float BodyWidth = 188f;
        public const float BodyFirstY = 30f;
        public const float LinePitch = 7f;
        public const float FooterY = -24f;

        // Body lines per page. A paragraph that fits on one page is not split across two.
        public const int LinesPerPage = 7;

        public class Page { public string header; public string subtitle; public string counter; public string body; public int topic; }

        // tab, tab text and rule positions, and the width of one tab
        private const float TabY = 39.33f;
        private const float TabTextY = 40.14f;
        private const float RuleY = 34.33f;
        private const float TabW = 43f;

        // half-width of the rule on the game's own pages
        private const float VanillaRuleHalf = 68.5f;

        // colour for names on the pages
        public const string Highlight = "#d4be9c";

        // Attack / Special / Passive labels on the monster page
        public const string Label = "#ea9d1a";

        // continuation indent of a bullet paragraph
        private const string Indent = "  ";

        // stands for a space that must not break a line
        public const char NoBreak = '~';

        // names of the mod's own monsters
        private const string ModViolet = "#b383d6";

        internal static string GhostName;

        // Width in font pixels, skipping rich-text tags. A no-break mark counts as a space.
        public static int Width(string s, bool small = false)
        {
            var table = small ? Small : Thin;
            int w = 0; bool inTag = false;
            foreach (char ch in s)
            {
                if (ch == '<') { inTag = true; continue; }
                if (inTag) { if (ch == '>') inTag = false; continue; }
                // a no-break space counts as the space it stands for
                char c = ch == NoBreak ? ' ' : ch;
                w += (c < 32 || c >= 127) ? 4 : table[c - 32];
            }
            return w;
        }

        // Wraps one paragraph with a hanging indent, and keeps a rich-text colour running across a
        // line break by closing it and reopening it. Continuation lines of a bullet are indented.
        public static List<string> Wrap(string para, float maxWidth = BodyWidth)
        {
            var lines = new List<string>();
            bool bullet = para.StartsWith("- ", StringComparison.Ordinal);
            string open = null;      // colour tag open at the start of the current line
            string lineOpen = null;
            var cur = new StringBuilder(); int curW = 0;
            foreach (var word in para.Split(' '))
            {
                int ww = Width(word), sp = cur.Length > 0 ? Width(" ") : 0;
                if (cur.Length > 0 && curW + sp + ww > maxWidth)
                {
                    lines.Add(Close(lineOpen, cur.ToString(), open));
                    cur.Length = 0; curW = 0;
                    // the indent is appended now so the width a word is measured against already
                    // contains it
                    if (bullet) { cur.Append(Indent); curW = Width(Indent); }
                    lineOpen = open; sp = 0;
                }
                if (sp > 0) { cur.Append(' '); curW += sp; }
                cur.Append(word); curW += ww;
                open = TagAfter(word, open);
            }
            if (cur.Length > 0) lines.Add(Close(lineOpen, cur.ToString(), open));
            // once the lines are set, no-break marks turn back into spaces
            for (int i = 0; i < lines.Count; i++) lines[i] = lines[i].Replace(NoBreak, ' ');
            return lines;
        }

        static string Close(string reopen, string body, string stillOpen) =>
            (reopen ?? "") + body + (stillOpen != null ? "</color>" : "");

        // Returns which colour tag, if any, is still open once this word is done. Nested or multiple
        // tags are not produced by any of the tip strings, so a single recorded colour is enough.
        static string TagAfter(string word, string open)
        {
            for (int i = 0; (i = word.IndexOf('<', i)) >= 0;)
            {
                int j = word.IndexOf('>', i);
                if (j < 0) break;
                string tag = word.Substring(i, j - i + 1);
                if (tag.StartsWith("<color", StringComparison.Ordinal)) open = tag;
                else if (tag == "</color>") open = null;
                i = j + 1;
            }
            return open;
        }

        public static string Hi(string s) { return "<color=" + Highlight + ">" + s + "</color>"; }

        // Wraps the paragraphs and splits them into pages of LinesPerPage lines. A paragraph that
        // fits on a page of its own starts a new page rather than being split; a longer one runs on.
        public static List<Page> Paginate(string header, string subtitle, IList<string> paras, int topic)
        {
            var pages = new List<List<string>>();
            var cur = new List<string>();
            foreach (var para in paras)
            {
                if (string.IsNullOrEmpty(para)) continue;
                var lines = Wrap(GhostName != null ? GhostControls.Personalise(para, GhostName) : para, BodyWidth);
                if (cur.Count > 0 && cur.Count + lines.Count > LinesPerPage && lines.Count <= LinesPerPage)
                {
                    pages.Add(cur);
                    cur = new List<string>();
                }
                foreach (var line in lines)
                {
                    if (cur.Count == LinesPerPage)
                    {
                        pages.Add(cur);
                        cur = new List<string>();
                    }
                    cur.Add(line);
                }
            }
            if (cur.Count > 0 || pages.Count == 0) pages.Add(cur);

            var result = new List<Page>();
            for (int i = 0; i < pages.Count; i++)
            {
                result.Add(new Page
                {
                    header = header,
                    subtitle = subtitle,
                    topic = topic,
                    counter = pages.Count > 1 ? (i + 1) + "/" + pages.Count : "",
                    body = string.Join("\n", pages[i].ToArray())
                });
            }
            return result;
        }

        // Keeps a number and its unit ("s", "px") on one line by turning the space between them
        // into a no-break mark.
        public static string JoinUnits(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s);
            for (int i = 1; i + 1 < sb.Length; i++)
            {
                if (sb[i] != ' ' || !char.IsDigit(sb[i - 1])) continue;
                int end = i + 1;
                while (end < sb.Length && char.IsLetter(sb[end])) end++;
                string unit = sb.ToString(i + 1, end - i - 1);
                if (unit == "s" || unit == "px") sb[i] = NoBreak;
            }
            return sb.ToString();
        }

        static PauseTopic Topic(string id)
        {
            foreach (var t in TipRegistry.Topics)
                if (t.id == id) return t;
            return null;
        }

        static readonly Color SubtitleColour = new Color(0.690f, 0.584f, 0.431f);
        static readonly Color DimColour = new Color(0.557f, 0.463f, 0.314f);

        // Advances of the printable ASCII characters, in font pixels, for the body font and the
        // small header font.
        static readonly byte[] Thin = {3,2,4,0,4,4,5,2,3,3,2,4,2,4,2,4,4,3,4,4,4,4,4,4,4,4,2,2,4,4,4,4,6,4,4,3,4,3,3,4,4,2,
            4,4,3,5,4,4,4,4,4,4,4,4,4,5,4,4,4,3,4,3,4,4,2,4,4,3,4,4,3,4,4,2,2,4,2,5,4,4,4,4,3,4,3,4,4,5,4,4,4,3,2,3,4};
        static readonly byte[] Small = {5,3,4,6,7,0,7,2,4,4,6,6,2,5,2,4,6,4,6,6,6,6,6,6,6,6,2,2,5,4,5,7,7,6,6,5,6,5,5,6,6,3,
            6,6,5,8,6,6,6,6,6,6,5,6,6,8,6,6,6,4,4,4,4,6,2,6,6,5,6,5,5,6,6,3,6,6,5,8,6,6,6,6,6,6,5,6,6,8,6,6,6,0,0,0,0};

        // The page about what the player is now. A ghost in a form other than the default gets
        // that form's paragraphs from the ghost form topic. Otherwise the page shows the monster's
        // name, attack, special and passive, and points to its god's topic when all of it fits.
        static List<string> YouParas(PlayerData pd, out string subtitle)
        {
            subtitle = null;
            string key = MonsterTips.CurrentKey(pd);
            var paras = new List<string>();
            // only a ghost gets its form page
            var go = pd.GameObject;
            var player = go != null ? go.GetComponent<Player>() : null;
            if (player != null && !ModUtil.IsGhost(player)) player = null;
            if (player != null && (key == null || key.IndexOf('/') < 0))
            {
                GhostFormDef form = GhostForms.FormOf != null ? GhostForms.FormOf(pd) : null;
                PauseTopic ft = (form != null && !GhostForms.IsDefault(form) && TipRegistry.GhostFormTopic != null)
                    ? Topic(TipRegistry.GhostFormTopic) : null;
                string mark = form != null ? ">" + form.id + ":<" : null;
                bool inForm = false;
                if (ft != null) foreach (var p in ft.paras)
                {
                    if (p.Contains(mark)) inForm = true;
                    else if (inForm && !p.StartsWith("- ", StringComparison.Ordinal)) inForm = false;
                    if (inForm) paras.Add(p);
                }
                if (paras.Count > 0)
                {
                    subtitle = "your ghost form";
                    return paras;
                }
            }
            if (key == null) return null;
            var pl = pd.GameObject != null ? pd.GameObject.GetComponent<Player>() : null;
            var t = MonsterTips.TipFor(key, pl);
            bool mod = key.StartsWith("Mod", StringComparison.Ordinal);
            string gname, gtopic;
            gname = TipRegistry.Group.TryGetValue(key, out gtopic) ? gtopic : null;
            PauseTopic godTopic = gname != null ? Topic(gname) : null;

            subtitle = "the monster you are now" + (godTopic != null && !string.IsNullOrEmpty(godTopic.god) ? " (" + godTopic.god + ")" : "");
            paras.Add(mod ? "<color=" + ModViolet + ">" + t.name + "</color>" : Hi(t.name));
            // JoinUnits keeps a number and its unit on one line
            paras.Add("<color=" + Label + ">Attack:</color> " + JoinUnits(t.attack));
            paras.Add("<color=" + Label + ">Special:</color> " + JoinUnits(t.special));
            // a multi-line passive is joined into one paragraph
            if (!string.IsNullOrEmpty(t.passive)) paras.Add("<color=" + Label + ">Passive:</color> " + JoinUnits(t.passive.Replace("\n", " ")));
            if (godTopic != null)
            {
                // only when the whole page still fits
                string atGod = "More on this in the " + godTopic.header + " pages.";
                int used = 1;
                foreach (var p in paras) used += Wrap(p).Count;
                if (used <= LinesPerPage) paras.Add(atGod);
            }
            return paras;
        }

        class Built { public readonly List<Page> front = new List<Page>(), back = new List<Page>(); public int topics; }

        // Pages for the pausing player, or for every human player that is not a hero when
        // pausingPlayer is -1, then the topics of their gods, then the rest of the topics.
        static Built Plan(int pausingPlayer)
        {
            var b = new Built();
            var players = new List<PlayerData>();
            try
            {
                if (pausingPlayer >= 0) { var pd = SystemPlayers.GetPlayer(pausingPlayer); if (pd != null) players.Add(pd); }
                else foreach (var pd in SystemPlayers.GetPlayers()) if (pd != null && pd.IsHuman && !pd.IsHero) players.Add(pd);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Pause tips: player scan failed: " + e.Message); }

            var firstGods = new List<string>();
            foreach (var pd in players)
            {
                string sub = null; List<string> paras = null;
                try { if (!pd.IsHero) paras = YouParas(pd, out sub); } catch (Exception e) { FurtherCore.Log.LogWarning("Pause tips: monster page failed: " + e.Message); paras = null; }
                if (paras != null)
                {
                    string label = players.Count > 1 ? "P" + (pd.Id + 1) : "YOU";
                    GhostName = Hi(GhostControls.Name(pd));
                    try { b.front.AddRange(Paginate(label, sub, paras, b.topics++)); }
                    finally { GhostName = null; }
                    AddGod(firstGods, pd);
                    // the god of the player's own monster goes first
                    string mk = MonsterTips.CurrentKey(pd);
                    if (mk != null && TipRegistry.Group.TryGetValue(mk, out var gt))
                    {
                        PauseTopic t = Topic(gt);
                        if (t != null && !string.IsNullOrEmpty(t.god) && !firstGods.Contains(t.god)) firstGods.Insert(0, t.god);
                    }
                }
            }
            // then the gods of every active player
            try { foreach (var pd in SystemPlayers.GetPlayers()) if (pd != null && pd.IsActive) AddGod(firstGods, pd); } catch { }

            GhostName = Hi(GhostControls.NameFor(players));
            try { PlanShared(b, firstGods); } finally { GhostName = null; }
            return b;
        }

        static void PlanShared(Built b, List<string> firstGods)
        {
            var front = b.front.Count > 0 ? b.front : b.back;   // no opener: topics still go first
            var done = new HashSet<string>();

            // the worshipped gods' topics go on first
            foreach (var gn in firstGods)
                foreach (var t in TipRegistry.Topics)
                    if (t.god == gn && done.Add(t.id))
                        front.AddRange(Paginate(t.header, t.subtitle, t.paras, b.topics++));

            foreach (var id in TipRegistry.TopicOrder)
            {
                var t = Topic(id);
                if (t != null && done.Add(t.id)) b.back.AddRange(Paginate(t.header, t.subtitle, t.paras, b.topics++));
            }
            foreach (var t in TipRegistry.Topics) if (done.Add(t.id)) b.back.AddRange(Paginate(t.header, t.subtitle, t.paras, b.topics++));
        }

        static void AddGod(List<string> list, PlayerData pd)
        {
            try
            {
                var deity = pd?.GetDeity();
                // a god that stands for several gods lists each of them
                var pantheon = CrawlFurther.Gods.SlotGods.PageGodsOf != null ? CrawlFurther.Gods.SlotGods.PageGodsOf(deity) : null;
                if (pantheon != null) { foreach (var n in pantheon) AddGodName(list, n); return; }
                AddGodName(list, deity?.GetName());
            }
            catch { }
        }

        // only gods that have a topic are listed, each once
        static void AddGodName(List<string> list, string n)
        {
            if (string.IsNullOrEmpty(n) || list.Contains(n)) return;
            foreach (var t in TipRegistry.Topics) if (t.god == n) { list.Add(n); return; }
        }

        static bool IsSmall(TextMesh t)
        {
            return t != null && t.font != null && t.font.name.IndexOf("CrawlSmall", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // The vitae page when it is usable, else the first usable page that is not the mod's own.
        static Transform FindTemplate(Transform container)
        {
            Transform firstTextPage = null;
            for (int i = 0; i < container.childCount; i++)
            {
                var ch = container.GetChild(i);
                if (ch.name.StartsWith("ModTip", StringComparison.Ordinal)) continue;
                if (Pick(ch, false) == null) continue;
                if (ch.name == "MenuTipVitae") return ch;
                if (firstTextPage == null) firstTextPage = ch;
            }
            return firstTextPage;
        }

        class Parts { public GameObject tab, rule; public TextMesh header, body; }

        static Parts Pick(Transform page, bool strip)
        {
            var p = new Parts();
            float longest = -1;

            // the tab and the rule are the first sprites named Tab and Line
            for (int i = 0; i < page.childCount; i++)
            {
                var ch = page.GetChild(i);
                if (p.tab == null && ch.name.StartsWith("Tab", StringComparison.Ordinal) && ch.GetComponent<exSprite>() != null) p.tab = ch.gameObject;
                else if (p.rule == null && ch.name.StartsWith("Line", StringComparison.Ordinal) && ch.GetComponent<exSprite>() != null) p.rule = ch.gameObject;
            }
            if (p.tab == null) return null;

            // The header is the small-font text nearest the tab, the body the longest other text.
            float byHeight = float.MaxValue;
            float byDist = float.MaxValue;
            TextMesh anyText = null;
            for (int i = 0; i < page.childCount; i++)
            {
                var tm = page.GetChild(i).GetComponent<TextMesh>();
                if (tm == null) continue;
                float d = (tm.transform.localPosition - p.tab.transform.localPosition).sqrMagnitude;
                if (d < byDist) { byDist = d; anyText = tm; }
                if (IsSmall(tm)) { if (d < byHeight) { byHeight = d; p.header = tm; } }
                else if (tm.text != null && tm.text.Length > longest) { longest = tm.text.Length; p.body = tm; }
            }

            if (p.header == null && anyText != null)
            {
                // with no small-font text, the text nearest the tab is the header and the longest
                // other one the body
                p.header = anyText; p.body = null; longest = -1;
                for (int i = 0; i < page.childCount; i++)
                {
                    var tm = page.GetChild(i).GetComponent<TextMesh>();
                    if (tm == null || tm == anyText) continue;
                    if (tm.text != null && tm.text.Length > longest) { longest = tm.text.Length; p.body = tm; }
                }
            }
            if (p.header == null || p.body == null || p.rule == null) return null;

            if (strip)
            {
                var extra = new List<GameObject>();
                for (int i = 0; i < page.childCount; i++)
                {
                    var g = page.GetChild(i).gameObject;
                    if (g != p.tab && g != p.rule && g != p.header.gameObject && g != p.body.gameObject) extra.Add(g);
                }
                foreach (var e in extra) UnityEngine.Object.DestroyImmediate(e);
            }
            return p;
        }

        static TextMesh CloneText(TextMesh src, Transform parent, string name)
        {
            var g = UnityEngine.Object.Instantiate(src.gameObject, parent, false);
            g.name = name;
            return g.GetComponent<TextMesh>();
        }

        static void Place(Component c, float x, float y)
        {
            var lp = c.transform.localPosition; c.transform.localPosition = new Vector3(x, y, lp.z);
        }

        // Builds one page from the stripped template: tab, header, rule, subtitle, counter, footer
        // and one text per body line.
        static GameObject BuildPage(Transform container, Transform proto, Page pg, int index)
        {
            var page = UnityEngine.Object.Instantiate(proto.gameObject, container, false);
            page.name = "ModTip" + index;
            // the copy sits at the origin, at the template's depth
            float z = proto.localPosition.z;
            page.transform.localPosition = new Vector3(0f, 0f, z);
            var p = Pick(page.transform, false);

            // a heading wider than one tab gets a second tab laid over its end
            int headerW = Width(pg.header, true);
            float tabW = Mathf.Max(TabW, headerW + 8f);
            float xMin = -96f;
            float tabCentre = Mathf.Round(xMin + tabW * 0.5f);
            Place(p.tab.transform, Mathf.Round(xMin + 21.5f), TabY);
            if (tabW > TabW)
            {
                var t2 = UnityEngine.Object.Instantiate(p.tab, page.transform, false);
                t2.name = "Tab2";
                Place(t2.transform, Mathf.Round(xMin + tabW - 21.5f), TabY);
            }
            p.header.text = pg.header;
            // a header of odd width is moved half a unit
            Place(p.header, tabCentre + (headerW % 2 == 1 ? 0.5f : 0f), TabTextY);
            // the rule runs the full width of the page
            Place(p.rule.transform, 0f, RuleY);
            var ls = p.rule.transform.localScale;
            p.rule.transform.localScale = new Vector3(ls.x * 96f / VanillaRuleHalf, ls.y, ls.z);

            // the subtitle follows the tab
            float textX = xMin + tabW;

            if (!string.IsNullOrEmpty(pg.subtitle))
            {
                var st = CloneText(p.body, page.transform, "Subtitle");
                st.richText = false;
                st.anchor = TextAnchor.MiddleLeft;
                st.lineSpacing = 1f;
                st.alignment = TextAlignment.Left;
                st.color = SubtitleColour;
                st.text = pg.subtitle;
                Place(st, textX + 4f, 39.64f);
            }
            if (!string.IsNullOrEmpty(pg.counter))
            {
                var cn = CloneText(p.body, page.transform, "Counter");
                cn.richText = false;
                cn.anchor = TextAnchor.MiddleRight;
                cn.alignment = TextAlignment.Right;
                cn.color = DimColour;
                cn.text = pg.counter;
                Place(cn, 94f, 39.64f);
            }
            var foot = CloneText(p.body, page.transform, "Footer");
            foot.richText = false;
            foot.anchor = TextAnchor.MiddleLeft;
            foot.alignment = TextAlignment.Left;
            foot.color = DimColour;
            foot.text = "Up / Down: skip to the previous / next topic";
            Place(foot, BodyLeft, FooterY);

            var lines = pg.body.Split('\n');
            for (int j = 0; j < lines.Length; j++)
            {
                var t = j == 0 ? p.body : CloneText(p.body, page.transform, "Line" + j);
                t.name = "Body" + j;
                t.richText = true;
                t.anchor = TextAnchor.MiddleLeft;
                t.alignment = TextAlignment.Left;
                t.lineSpacing = 1f;
                t.text = lines[j];
                Place(t, BodyLeft, BodyFirstY - j * LinePitch);
            }

            // the page's sprites draw with the GUI camera
            try
            {
                if (Singleton<SystemLevel>.HasInstance())
                    foreach (var e in page.GetComponentsInChildren<exSprite>(true)) e.renderCamera = SystemLevel.GetCameraGUI();
            }
            catch { }
            return page;
        }

        static MenuState MakeState(string name, GameObject page)
        {
            return new MenuState
            {
                m_name = name,
                m_turnOn = new List<GameObject>() { page },
                m_turnOff = new List<GameObject>(),
                m_animate = new List<MenuStateActionAnimate>(),
                m_actions = new List<MenuStateAction>(),
                m_nextState = string.Empty,
                m_backState = string.Empty,   // resolved below once Back's id is known
                m_transitionOnInput = true,
                m_backTransitionOnInput = true
            };
        }

        public static void Inject(MenuPause pause)
        {
            var sm = R.Get<MenuStateMachine>(pause, "m_tips");
            if (sm == null || sm.GetComponent<PauseTipsNav>() != null) return;
            if (TipRegistry.Topics.Count == 0) return;

            var container = sm.transform.Find("Tips");
            var states = sm.m_states;
            if (container == null || states == null || states.Count == 0)
            {
                FurtherCore.Log.LogWarning("Pause tips: no tips container");
                return;
            }
            var proto = FindTemplate(container);
            if (proto == null) { FurtherCore.Log.LogWarning("Pause tips: no vanilla page to copy"); return; }
            var clones = new List<GameObject>();
            GameObject hidden = null;

            try
            {
                int pauser = R.Get<int>(pause, "m_playerId");
                var built = Plan(pauser);
                hidden = UnityEngine.Object.Instantiate(proto.gameObject, container, false);
                hidden.name = "ModTipProto"; hidden.SetActive(false);
                if (Pick(hidden.transform, true) == null) throw new Exception("template parts missing");

                var front = new List<MenuState>(); var back = new List<MenuState>();
                var topicOf = new Dictionary<MenuState, int>();
                int n = 0;
                foreach (var bin in new[] { built.front, built.back })
                    foreach (var pg in bin)
                    {
                        var page = BuildPage(container, hidden.transform, pg, n);
                        page.SetActive(false);
                        clones.Add(page);
                        var st = MakeState("ModTip" + n, page);
                        topicOf[st] = pg.topic;
                        (bin == built.front ? front : back).Add(st);
                        n++;
                    }
                UnityEngine.Object.DestroyImmediate(hidden); hidden = null;
                if (clones.Count == 0) return;

                var stray = new List<GameObject>();
                foreach (var s in states)
                    if (s?.m_turnOn != null) foreach (var go in s.m_turnOn)
                        if (go != null && go.transform.parent == container && !stray.Contains(go)) stray.Add(go);

                foreach (var s in front.ConcatWith(back))
                {
                    s.m_turnOff.AddRange(stray);
                    foreach (var c in clones) if (c != s.m_turnOn[0]) s.m_turnOff.Add(c);
                }
                foreach (var s in states)
                {
                    if (s == null) continue;
                    if (s.m_turnOff == null) s.m_turnOff = new List<GameObject>();
                    s.m_turnOff.AddRange(clones);
                }

                int back_id = sm.GetStateId("Back");
                if (back_id < 0) back_id = states.Count;         // no Back state: append at the end
                if (front.Count > 0)
                {
                    var an = states[0];
                    front[0].m_backState = an.m_backState;
                    if (an.m_backState == "Back") an.m_backState = string.Empty;
                }
                states.InsertRange(back_id, back);
                states.InsertRange(0, front);

                foreach (var s in states)
                {
                    if (s == null) continue;
                    s.m_nextStateId = string.IsNullOrEmpty(s.m_nextState) ? -1 : sm.GetStateId(s.m_nextState);
                    s.m_backStateId = string.IsNullOrEmpty(s.m_backState) ? -1 : sm.GetStateId(s.m_backState);
                }

                int[] topicByState = new int[states.Count];
                for (int i = 0; i < states.Count; i++) topicByState[i] = states[i] != null && topicOf.TryGetValue(states[i], out var t) ? t : -1000 - i;

                sm.gameObject.AddComponent<PauseTipsNav>().Setup(sm, R.Get<int>(pause, "m_playerId"), topicByState);
                FurtherCore.Log.LogInfo("Pause tips: " + clones.Count + " mod pages (" + front.Count + " before the game's own, " + back.Count + " after)");
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError("Pause tips failed, the game's own tips are left as they were: " + e);
                if (hidden != null) UnityEngine.Object.DestroyImmediate(hidden);
                foreach (var cl in clones) if (cl != null) UnityEngine.Object.DestroyImmediate(cl);
                states.RemoveAll(s => s != null && s.m_name != null && s.m_name.StartsWith("ModTip", StringComparison.Ordinal));
                foreach (var s in states) if (s != null && s.m_turnOff != null) s.m_turnOff.RemoveAll(g => g == null);
            }
        }

        static IEnumerable<T> ConcatWith<T>(this List<T> first, List<T> second)
        {
            foreach (var x in first) yield return x;
            foreach (var x in second) yield return x;
        }
    }
}
