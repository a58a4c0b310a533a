/*
 * Builds the mod's two vault categories, FURTHER and SECRETS, and registers them with five secret
 * groups before handing off to VaultLines. FURTHER's pages come from the Pages iterator, which
 * walks the built gods, the two idol tiers, hero origins, non-default ghost forms, blobs with art,
 * and the remaining registry entries. SelfCheck then looks up each listed page again from its kind
 * and id, using the same id expressions Pages used, and reports any page whose name, text or art
 * does not match its source. Title and Join shape names and text the same way on both sides, so
 * the comparisons line up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using CrawlFurther.Content.Gods;
using CrawlFurther.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.UI;
using CrawlFurther.Util;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Library
{
    using Secrets = CrawlFurther.UI.Secrets;

    public static class FurtherVault
    {
        public const string Name = "Crawl: Further";

        public static void Register()
        {
            // FURTHER is added before SECRETS, and both static category fields are initialised
            // before this method can run.
            Vault.AddCategory(s_further);
            Vault.AddCategory(s_secrets);
            Secrets.AddGroup("Silver", "A silver secret", SlotTier.Silver);
            Secrets.AddGroup("Gold", "A gold secret", SlotTier.Gold);
            Secrets.AddGroup("Statues", "A statue secret", SlotTier.Gold);
            Secrets.AddGroup("Objects", "A hidden object", SlotTier.Gold);
            Secrets.AddGroup("Items", "A hidden item", SlotTier.Gold);
            VaultLines.Register();
        }

        /// <summary>
        /// An iterator, so nothing is built until the vault enumerates it. Each enumeration reads
        /// the god, hero, ghost, blob and registry lists as they stand at that moment.
        /// </summary>
        static IEnumerable<VaultPage> Pages()
        {
            foreach (string n in DeityFactory.BuiltNames)
            {
                Deity d = SystemDeity.GetDeity(n);
                // A god with no entry in ArtByName gets a null art and so a page without a
                // picture.
                DeityFactory.ArtByName.TryGetValue(n, out string art);
                yield return new VaultPage
                {
                    kind = "God", id = n, name = n, text = GodText(d), art = art
                };
            }
            // Idol ids are the enum names "Silver" and "Gold". SelfCheck maps "Gold" back to the
            // gold tier and treats any other id as silver.
            foreach (var t in new[] { SlotTier.Silver, SlotTier.Gold })
                yield return new VaultPage
                {
                    kind = "Idol", id = t.ToString(), name = Title(CustomGod.TierName(t)),
                    text = IdolText(t), art = IdolArt(t), unlock = Unlocks.IdFor("God", t)
                };
            foreach (var o in HeroClasses.All)
            {
                // The HeroWanderer portrait is skipped here and again in the registry loop, so it
                // never gets a page.
                if (o == null || o.portraitArt == "HeroWanderer") continue;
                string art = o.portraitArt;
                // The per-slot sheet is preferred when its JSON exists: art "A" becomes "A_P1"
                // only if "A_P1.json" is found. SelfCheck accepts a _P1 sheet only on Hero pages.
                if (!string.IsNullOrEmpty(art) && File.Exists(Art.SpriteSheets.PathOf(art + "_P1.json")))
                    art += "_P1";
                // The id falls back to the name when the origin has no id, and SelfCheck finds the
                // origin with the same `id ?? name` expression.
                yield return new VaultPage
                {
                    kind = "Hero", id = o.id ?? o.name, name = Title(o.name),
                    text = Join(o.summary, o.flavour), art = art, unlock = Unlocks.IdFor("Hero", o.tier)
                };
            }
            foreach (var f in GhostForms.All)
            {
                if (f == null || GhostForms.IsDefault(f)) continue;
                // The id is the portrait art, or the name when there is none, matching the lookup
                // in SelfCheck.
                yield return new VaultPage
                {
                    kind = "Ghost", id = f.portraitArt ?? f.name, name = Title(f.name),
                    text = Join(f.summary, f.flavour), art = f.portraitArt,
                    unlock = Unlocks.IdFor("Ghost", f.tier)
                };
            }
            foreach (var b in GhostBlobs.All)
            {
                // A blob without art gets no page at all.
                if (b == null || string.IsNullOrEmpty(b.art)) continue;
                var page = new VaultPage
                {
                    kind = "Blob", id = b.id, name = b.name,
                    text = BlobText(b), art = b.art, unlock = b.unlock
                };
                // A blob with no unlock id but a fits list is locked by a delegate that runs
                // later. It reads the current unlocks each time, and it opens once some fitting
                // form is open.
                if (b.unlock == null && b.fits != null)
                    page.locked = () => !AnyFormOpen(b);
                yield return page;
            }

            // Everything else this mod registers in the vault registry.
            foreach (VaultRegistry.Entry r in VaultRegistry.Entries)
            {
                // Entries without an id are skipped, and so is anything tied to GhostWisp, by id
                // or by sheet.
                if (r == null || string.IsNullOrEmpty(r.id)) continue;
                if (r.id == "GhostWisp" || r.iconSheet == "GhostWisp") continue;
                if (r.iconSheet == "HeroWanderer") continue;
                if (r.category == "Monsters")
                {
                    // A leading "Mod" is stripped before the lookup, so "ModImp" is checked as
                    // both "Imp" and "ModImp". A monster MonsterFactory built under either key
                    // gets no page here.
                    string bare = r.id.StartsWith("Mod", StringComparison.Ordinal) ? r.id.Substring(3) : r.id;
                    if (MonsterFactory.Built.ContainsKey(bare) || MonsterFactory.Built.ContainsKey(r.id))
                        continue;
                }
                // The kind is "Reg" plus the category, so "Monsters" gives "RegMonsters".
                // SelfCheck's last branch rebuilds the kind the same way to find the entry.
                yield return new VaultPage
                {
                    kind = "Reg" + r.category, id = r.id, name = r.name ?? r.id,
                    text = r.text, art = r.iconSheet
                };
            }
        }

        static string GodText(Deity d)
        {
            if (d == null) return string.Empty;
            // The main text is trimmed and a null becomes empty. SelfCheck trims m_text the same
            // way, so its prefix check matches.
            string t = (R.Get<string>(d, "m_text") ?? string.Empty).Trim();
            string f = R.Get<string>(d, "m_textFlavour");
            // Newlines inside the flavour turn into spaces, so the flavour sits on a single line
            // after the main text.
            if (!string.IsNullOrEmpty(f)) t += "\n" + f.Replace("\n", " ");
            return t;
        }

        static string IdolText(SlotTier t) =>
            "Your own god: take any god's perk, then pick " + CustomGod.Slots(t) +
            " starting monsters from every god's starters. Each one evolves along its own tree.";

        /// <summary>
        /// Returns the first base-tier form whose own blob is this one, compared by reference, and
        /// names it. When no base form owns the blob, the text says only silver and gold ghosts
        /// pick it.
        /// </summary>
        static string BlobText(GhostBlobDef b)
        {
            foreach (GhostFormDef f in GhostForms.All)
                if (f.tier == GhostFormTier.Base && GhostBlobs.Own(f) == b)
                    return b.summary + "\nThe " + Title(f.name) + "'s own. Silver and gold ghosts pick it too";
            return b.summary + "\nOnly silver and gold ghosts pick it";
        }

        /// <summary>A blob he can be: his own always, one of the others
        /// once he has the form they belong to.</summary>
        static bool AnyFormOpen(GhostBlobDef b)
        {
            // Returns true on the first form that fits the blob and is either base tier or has its
            // tier's ghost unlock. An empty form list gives false.
            foreach (GhostFormDef f in GhostForms.All)
                if (GhostBlobs.Fits(b, f) && (f.tier == GhostFormTier.Base ||
                                              Unlocks.IsUnlocked(Unlocks.IdFor("Ghost", f.tier))))
                    return true;
            return false;
        }

        static string IdolArt(SlotTier t) => t == SlotTier.Gold ? "DeityGoldIdol" : "DeitySilverIdol";

        static string Join(string summary, string flavour)
        {
            string t = summary ?? string.Empty;
            if (!string.IsNullOrEmpty(flavour)) t += "\n" + flavour.Replace("\n", " ");
            return t;
        }

        /// <summary>
        /// Lower-cases the whole string, then upper-cases the first letter of each space-separated
        /// word: "STONE golem" becomes "Stone Golem". Empty pieces from double spaces are kept, so
        /// the spacing survives. Null and empty are returned as they are.
        /// </summary>
        static string Title(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            string[] w = s.ToLowerInvariant().Split(' ');
            for (int i = 0; i < w.Length; i++)
                if (w[i].Length > 0)
                    w[i] = char.ToUpperInvariant(w[i][0]) + w[i].Substring(1);
            return string.Join(" ", w);
        }

        /// <summary>
        /// The summary takes the found and total counts: 3 and 40 give "3 / 40 entries found"
        /// followed by the blurb.
        /// </summary>
        static readonly VaultCategory s_further = new VaultCategory
        {
            label = "FURTHER",
            stamp = "VaultStampFurther",
            summary = (found, total) => found + " / " + total +
                " entries found\n\nThe gods, hero origins, ghost forms and blobs of Crawl: Further, each with its own page",
            pages = Pages,
            selfCheck = SelfCheck
        };

        // The pages must be the right pages (not a god's sheet moved to
        // another), say what their own thing does, and show their own
        // art.
        static void SelfCheck(System.Action<string> bad)
        {
            // Each pair holds a page as its key and that page's vault entry as its value. An empty
            // result is reported once, and the loop then does nothing.
            var pages = LibraryEntries.PagesOf(s_further);
            if (pages.Count == 0) bad("FURTHER has no entries");
            foreach (var sp in pages)
            {
                VaultPage page = sp.Key;
                var e = sp.Value;
                string where = "FURTHER " + page.kind + " " + page.id;
                if (!string.IsNullOrEmpty(page.art))
                {
                    // Only a hero's own page may show a per-slot _P1 sheet.
                    Match slot = Regex.Match(page.art, "_P([0-9])$");
                    if (slot.Success && !(page.kind == "Hero" && slot.Groups[1].Value == "1"))
                        bad(where + ": per-slot sheet " + page.art + " became a page");
                    if (page.art.StartsWith("Gear", StringComparison.Ordinal)) bad(where + ": gear sheet " + page.art + " became a page");
                }
                // The three values are fetched fresh from the page's source for each kind. If nm
                // stays null, the source lookup failed.
                string txt = null, nm = null, art = null;
                if (page.kind == "God")
                {
                    Deity d = SystemDeity.GetDeity(page.id);
                    txt = d != null ? (R.Get<string>(d, "m_text") ?? string.Empty).Trim() : null;
                    nm = page.id;
                    DeityFactory.ArtByName.TryGetValue(page.id, out art);
                }
                else if (page.kind == "Idol")
                {
                    int ti = page.id == "Gold" ? (int)SlotTier.Gold : (int)SlotTier.Silver;
                    nm = CustomGod.TierName((SlotTier)ti);
                    // Only the opening words are compared, because IdolText always starts with
                    // them.
                    txt = "Your own god";
                    art = IdolArt((SlotTier)ti);
                }
                else if (page.kind == "Hero")
                {
                    OriginDef o = HeroClasses.All.Find(x => x != null && (x.id ?? x.name) == page.id);
                    if (o != null) { txt = o.summary; nm = o.name; art = o.portraitArt; }
                }
                else if (page.kind == "Ghost")
                {
                    GhostFormDef f = GhostForms.All.Find(x => x != null && (x.portraitArt ?? x.name) == page.id);
                    if (f != null) { txt = f.summary; nm = f.name; art = f.portraitArt; }
                }
                else if (page.kind == "Blob")
                {
                    GhostBlobDef blob = GhostBlobs.Find(page.id);
                    if (blob != null) { txt = blob.summary; nm = blob.name; art = blob.art; }
                }
                else
                {
                    VaultRegistry.Entry r = VaultRegistry.Entries.Find(x => x != null && x.id == page.id &&
                        ("Reg" + x.category) == page.kind);
                    if (r != null) { txt = r.text; nm = r.name ?? r.id; art = r.iconSheet; }
                }
                // Without a source there is nothing to compare, so the remaining checks are
                // skipped for this page.
                if (nm == null) { bad(where + ": source not found"); continue; }
                // The entry's name passes if it matches the source name in either its Title form
                // or its raw form, ignoring case. A null entry name counts as empty.
                if (!string.Equals(e.m_name ?? "", Title(nm), StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(e.m_name ?? "", nm, StringComparison.OrdinalIgnoreCase))
                    bad(where + ": name '" + e.m_name + "' is not " + nm);
                // A prefix check, because god, hero and ghost pages append flavour after the
                // source text. An empty source text skips the check.
                if (!string.IsNullOrEmpty(txt) && !(page.text ?? "").StartsWith(txt, StringComparison.Ordinal))
                    bad(where + ": text is not its own ('" + page.text + "')");
                // The art passes as the source art itself or with _P1 appended. A null source art
                // skips the check.
                if (art != null && page.art != art && page.art != art + "_P1")
                    bad(where + ": picture " + page.art + " is not " + art);
            }
        }

        /// <summary>
        /// SECRETS gives no page source and no self-check, only the secrets flag and its summary.
        /// </summary>
        static readonly VaultCategory s_secrets = new VaultCategory
        {
            label = "SECRETS",
            stamp = "VaultStampSecrets",
            summary = (found, total) => found + " / " + total +
                " secrets found\n\nRiddles that point to the rarest finds in Crawl: Further",
            secrets = true
        };
    }
}
