/*
 * Starts the game with the plugin, prints every recipe's tooltip, then refreshes known recipes,
 * opens the inventory screen and prints each listed row's title.
 */
#:project src/ModOrigin.csproj
#:property PublishAot=false

Game.Start<ObteZo.ModOrigin.ModOriginPlugin>();
foreach (Recipe recipe in ObjectDB.instance.m_recipes)
{
    Console.WriteLine(ItemDrop.ItemData.GetTooltip(recipe.m_item.m_itemData, 1, false));
}

Player.m_localPlayer.UpdateKnownRecipesList();
InventoryGui.instance.Show(null, 0);
foreach (InventoryGui.RecipeDataPair row in InventoryGui.instance.m_availableRecipes)
{
    Console.WriteLine(row.InterfaceElement.GetComponent<TMPro.TMP_Text>().text);
}
