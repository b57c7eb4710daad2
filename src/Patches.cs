/*
 * Hooks the game's UI, crafting, building, quest, input and save methods with Harmony and forwards
 * each event to the Plugin. Hover postfixes record the widget under the cursor in static Plugin
 * fields, and clear a field only when the same instance reports leaving. Craft, build, quest and
 * answer events are passed to Plugin.Instance handlers. Apply patches each target on its own, so a
 * missing method only logs a warning. Back and close handlers in the game's assemblies get a
 * prefix that suppresses them while the plugin's add chord is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace GK2ShoppingList
{
    internal static class Patches
    {
        /// <summary>
        /// Harmony prefix on back and close handlers, where returning false skips the game's
        /// method. A false __runOriginal means an earlier prefix already skipped it, so that skip
        /// is kept. Windows that Plugin.IsForeignWindow flags always run; any other window is
        /// blocked only while Plugin.Instance reports the add chord as active.
        /// </summary>
        private static bool BackPrefix(object __instance, bool __runOriginal)
        {
            if (!__runOriginal) return false;
            if (Plugin.IsForeignWindow(__instance))
            {
                // Logged once per type name, and only for types outside the plugin's own assembly.
                if (Diag.On && __instance.GetType().Assembly != typeof(Plugin).Assembly)
                    Diag.Once("back-skip:" + __instance.GetType().FullName, "Back guard skipped a non-game window: " + __instance.GetType().FullName + " (" + __instance.GetType().Assembly.GetName().Name + ")");
                return true;
            }
            return !(Plugin.Instance != null && Plugin.Instance.AddChordActive());
        }

        /// <summary>
        /// Patches every parameterless instance method named OnPressedBack, OnBackPressed or Close
        /// that is declared anywhere in the base chain of any game type. The done set keeps a base
        /// method shared by many derived types from being patched twice. A method is added before
        /// its Patch call, so the logged count includes methods whose patch threw.
        /// </summary>
        private static void BlockBackOnAddChord(Harmony h)
        {
            var pre = new HarmonyMethod(typeof(Patches), "BackPrefix");
            var gameAsm = typeof(UICraftWindow).Assembly;
            var coreAsm = typeof(LazyInput).Assembly;
            var done = new HashSet<MethodBase>();
            Type[] types;
            // When some types fail to load, GetTypes throws, and the exception's Types array holds
            // the loaded types with nulls in place of the failures.
            try { types = gameAsm.GetTypes(); }
            catch (ReflectionTypeLoadException rtle) { types = rtle.Types.Where(t => t != null).ToArray(); }
            foreach (var host in types)
            {
                for (var c = host; c != null && c != typeof(object); c = c.BaseType)
                {
                    // Stop at open generics and at types outside the game and its core library
                    if (c.ContainsGenericParameters) break;
                    if (c.Assembly != gameAsm && c.Assembly != coreAsm) break;
                    foreach (var name in new[] { "OnPressedBack", "OnBackPressed", "Close" })
                    {
                        // DeclaredOnly makes each level of the chain be checked on its own, and
                        // Type.EmptyTypes picks only the overload without parameters.
                        var m = c.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        // Abstract methods have no body to patch, and Add returning false means
                        // the method was already handled through another derived type.
                        if (m == null || m.IsAbstract || !done.Add(m)) continue;
                        try { h.Patch(m, prefix: pre); }
                        catch (Exception ex) { Plugin.Log.LogWarning("Back patch " + c.Name + "." + name + ": " + ex.Message); }
                    }
                }
            }
            Plugin.Log.LogInfo("Back handlers guarded: " + done.Count);
        }

        /// <summary>
        /// Runs before the game opens the character window, so the plugin's window is closed first.
        /// Exceptions are swallowed so the game's window still opens.
        /// </summary>
        public static bool CharWindowPre(bool __runOriginal)
        {
            if (!__runOriginal) return false;
            try { if (Plugin.Instance != null) Plugin.Instance.CloseForInventoryKey(); } catch { }
            return true;
        }

        /// <summary>
        /// Call once with the plugin's Harmony instance. Each hook is applied separately, and a
        /// failure is logged without stopping the rest.
        /// </summary>
        public static void Apply(Harmony h)
        {
            try
            {
                var m = AccessTools.Method(typeof(PlayerInputHandler), "OpenCharacterWindow");
                if (m != null)
                    h.Patch(m, prefix: new HarmonyMethod(typeof(Patches), "CharWindowPre"));
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Inventory key patch: " + ex.Message); }
            // Hover begin/end per widget type
            Post(h, typeof(UIBuildingWidget), "OnOver", "BuildOver");
            Post(h, typeof(UIBuildingWidget), "OnOut", "BuildOut");
            Post(h, typeof(UITownBuildingWidget), "OnOver", "TownOver");
            Post(h, typeof(UITownBuildingWidget), "OnOut", "TownOut");
            Post(h, typeof(LinkedEntityWidget), "OnOver", "LinkedOver");
            Post(h, typeof(LinkedEntityWidget), "OnOut", "LinkedOut");
            Post(h, typeof(UIItemCell), "OnOver", "CellOver");
            Post(h, typeof(UIItemCell), "OnOut", "CellOut");
            Post(h, typeof(QuestTreeElementWidget), "OnSelect", "QuestNodeOver");
            Post(h, typeof(QuestTreeElementWidget), "OnDeselect", "QuestNodeOut");
            // Cursor across quest answers
            Post(h, typeof(UIMultiAnswerOption), "OnItemOver", "AnswerOver");
            Post(h, typeof(UIMultiAnswerOption), "OnItemOut", "AnswerOut");
            Post(h, typeof(UIMultiAnswer), "OnAnswerSelect", "AnswerChosen");
            // In recipe book hover the cell is inside an inherited base class (UIBaseCraftWidget OnOver/OnOut)
            for (Type wt = typeof(UICraftWidget).BaseType; wt != null && wt != typeof(object); wt = wt.BaseType)
            {
                if (wt.Name.StartsWith("UIBaseCraftWidget"))
                {
                    Post(h, wt, "OnOver", "CraftWidgetOver");
                    Post(h, wt, "OnOut", "CraftWidgetOut");
                }
            }
            // Craft start
            Post(h, typeof(UICraftWindow), "OnCraftStartPressed", "CraftStarted");
            Post(h, typeof(UITownBuildingWindow), "OnBuildPressed", "TownBuildPressed");
            Post(h, typeof(WgoData), "OnCraftEnd", "CraftEnded");
            // Crafts started from interaction handlers, without a window
            Post(h, typeof(CraftInteractionHandler), "FormCraftElementAndStartCraft", "CraftStarted");
            Post(h, typeof(PanicReductionMachineInteractionHandler), "FormCraftElementAndStartCraft", "CraftStarted");
            // Completion and cancellation both close the quest
            Post(h, typeof(QuestData), "Complete", "QuestClosed");
            Post(h, typeof(QuestData), "Cancel", "QuestClosed");
            // Build place and cancel
            var bp = AccessTools.Method(typeof(BuildPointer), "TryBuildActionInput");
            if (bp != null)
                h.Patch(bp, prefix: new HarmonyMethod(typeof(Patches), "BuildPre"),
                           postfix: new HarmonyMethod(typeof(Patches), "BuildPost"));
            else Plugin.Log.LogWarning("BuildPointer.TryBuildActionInput not found");
            // Script buildings are placed from BuildManager's build window
            try
            {
                // The first method in BuildManager's nested types whose name contains both
                // fragments is used.
                MethodInfo script = null;
                foreach (var nt in typeof(BuildManager).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                {
                    foreach (var mm in nt.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                        if (mm.Name.Contains("OpenBuildingWindow") && mm.Name.Contains("OnBuildPressed")) { script = mm; break; }
                    if (script != null) break;
                }
                if (script != null)
                    h.Patch(script, postfix: new HarmonyMethod(typeof(Patches), "ScriptBuildPressed"));
                else
                    Plugin.Log.LogWarning("BuildManager's build press handler not found: script buildings (church choir) stay on the list");
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Script build hook: " + ex.Message); }
            // Read gamepad input after the game's input update
            try
            {
                // The postfix lets Pad see each frame's input after the game's own update has run.
                var upd = AccessTools.Method(typeof(LazyInput), "Update");
                if (upd != null)
                    h.Patch(upd, postfix: new HarmonyMethod(typeof(Patches), "InputUpdated"));
                else Plugin.Log.LogWarning("LazyInput.Update not found: the gamepad cannot be taken from the game");
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Input patch: " + ex.Message); }
            Post(h, typeof(MainGame), "StartNewGame", "NewGameStarted");
            // When a save slot is deleted, its list data is stale: remove it
            try
            {
                // The postfix receives Remove's result and slot argument, so SlotRemoved can tell
                // whether the deletion went through.
                var rm = AccessTools.Method(typeof(SaveSystem), "Remove");
                if (rm != null)
                    h.Patch(rm, postfix: new HarmonyMethod(typeof(Patches), "SlotRemoved"));
                else Plugin.Log.LogWarning("SaveSystem.Remove not found");
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Save delete patch: " + ex.Message); }
            BlockBackOnAddChord(h);
        }

        /// <summary>
        /// Postfixes a method found by name through AccessTools with the Patches method named by
        /// patch. A missing target or a failed patch is logged and returns, so Apply continues with
        /// the next hook.
        /// </summary>
        private static void Post(Harmony h, Type t, string method, string patch)
        {
            try
            {
                var m = AccessTools.Method(t, method);
                if (m == null) { Plugin.Log.LogWarning("Not found: " + t.Name + "." + method); return; }
                h.Patch(m, postfix: new HarmonyMethod(typeof(Patches), patch));
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Patch " + t.Name + "." + method + ": " + ex.Message); }
        }

        private static void InputUpdated(LazyInput __instance)
        {
            Pad.Intercept(__instance);
        }

        /// <summary>
        /// Only sets Plugin.NewGamePending and logs.
        /// </summary>
        private static void NewGameStarted()
        {
            Plugin.NewGamePending = true;
            Plugin.Log.LogInfo("New game started");
        }

        // After a save is deleted its data is stale: forget it unless another save (or a backup of it) still uses it
        private static void SlotRemoved(bool __result, SaveSlotData slotData)
        {
            try
            {
                if (!__result || slotData == null || string.IsNullOrEmpty(slotData.slotName)) return;
                var baseName = StripBackup(slotData.slotName);
                var rest = SaveSystem.SaveSlotDataList;
                if (rest != null)
                    foreach (var s in rest)
                        if (s != null && s.slotName != slotData.slotName && StripBackup(s.slotName) == baseName)
                            return; // another save still uses it
                Plugin.ForgetSlot(baseName);
            }
            catch { }
        }

        /// <summary>
        /// Removes a trailing "_backup_" plus digits: "slot1_backup_12" becomes "slot1", while
        /// "slot1_backup_x" is unchanged. A null or empty name is returned as is.
        /// </summary>
        private static string StripBackup(string name)
        {
            return string.IsNullOrEmpty(name) ? name : Regex.Replace(name, @"_backup_\d+$", "");
        }
        private static void BuildOver(object __instance)
        {
            Plugin.HoveredBuild = __instance;
        }
        /// <summary>
        /// Clears the field only if it still holds this instance, so a late Out from one widget
        /// cannot wipe a newer Over from another. The other Out handlers follow the same rule.
        /// </summary>
        private static void BuildOut(object __instance)
        {
            if (Plugin.HoveredBuild == __instance) Plugin.HoveredBuild = null;
        }
        private static void QuestNodeOver(object __instance)
        {
            Plugin.HoveredQuestNode = __instance;
        }
        private static void QuestNodeOut(object __instance)
        {
            if (Plugin.HoveredQuestNode == __instance) Plugin.HoveredQuestNode = null;
        }
        private static void AnswerOver(object __instance)
        {
            Plugin.HoveredAnswer = __instance;
        }
        private static void AnswerOut(object __instance)
        {
            if (Plugin.HoveredAnswer == __instance) Plugin.HoveredAnswer = null;
        }
        /// <summary>
        /// Exceptions are swallowed so a plugin error never breaks the game's answer handling.
        /// </summary>
        private static void AnswerChosen(string answerId)
        {
            try { if (Plugin.Instance != null) Plugin.Instance.OnAnswerChosen(answerId); } catch { }
        }
        private static void QuestClosed(QuestData __instance)
        {
            try { if (__instance != null && Plugin.Instance != null) Plugin.Instance.OnQuestClosed(__instance.id); } catch { }
        }
        private static void TownOver(object __instance)
        {
            Plugin.HoveredTownBuilding = __instance;
        }
        private static void LinkedOver(object __instance)
        {
            Plugin.HoveredLinked = __instance;
        }
        private static void LinkedOut(object __instance)
        {
            if (Plugin.HoveredLinked == __instance) Plugin.HoveredLinked = null;
        }
        private static void TownOut(object __instance)
        {
            if (Plugin.HoveredTownBuilding == __instance) Plugin.HoveredTownBuilding = null;
        }
        private static void CraftWidgetOver(object __instance)
        {
            Plugin.HoveredCraftWidget = __instance;
        }
        private static void CraftWidgetOut(object __instance)
        {
            if (Plugin.HoveredCraftWidget == __instance) Plugin.HoveredCraftWidget = null;
        }
        /// <summary>
        /// GetComponentInParent also checks the cell's own object. Cells outside a craft preview
        /// leave the recorded cell unchanged.
        /// </summary>
        private static void CellOver(UIItemCell __instance)
        {
            var cell = __instance != null ? __instance.GetComponentInParent<UICraftPreviewItemCell>() : null;
            if (cell != null) Plugin.HoveredCraftCell = cell;
        }
        private static void CellOut(UIItemCell __instance)
        {
            var cell = __instance != null ? __instance.GetComponentInParent<UICraftPreviewItemCell>() : null;
            if (cell != null && Plugin.HoveredCraftCell == cell) Plugin.HoveredCraftCell = null;
        }
        /// <summary>
        /// Uses the first CraftDef argument, and the last argument as the count if it is an int,
        /// raised to at least 1. A last argument of 0 or -2 gives 1, 5 gives 5, and no int gives 1.
        /// Without a CraftDef nothing is reported, and errors go to the throttled log.
        /// </summary>
        private static void CraftStarted(object[] __args)
        {
            try
            {
                var def = __args.OfType<CraftDef>().FirstOrDefault();
                var count = 1;
                if (__args.Length > 0 && __args[__args.Length - 1] is int i) count = Math.Max(1, i);
                if (def != null) Plugin.Instance.OnCraftStarted(def.id, count);
            }
            catch (Exception ex) { Plugin.LogThrottled("CraftStarted: " + ex.Message); }
        }
        /// <summary>
        /// __0 binds the patched method's first argument by position rather than by name.
        /// </summary>
        private static void CraftEnded(CraftElementBase __0)
        {
            try
            {
                if (__0 != null && Plugin.Instance != null) Plugin.Instance.OnCraftEnded(__0.CraftId);
            }
            catch (Exception ex) { Plugin.LogThrottled("CraftEnded: " + ex.Message); }
        }
        /// <summary>
        /// Harmony binds buildData by parameter name, so it must match the name in OnBuildPressed.
        /// </summary>
        private static void TownBuildPressed(TownBuildingDef buildData)
        {
            try
            {
                if (buildData != null) Plugin.Instance.OnTownBuilt(buildData.id);
            }
            catch (Exception ex) { Plugin.LogThrottled("TownBuildPressed: " + ex.Message); }
        }

        // A script building is placed from BuildManager's build window, not through the build pointer
        private static void ScriptBuildPressed(BuildData buildData)
        {
            try
            {
                if (buildData == null || buildData.BuildingMode != BuildingDef.BuildingMode.Script) return;
                var def = buildData.Definition;
                string wgoId = !string.IsNullOrEmpty(buildData.WgoId) ? buildData.WgoId : def != null ? def.wgoId : null;
                Plugin.Instance.OnBuilt(wgoId ?? "", def != null ? def.id : null);
            }
            catch (Exception ex) { Plugin.LogThrottled("ScriptBuildPressed: " + ex.Message); }
        }

        // Build place and cancel: PointerObject is a BuildPointerObject when placing.
        // So we remember the object and definition ids before the action
        private static void BuildPre(BuildPointer __instance, out string __state)
        {
            __state = null;
            try
            {
                var obj = __instance.PointerObject as BuildPointerObject;
                var data = obj != null ? obj.BuildData : null;
                if (data == null) return;
                var def = data.Definition;
                var wgoId = !string.IsNullOrEmpty(data.WgoId) ? data.WgoId : def != null ? def.wgoId : null;
                __state = wgoId + "|" + (def != null ? def.id : "");
            }
            catch { }
        }
        /// <summary>
        /// Splits the prefix's state back into the object id and definition id; the second part is
        /// "" when no definition was found.
        /// </summary>
        private static void BuildPost(bool __result, string __state)
        {
            if (!__result || string.IsNullOrEmpty(__state)) return;
            var p = __state.Split('|');
            Plugin.Instance.OnBuilt(p[0], p.Length > 1 ? p[1] : null);
        }
    }
}
