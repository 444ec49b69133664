/*
 * Starts the plugin in the stub game once for the class, then checks the tooltip source, gamepad
 * steering of the station filter and starring of a learnt recipe. Tests share static state such as
 * the filter and known recipes.
 */
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ObteZo.ModOrigin;

[TestClass]
public sealed class ModOriginTests
{
    static ModOriginTests()
    {
        Game.Start<ModOriginPlugin>();
    }

    private static InventoryGui Gui => InventoryGui.instance;

    private static string Rows() => string.Join(",", Gui.m_availableRecipes.Select(row => row.InterfaceElement.GetComponent<TMPro.TMP_Text>().text));

    /// <summary>
    /// One simulated frame: press, update the inventory screen, release.
    /// </summary>
    private static void Tap(string button)
    {
        ZInput.Press(button);
        Gui.Update();
        ZInput.ResetButtonStatus(button);
    }

    [TestMethod]
    public void TooltipNamesTheItemSource()
    {
        Recipe blade = ObjectDB.instance.m_recipes[0], club = ObjectDB.instance.m_recipes[1];
        StringAssert.EndsWith(ItemDrop.ItemData.GetTooltip(blade.m_item.m_itemData, 1, false), "Source:</color> Modded");
        StringAssert.EndsWith(ItemDrop.ItemData.GetTooltip(club.m_item.m_itemData, 1, false), "Source:</color> Vanilla");
    }

    [TestMethod]
    public void StationFilterIsSteeredByGamepad()
    {
        Gui.Show(null, 0);
        // Showing at the station focuses the filter; left wraps All to Modded, leaving only
        // RuneBlade.
        Tap("JoyDPadLeft");
        // B only leaves the filter, so the window stays open.
        Tap("JoyButtonB");
        Assert.IsTrue(Gui.m_visible);
        Assert.AreEqual("RuneBlade", Rows());
        Tap("JoyDPadUp");
        // Up with nothing selected refocuses; right wraps Modded to All, with Vanilla Club first.
        Tap("JoyDPadRight");
        Assert.AreEqual("Club,RuneBlade", Rows());
        Tap("JoyDPadDown");
        // Unfocused, B reaches the inventory screen and closes it.
        Tap("JoyButtonB");
        Assert.IsFalse(Gui.m_visible);
        Gui.Show(null, 0);
        Assert.AreEqual("Club,RuneBlade", Rows());
        Gui.Hide();
    }

    [TestMethod]
    public void LearntRecipeIsStarredUntilSelected()
    {
        // Club was known from the start, so only the newly learnt RuneBlade is starred.
        Player.m_localPlayer.UpdateKnownRecipesList();
        Gui.Show(null, 0);
        Assert.AreEqual("Club,<color=yellow>★</color> RuneBlade", Rows());
        Gui.SetRecipe(1, true);
        Assert.AreEqual("Club,RuneBlade", Rows());
        Gui.Hide();
    }
}
