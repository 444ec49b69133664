// Stand-ins for the game, Unity, TextMeshPro, Unity UI and BepInEx, which can't run here:
// only the members the mod and its start use.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// A plain field and reference comparison; Unity's Object overloads == so a destroyed object
    /// also compares equal to null.
    /// </summary>
    public class Object { public string name; }
    public class Component : Object { public GameObject gameObject; }
    public class MonoBehaviour : Component { }
    public class Transform : Component { public Transform parent; public void SetParent(Transform p, bool worldPositionStays) { parent = p; } }

    public class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        public GameObject(string name) { this.name = name; }
        /// <summary>
        /// Unity gives every GameObject a Transform from creation; this stub adds one on first
        /// access.
        /// </summary>
        public Transform transform => GetComponent<Transform>() ?? AddComponent<Transform>();
        public bool activeSelf { get; private set; } = true;
        public void SetActive(bool value) { activeSelf = value; }
        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Only the object itself is searched, unlike Unity, which also searches its children.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component => GetComponent<T>();
        /// <summary>
        /// Only a non-public Awake found on T is invoked, while Unity calls Awake whatever its
        /// access.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() { T c = new T { gameObject = this }; m_components.Add(c); typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(c, null); return c; }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour { public string text; }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour { public string text; }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace BepInEx
{
    /// <summary>
    /// The arguments are discarded, whereas BepInEx keeps the GUID, name and version as plugin
    /// metadata.
    /// </summary>
    public class BepInPlugin : System.Attribute { public BepInPlugin(string guid, string name, string version) { } }
    /// <summary>
    /// Empty here; BepInEx's BaseUnityPlugin also supplies members such as Logger and Config.
    /// </summary>
    public class BaseUnityPlugin : MonoBehaviour { }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    public class ItemData { public SharedData m_shared = new SharedData(); public static string GetTooltip(ItemData item, int qualityLevel, bool crafting) => item.m_shared.m_name; public class SharedData { public string m_name; } }
}

public class Recipe : Object { public ItemDrop m_item; }
public class CraftingStation : MonoBehaviour { }
public class Container { }

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public void CopyOtherDB(ObjectDB other) { m_items = new List<GameObject>(other.m_items); m_recipes = new List<Recipe>(other.m_recipes); }
}

public class Player
{
    public static Player m_localPlayer;
    public HashSet<string> m_knownRecipes = new HashSet<string>();
    public CraftingStation m_currentStation;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void UpdateKnownRecipesList() { foreach (Recipe recipe in ObjectDB.instance.m_recipes) { m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name); } }
}

public static class ZInput
{
    private static readonly HashSet<string> m_down = new HashSet<string>();
    public static void Press(string name) => m_down.Add(name);
    public static bool GetButtonDown(string name) => m_down.Contains(name);
    public static void ResetButtonStatus(string name) => m_down.Remove(name);
}

public class InventoryGui : MonoBehaviour
{
    public struct RecipeDataPair { public Recipe Recipe; public GameObject InterfaceElement; }
    public static InventoryGui instance;
    public Transform m_recipeListRoot;
    public List<RecipeDataPair> m_availableRecipes;
    public bool m_visible;
    private int m_selectedRecipe = -1;

    public void Show(Container container, int activeGroup) { m_visible = true; UpdateCraftingPanel(); }
    public void Hide() { m_visible = false; }
    public void Update() { if (ZInput.GetButtonDown("JoyButtonB")) { Hide(); } else { UpdateRecipeGamepadInput(); } }
    public void UpdateRecipeGamepadInput() { if (ZInput.GetButtonDown("JoyDPadDown")) { SetRecipe(m_selectedRecipe + 1, true); } }
    public void UpdateCraftingPanel() => UpdateRecipeList(new List<Recipe>(ObjectDB.instance.m_recipes));
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        m_availableRecipes = new List<RecipeDataPair>();
        foreach (Recipe r in recipes) { GameObject row = new GameObject(r.name); row.AddComponent<TextMeshProUGUI>().text = r.m_item.m_itemData.m_shared.m_name; m_availableRecipes.Add(new RecipeDataPair { Recipe = r, InterfaceElement = row }); }
        m_selectedRecipe = -1;
    }
    public void SetRecipe(int index, bool center) { m_selectedRecipe = index; }
    public int GetSelectedRecipeIndex() => m_selectedRecipe;
}

public static class Game
{
    public static void Start<TPlugin>() where TPlugin : BaseUnityPlugin, new()
    {
        new GameObject("BepInEx_Manager").AddComponent<TPlugin>();
        ObjectDB menu = new ObjectDB();
        foreach (string name in new[] { "RuneBlade", "Club" })
        {
            ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = name;
            menu.m_recipes.Add(new Recipe { name = "Recipe_" + name, m_item = item });
        }
        menu.m_items.Add(menu.m_recipes[1].m_item.gameObject);
        ObjectDB.instance = new ObjectDB();
        ObjectDB.instance.CopyOtherDB(menu);
        Player.m_localPlayer = new Player { m_currentStation = new GameObject("Workbench").AddComponent<CraftingStation>() };
        Player.m_localPlayer.m_knownRecipes.Add("Club");
        InventoryGui.instance = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        InventoryGui.instance.m_recipeListRoot = new GameObject("RecipeList").transform;
        InventoryGui.instance.m_recipeListRoot.SetParent(new GameObject("Crafting").transform, false);
    }
}
