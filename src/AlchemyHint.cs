using System;
using System.Collections.Generic;
using HarmonyLib;

namespace GK2ShoppingList
{
    /// Tells a needed alchemy ingredient apart from other items, and names the learned
    /// mixes it is used in.
    internal static class AlchemyHint
    {
        private static HashSet<string>  _formulas;   // alchemy formula ids
        private static Dictionary<string, List<AlchemyMixSourceDef>> _mixes;  // formula id -> the mix sources that use it

        /// Once: the tables do not change while the game is running.
        private static void Index()
        {
            // The index is built once and kept until Reset clears it.
            if (_formulas != null) return;
            HashSet<string> formulas = new HashSet<string>();
            Dictionary<string, List<AlchemyMixSourceDef>> mixes = new Dictionary<string, List<AlchemyMixSourceDef>>();
            try
            {
                GameBalance g = GameBalance.Me;
                if (g != null && g.alchemyFormulaDefs != null)
                    foreach (AlchemyFormulaDef f in g.alchemyFormulaDefs)
                        if (f != null && !string.IsNullOrEmpty(f.id)) formulas.Add(f.id);
                if (g != null && g.alchemyMixSourceDefs != null)
                    foreach (AlchemyMixSourceDef m in g.alchemyMixSourceDefs)
                        if (m != null && !string.IsNullOrEmpty(m.formulaId) && !string.IsNullOrEmpty(m.mixId))
                        {
                            List<AlchemyMixSourceDef> l;
                            if (!mixes.TryGetValue(m.formulaId, out l)) mixes[m.formulaId] = l = new List<AlchemyMixSourceDef>();
                            l.Add(m);
                        }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Alchemy index failed: " + e.Message); }
            // Both tables are set even after a failure, so Index does not run again; a failed
            // build leaves them partly filled or empty.
            _formulas = formulas; _mixes = mixes;
        }
        /// New game: the next one's tables are built fresh.
        public static void Reset() { _formulas = null; _mixes = null; }

        /// The mixes the player has learned (KnowledgeSystem.knownMixCrafts).
        private static HashSet<string> KnownMixes()
        {
            HashSet<string> known = new HashSet<string>();
            try
            {
                KnowledgeSystem ks = MainGame.Instance.GameSave.knowledgeSystem;
                // The field is read by name through Harmony's Traverse, since it is not reached
                // directly; a missing or renamed field leaves the set empty.
                System.Collections.Generic.List<string> list = ks == null ? null
                    : Traverse.Create(ks).Field("knownMixCrafts").GetValue<System.Collections.Generic.List<string>>();
                if (list != null)
                    foreach (string m in list)
                        if (!string.IsNullOrEmpty(m)) known.Add(m);
            }
            catch { }
            return known;
        }

        /// <summary>The line for an ingredient, or <c>null</c> when there is none to give: not an
        /// ingredient, or the game is not ready.</summary>
        /// <param name="itemId">The item.</param>
        /// <param name="isGroup">Group need — it names no single ingredient.</param>
        public static string For(string itemId, bool isGroup)
        {
            if (isGroup || string.IsNullOrEmpty(itemId)) return null;
            try
            {
                Index();
                // Only alchemy formula ids get a hint; every other item gives null.
                if (!_formulas.Contains(itemId)) return null;

                // Read again on every call, so mixes learned during play show at once.
                HashSet<string> known = KnownMixes();
                List<string> uses = new List<string>();
                // Only the mixes already learned.
                if (known.Count > 0)
                {
                    List<AlchemyMixSourceDef> of;
                    if (_mixes.TryGetValue(itemId, out of))
                        foreach (AlchemyMixSourceDef m in of)
                        {
                            if (!known.Contains(m.mixId)) continue;
                            // Ingredient names are sorted ordinally, so the same mix gives the
                            // same line whichever slot each ingredient is in, and duplicates
                            // collapse below.
                            string[] others = System.Linq.Enumerable.ToArray(
                                System.Linq.Enumerable.OrderBy(
                                    System.Linq.Enumerable.Select(
                                        System.Linq.Enumerable.Where(new[] { m.ingredient1, m.ingredient2, m.ingredient3 },
                                            delegate(string i) { return !string.IsNullOrEmpty(i); }),
                                        delegate(string i) { return GameApi.ItemName(i, GameApi.ItemDef(i) == null); }),
                                    delegate(string n) { return n; }, StringComparer.Ordinal));
                            if (others.Length == 0) continue;      // a mix entry with no named ingredients
                            string line = string.Join(" + ", others);
                            if (!uses.Contains(line)) uses.Add(line);
                        }
                }
                // A known ingredient with no learned mix using it still gets the generic alchemy
                // line rather than null.
                if (uses.Count == 0) return L10n.T("AlchemyMix");
                // At most two mixes are shown; a third or more adds "…".
                string used = string.Join("; ", System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Take(uses, 2))) + (uses.Count > 2 ? "…" : "");
                return L10n.F("AlchemyFrom", used);
            }
            catch (Exception e) { Plugin.LogThrottled("Alchemy hint: " + e.Message); return null; }
        }
    }
}
