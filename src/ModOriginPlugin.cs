/*
 * Sorts crafting recipes into Vanilla, whose item name was in the first item list captured, and
 * Modded, filters the crafting list by a chosen source, lists Vanilla rows first, and stars
 * recipes learnt since a known-recipe snapshot until each is selected. All state is static and
 * shared by every call: captured names, starred keys, sources on offer, current filter, filter
 * focus and the label. On the gamepad, focus moves between the recipe list and the label, where
 * left and right cycle the filter and rebuild the panel.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ObteZo.ModOrigin
{
    [BepInPlugin("ObteZo.ModOrigin", "ModOrigin", "1.0.0")]
    public sealed class ModOriginPlugin : BaseUnityPlugin
    {
        private const string All = "All";
        private const string Vanilla = "Vanilla";
        private const string Modded = "Modded";

        /// <summary>
        /// Item names from the first non-empty capture; while it is empty, every item counts as
        /// Vanilla.
        /// </summary>
        private static readonly HashSet<string> m_vanillaItems = new HashSet<string>();
        /// <summary>
        /// Keys of recipes learnt since a snapshot; a key leaves only when its row is selected.
        /// </summary>
        private static readonly HashSet<string> m_newRecipes = new HashSet<string>();
        /// <summary>
        /// Index 0 always holds All; UpdateRecipes rebuilds the rest from the recipes on offer.
        /// </summary>
        private static readonly List<string> m_sources = new List<string> { All };
        private static string m_filter = All;
        private static bool m_filterFocused;
        private static TMP_Text m_filterLabel;

        /// <summary>
        /// True only after EnsureUi and before ResetUi, so focus can't move to a label that isn't
        /// shown.
        /// </summary>
        internal static bool UiReady => m_filterLabel != null && m_filterLabel.gameObject.activeSelf;

        private void Awake()
        {
            new Harmony("ObteZo.ModOrigin").PatchAll(typeof(ModOriginPlugin).Assembly);
        }

        /// <summary>
        /// Legacy text gets a plain asterisk, e.g. "Club" becomes "* Club".
        /// </summary>
        internal static string WithNewPrefix(string text, bool isTmp)
        {
            return (isTmp ? "<color=yellow>★</color> " : "* ") + text;
        }

        internal static void CaptureVanillaItems(ObjectDB other)
        {
            // Later copies may hold other mods' items.
            if (m_vanillaItems.Count > 0)
            {
                return;
            }

            foreach (GameObject prefab in other.m_items)
            {
                m_vanillaItems.Add(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
            }
        }

        internal static string SourceForItem(ItemDrop.ItemData item)
        {
            // E.g. with {"Club"} captured, Club is Vanilla and RuneBlade Modded.
            return m_vanillaItems.Count == 0 || m_vanillaItems.Contains(item.m_shared.m_name) ? Vanilla : Modded;
        }

        internal static bool IsStationCrafting()
        {
            return Player.m_localPlayer != null && Player.m_localPlayer.GetCurrentCraftingStation() != null;
        }

        internal static void EnsureUi(InventoryGui gui)
        {
            if (m_filterLabel == null)
            {
                // Created once and parented beside the recipe list; later calls only reactivate
                // it.
                m_filterLabel = new GameObject("ModOriginSourceFilter").AddComponent<TextMeshProUGUI>();
                m_filterLabel.gameObject.transform.SetParent(gui.m_recipeListRoot.parent, false);
            }

            m_filterLabel.gameObject.SetActive(true);
        }

        internal static void ResetUi()
        {
            // EnsureUi must have run first, or m_filterLabel is still null here.
            m_filterLabel.gameObject.SetActive(false);
            SetFocus(false);
        }

        internal static void UpdateRecipes(ref List<Recipe> recipes)
        {
            // A ref parameter can't be captured by a lambda, so the list is copied to a local
            // first.
            List<Recipe> all = recipes;
            m_sources.RemoveRange(1, m_sources.Count - 1);
            // Keeps Vanilla before Modded and adds only sources some recipe has, e.g. only modded
            // recipes give [All, Modded].
            m_sources.AddRange(new[] { Vanilla, Modded }.Where(source => all.Exists(recipe => SourceFor(recipe) == source)));
            // A filter whose source no longer appears falls back to All rather than leaving an
            // empty list.
            if (!m_sources.Contains(m_filter))
            {
                m_filter = All;
            }

            if (m_filter != All)
            {
                // FindAll builds a new list, so the caller's original list is left untouched.
                recipes = recipes.FindAll(recipe => SourceFor(recipe) == m_filter);
            }

            RefreshLabel();
        }

        internal static void SortActualRecipeRows(InventoryGui gui)
        {
            // OrderBy is stable and false sorts before true, so Vanilla rows move up in their own
            // order: [RuneBlade, Club] becomes [Club, RuneBlade].
            gui.m_availableRecipes = gui.m_availableRecipes.OrderBy(row => SourceFor(row.Recipe) != Vanilla).ToList();
        }

        internal static void DecorateRecipeRows(InventoryGui gui, List<Recipe> recipes)
        {
            foreach (InventoryGui.RecipeDataPair row in gui.m_availableRecipes)
            {
                // The TMP title is passed on in preference to the legacy one; either may be null.
                TMP_Text titleTmp = row.InterfaceElement.GetComponentInChildren<TMP_Text>();
                UnityEngine.UI.Text titleLegacy = row.InterfaceElement.GetComponentInChildren<UnityEngine.UI.Text>();
                string key = Key(row.Recipe);
                row.InterfaceElement.AddComponent<RecipeRowNewMarker>()
                    .Show(titleTmp, titleLegacy, key, m_newRecipes.Contains(key), titleTmp?.text ?? titleLegacy?.text);
            }
        }

        internal static void OnGameRecipeSelected(InventoryGui gui, int index)
        {
            // Remove succeeds only for a starred key, so the star is stripped once; recipes whose
            // items share a name share one key.
            if (index >= 0 && index < gui.m_availableRecipes.Count && m_newRecipes.Remove(Key(gui.m_availableRecipes[index].Recipe)))
            {
                gui.m_availableRecipes[index].InterfaceElement.GetComponent<RecipeRowNewMarker>().RemoveStarFromText();
            }
        }

        internal static void OnCraftingWindowShown(InventoryGui gui)
        {
            // The filter starts focused only when crafting at a station.
            SetFocus(IsStationCrafting());
        }

        /// <summary>
        /// Returns true only when the filter is unfocused and stays so; false whenever the filter
        /// took or kept the press.
        /// </summary>
        internal static bool HandleRecipeGamepadInput(InventoryGui gui)
        {
            if (!m_filterFocused)
            {
                // Up on the top row, or with nothing selected (-1), moves focus to the label.
                if (UiReady && ZInput.GetButtonDown("JoyDPadUp") && gui.GetSelectedRecipeIndex() <= 0)
                {
                    SetFocus(true);
                    return false;
                }

                return true;
            }

            if (ZInput.GetButtonDown("JoyDPadDown"))
            {
                SetFocus(false);
            }
            else if (ZInput.GetButtonDown("JoyDPadRight") || ZInput.GetButtonDown("JoyDPadLeft"))
            {
                // Count-1 steps back one modulo Count: with [All, Vanilla, Modded] on All, left
                // gives (0+2)%3, Modded, and right gives Vanilla; right wins if both are down.
                int step = ZInput.GetButtonDown("JoyDPadRight") ? 1 : m_sources.Count - 1;
                m_filter = m_sources[(m_sources.IndexOf(m_filter) + step) % m_sources.Count];
                // Rebuilds the list so the new filter applies at once.
                gui.UpdateCraftingPanel();
            }

            return false;
        }

        internal static void ConsumeFilterCancelBeforeInventoryUpdate(InventoryGui gui)
        {
            if (m_filterFocused && ZInput.GetButtonDown("JoyButtonB"))
            {
                // Clearing B keeps later checks in the same frame from seeing it, so this press
                // only leaves the filter.
                ZInput.ResetButtonStatus("JoyButtonB");
                SetFocus(false);
            }
        }

        internal static void EndCraftingMenuSession()
        {
            SetFocus(false);
        }

        internal static void ResetFilterSelections()
        {
            m_filter = All;
        }

        internal static HashSet<string> SnapshotKnownRecipes(Player player)
        {
            // Copied so later additions to the player's set don't reach the snapshot; take it
            // before the known recipes change.
            return new HashSet<string>(player.m_knownRecipes);
        }

        internal static void TrackRecipeDiscovery(Player player, HashSet<string> before)
        {
            // Names already in the snapshot are skipped, and keys starred earlier stay.
            m_newRecipes.UnionWith(player.m_knownRecipes.Except(before));
        }

        private static string Key(Recipe recipe)
        {
            return recipe.m_item.m_itemData.m_shared.m_name;
        }

        private static string SourceFor(Recipe recipe)
        {
            return SourceForItem(recipe.m_item.m_itemData);
        }

        private static void SetFocus(bool focused)
        {
            m_filterFocused = focused;
            RefreshLabel();
        }

        private static void RefreshLabel()
        {
            if (m_filterLabel != null)
            {
                // E.g. focused on Modded shows "> Source: Modded"; before EnsureUi only the state
                // changes.
                m_filterLabel.text = (m_filterFocused ? "> " : "") + "Source: " + m_filter;
            }
        }
    }
}
