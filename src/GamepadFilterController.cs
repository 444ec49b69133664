/*
 * Harmony patches hook the game's object database copy, item tooltips, crafting window and recipe
 * learning, and hand each hook to static helpers on ModOriginPlugin. A small component marks
 * recipe row titles as new and can later put their plain text back. The crafting window patches
 * run around the inventory update, gamepad recipe input, recipe list building, recipe selection,
 * showing and hiding, so the plugin can build, drive and reset its filter UI. Known recipes are
 * snapshotted before the player's list refreshes, and that snapshot is handed to the plugin
 * afterwards.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ObteZo.ModOrigin
{
    /// <summary>
    /// Remembers which title component it wrote to and the unprefixed text, so RemoveStarFromText
    /// can restore that text later.
    /// </summary>
    internal sealed class RecipeRowNewMarker : MonoBehaviour
    {
        private TMPro.TMP_Text tmpName;
        private UnityEngine.UI.Text legacyName;
        private string unmarkedText;

        internal void Show(TMPro.TMP_Text titleTmp, UnityEngine.UI.Text titleLegacy, string key, bool isNew, string originalText)
        {
            tmpName = titleTmp;
            legacyName = titleLegacy;
            unmarkedText = originalText;

            // The second argument tells WithNewPrefix whether a TextMeshPro title is present.
            string text = isNew
                ? ModOriginPlugin.WithNewPrefix(originalText, titleTmp != null)
                : originalText;

            // When both title components are set, only the TextMeshPro one is written. Text is
            // assigned only when it differs, which avoids redundant writes.
            if (tmpName != null && tmpName.text != text)
            {
                tmpName.text = text;
            }
            else if (tmpName == null && legacyName != null && legacyName.text != text)
            {
                legacyName.text = text;
            }
        }

        internal void RemoveStarFromText()
        {
            // If the stored text is null or empty, nothing is restored and any prefix stays on the
            // title.
            if (tmpName != null && !string.IsNullOrEmpty(unmarkedText))
            {
                tmpName.text = unmarkedText;
            }
            else if (legacyName != null && !string.IsNullOrEmpty(unmarkedText))
            {
                legacyName.text = unmarkedText;
            }
        }
    }

    /// <summary>
    /// Runs first among prefixes on CopyOtherDB, so the other database's items are captured before
    /// later prefixes see the copy.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    [HarmonyPriority(Priority.First)]
    internal static class VanillaCatalogPatch
    {
        private static void Prefix(ObjectDB other)
        {
            ModOriginPlugin.CaptureVanillaItems(other);
        }
    }

    [HarmonyPatch]
    internal static class ItemTooltipPatch
    {
        /// <summary>
        /// Selects every GetTooltip overload, instance or static, that returns string and takes at
        /// least one ItemData parameter.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (var method in typeof(ItemDrop.ItemData)
                .GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name != "GetTooltip" || method.ReturnType != typeof(string))
                {
                    continue;
                }

                foreach (var parameter in method.GetParameters())
                {
                    if (parameter.ParameterType == typeof(ItemDrop.ItemData))
                    {
                        yield return method;
                        // Stops after the first ItemData parameter, so an overload with two such
                        // parameters is yielded only once.
                        break;
                    }
                }
            }
        }

        private static void Postfix(object[] __args, ref string __result)
        {
            if (__args == null || string.IsNullOrEmpty(__result))
            {
                return;
            }

            // Skips tooltips that already carry a source line, so the text is never appended
            // twice.
            if (__result.Contains("Source Mod:") || __result.Contains("Source:"))
            {
                return;
            }

            ItemDrop.ItemData item = null;
            // Uses the first argument that is an ItemData, whatever its position among the
            // arguments.
            foreach (var argument in __args)
            {
                item = argument as ItemDrop.ItemData;
                if (item != null)
                {
                    break;
                }
            }

            if (item == null)
            {
                return;
            }

            string source = ModOriginPlugin.SourceForItem(item);
            // Adds the coloured label on a new line after the existing tooltip text.
            __result += "\n<color=#A3CE3C>Source:</color> " + source;
        }
    }

    /// <summary>
    /// Runs before other prefixes, so the filter's cancel input is dealt with before the inventory
    /// update sees it.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Update")]
    [HarmonyPriority(Priority.First)]
    internal static class FilterGamepadCancelPatch
    {
        private static void Prefix(InventoryGui __instance)
        {
            ModOriginPlugin.ConsumeFilterCancelBeforeInventoryUpdate(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show), new Type[] { typeof(Container), typeof(int) })]
    internal static class NewStationGamepadFocusPatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            ModOriginPlugin.OnCraftingWindowShown(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeGamepadInput")]
    internal static class FilterGamepadNavigationPatch
    {
        /// <summary>
        /// When the helper returns false, Harmony skips the game's own recipe gamepad input for
        /// that frame.
        /// </summary>
        private static bool Prefix(InventoryGui __instance)
        {
            return ModOriginPlugin.HandleRecipeGamepadInput(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
    internal static class RecipeListPatch
    {
        private static void Prefix(InventoryGui __instance, ref List<Recipe> recipes)
        {
            // Outside station crafting the filter UI is torn down if it was built, and the recipe
            // list is left unchanged.
            if (!ModOriginPlugin.IsStationCrafting())
            {
                if (ModOriginPlugin.UiReady)
                {
                    ModOriginPlugin.ResetUi();
                }

                return;
            }

            ModOriginPlugin.EnsureUi(__instance);
            // The list is passed by ref, so the helper may change which recipes the game lays out.
            ModOriginPlugin.UpdateRecipes(ref recipes);
        }

        private static void Postfix(InventoryGui __instance, List<Recipe> recipes)
        {
            // Rows are sorted first, then decorated, working on the rows the game has just built.
            ModOriginPlugin.SortActualRecipeRows(__instance);
            ModOriginPlugin.DecorateRecipeRows(__instance, recipes);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "SetRecipe", new Type[] { typeof(int), typeof(bool) })]
    internal static class GameRecipeSelectionPatch
    {
        // __0 is the first argument of SetRecipe, the int index.
        private static void Postfix(InventoryGui __instance, int __0)
        {
            ModOriginPlugin.OnGameRecipeSelected(__instance, __0);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Hide")]
    internal static class InventoryHidePatch
    {
        private static void Postfix()
        {
            // The crafting session ends before the filter selections are cleared.
            ModOriginPlugin.EndCraftingMenuSession();
            ModOriginPlugin.ResetFilterSelections();
        }
    }

    [HarmonyPatch(typeof(Player), "UpdateKnownRecipesList")]
    internal static class KnownRecipesChangedPatch
    {
        private static void Prefix(Player __instance, out HashSet<string> __state)
        {
            // Harmony passes __state from this prefix to the postfix, so the snapshot reflects the
            // recipes known before the refresh.
            __state = ModOriginPlugin.SnapshotKnownRecipes(__instance);
        }

        private static void Postfix(Player __instance, HashSet<string> __state)
        {
            ModOriginPlugin.TrackRecipeDiscovery(__instance, __state);
        }
    }
}
