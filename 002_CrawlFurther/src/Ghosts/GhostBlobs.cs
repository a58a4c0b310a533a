using System;
using System.Collections.Generic;
using CrawlFurther.UI;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    // A kind of blob a ghost can be: its monster, its cost, its name. Mods add
    // more with GhostBlobs.Register and a prefab closure.
    public class GhostBlobDef
    {
        public string id;
        public string name;
        public string summary;
        // The spawned monster.
        public Func<PlayerData, GameObject> prefab;
        // Sheet id the body's art comes from.
        public string art;
        // The challenge that earns it, or null: always open.
        public string unlock;
        // Whether this blob suits a body's shape; null for any.
        public Func<GhostFormDef, bool> fits;
        // How many bodies an adventurer costs.
        public int bodies = 1;
    }

    public static class GhostBlobs
    {
        public static readonly List<GhostBlobDef> All =
            new List<GhostBlobDef>();

        // The one every form can use; the default when a form has nothing
        // open of its own to offer.
        public static GhostBlobDef Regular;

        // The blob a ghost form owns, or null.
        public static Func<GhostFormDef, GhostBlobDef> OwnOf;

        // Per player, per form id: the id of the blob picked for it.
        public static readonly Dictionary<int, Dictionary<string, string>>
            Chosen = new Dictionary<int, Dictionary<string, string>>();

        public static void Register(GhostBlobDef def)
        {
            if (def == null || string.IsNullOrEmpty(def.id))
            {
                return;
            }
            int at = All.FindIndex(delegate(GhostBlobDef d)
            {
                return d.id == def.id;
            });
            if (at >= 0)
            {
                All[at] = def;
            }
            else
            {
                All.Add(def);
            }
        }

        public static GhostBlobDef Find(string id)
        {
            return string.IsNullOrEmpty(id) ? null : All.Find(
                delegate(GhostBlobDef d) { return d.id == id; });
        }

        // Whether def suits the form: the regular blob suits every form.
        public static bool Fits(GhostBlobDef def, GhostFormDef form)
        {
            if (def == null)
            {
                return false;
            }
            if (def == Regular)
            {
                return true;
            }
            try
            {
                return def.fits == null || def.fits(form);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsOpen(GhostBlobDef def)
        {
            return def != null && (def.unlock == null
                || Unlocks.IsUnlocked(def.unlock));
        }

        // The prefab to spawn for this player's body, or null if the blob has none.
        public static GameObject Prefab(GhostBlobDef def, PlayerData pd)
        {
            if (def == null || def.prefab == null)
            {
                return null;
            }
            try
            {
                return def.prefab(pd);
            }
            catch
            {
                return null;
            }
        }

        public static GhostBlobDef Own(GhostFormDef form)
        {
            try
            {
                return OwnOf != null && form != null ? OwnOf(form) : null;
            }
            catch
            {
                return null;
            }
        }

        // What a tier choice lets them be: the regular one first, then
        // whatever else suits their shape, open or still locked.
        public static List<GhostBlobDef> ChoicesFor(GhostFormDef form)
        {
            List<GhostBlobDef> choices = new List<GhostBlobDef>();
            if (Regular != null)
            {
                choices.Add(Regular);
            }
            foreach (GhostBlobDef d in All)
            {
                if (d != Regular && Fits(d, form))
                {
                    choices.Add(d);
                }
            }
            return choices;
        }

        // What a form that's not chosen yet is: its own blob when it's open
        // and fits, the regular one otherwise.
        public static GhostBlobDef DefaultFor(GhostFormDef form)
        {
            GhostBlobDef own = Own(form);
            return own != null && IsOpen(own) && Fits(own, form)
                ? own : Regular;
        }

        // The blob id a player is holding for this form, whether owned or not.
        // Null is "still on the default".
        public static string PickOf(int playerId, GhostFormDef form)
        {
            Dictionary<string, string> mine;
            string id;
            return form != null && Chosen.TryGetValue(playerId, out mine)
                && mine.TryGetValue(form.id ?? "", out id)
                    ? id : null;
        }

        // Hold a blob for this player in this form; a pick that's just the
        // default is letting go.
        public static void SetPick(int playerId, GhostFormDef form,
            GhostBlobDef def)
        {
            if (form == null)
            {
                return;
            }
            Dictionary<string, string> mine;
            if (!Chosen.TryGetValue(playerId, out mine))
            {
                Chosen[playerId] = mine = new Dictionary<string, string>();
            }
            if (def == null || def == DefaultFor(form))
            {
                mine.Remove(form.id ?? "");
            }
            else
            {
                mine[form.id ?? ""] = def.id;
            }
        }

        public static Dictionary<string, string> PicksOf(int playerId)
        {
            Dictionary<string, string> mine;
            return Chosen.TryGetValue(playerId, out mine)
                ? new Dictionary<string, string>(mine)
                : new Dictionary<string, string>();
        }

        public static void RestorePicks(int playerId,
            Dictionary<string, string> picks)
        {
            Chosen[playerId] = picks != null
                ? new Dictionary<string, string>(picks)
                : new Dictionary<string, string>();
        }

        // The blob this player's adventurer wears in this form: their pick
        // when it fits and is open, the form's default otherwise. Bots go by
        // the default.
        public static GhostBlobDef ChoiceFor(PlayerData pd,
            GhostFormDef form)
        {
            if (pd != null && !pd.IsBot)
            {
                GhostBlobDef choice = Find(PickOf(pd.Id, form));
                if (choice != null && Fits(choice, form) && IsOpen(choice))
                {
                    return choice;
                }
            }
            return DefaultFor(form);
        }

        public static GhostBlobDef ChoiceOf(PlayerData pd)
        {
            return ChoiceFor(pd, GhostForms.FormOf != null
                ? GhostForms.FormOf(pd) : null);
        }

        // What to spawn for this body: its chosen blob's prefab, the
        // fallback when that gives none.
        public static GameObject PrefabOf(PlayerData pd,
            GameObject fallback)
        {
            return Prefab(ChoiceOf(pd), pd) ?? fallback;
        }

        // How many bodies an adventurer of this player costs.
        public static int BodiesOf(PlayerData pd)
        {
            GhostBlobDef def = ChoiceOf(pd);
            return def == null ? 1 : Math.Max(1, def.bodies);
        }

        // Sanity check: a blob must be pickable and shown well.
        public static void SelfCheck(Action<string> bad)
        {
            if (All.Count > 0
                && (Regular == null || !All.Contains(Regular)))
            {
                bad("ghost blobs: no regular blob registered");
            }
            if (Regular != null
                && (Regular.unlock != null || Regular.bodies != 1))
            {
                bad("ghost blobs: the regular blob must be open "
                    + "and cost one body");
            }
            HashSet<string> seen = new HashSet<string>();
            foreach (GhostBlobDef d in All)
            {
                if (!seen.Add(d.id))
                {
                    bad("ghost blob " + d.id + " registered twice");
                }
                if (d.prefab == null)
                {
                    bad("ghost blob " + d.id + " has no monster");
                }
                if (d.bodies < 1)
                {
                    bad("ghost blob " + d.id + " costs " + d.bodies
                        + " bodies");
                }
                if (d.unlock != null && Unlocks.Find(d.unlock) == null)
                {
                    bad("ghost blob " + d.id + ": no challenge " + d.unlock);
                }
                if (string.IsNullOrEmpty(d.name)
                    || string.IsNullOrEmpty(d.summary))
                {
                    bad("ghost blob " + d.id + " has no name or summary");
                }
                string joined = d.name + d.summary;
                for (int c = 0; c < joined.Length; c++)
                {
                    char ch = joined[c];
                    if ("%{|}~[]#".IndexOf(ch) >= 0 || char.IsDigit(ch))
                    {
                        bad("ghost blob " + d.id + " text uses '" + ch + "'");
                    }
                }
            }
            foreach (GhostFormDef f in GhostForms.All)
            {
                GhostBlobDef own = Own(f);
                if (own != null && !Fits(own, f))
                {
                    bad("ghost form " + f.id + ": its own blob " + own.id
                        + " does not fit it");
                }
            }
        }
    }
}
