/*
 * Turns a BattleMove_New into a collectable item. The item's name and description come from the
 * move. Its buy price is the inherited Price helper applied to 100. Its preview mesh is swapped
 * for the move's battle card.
 */
using UnityEngine;

public class OtugItem : CollectableItem
{
    public BattleMove_New move;


    /// <summary>
    /// The plural flag is ignored, so singular and plural names are the same.
    /// </summary>
    public override string DisplayName(bool plural = false)
    {
        return move.visualName_obj;
    }

    public override string GetDescription(bool appendDetails = true)
    {

        return move.GetDescription(null,0);
    }

    public override int BuyPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies)
    {
        return Price(100, wantedCurrency);
    }

    public override void SpecialMeshRender(GameObject renderedMesh)
    {
        SpecialMeshRender_Static(renderedMesh, move);


    }

    public static void SpecialMeshRender_Static(GameObject renderedMesh, BattleMove_New move)
    {
        // make a new battle move dealie
        GameObject newCard = GameObject.Instantiate(BattleLibrary.Get().cardPrefab, renderedMesh.transform);
        UI_BattleMoveRenderer2 newCardRenderer = newCard.GetComponent<UI_BattleMoveRenderer2>();
        // Renders with the same empty context (false, null, 0) that the description call passes as
        // null, 0.
        newCardRenderer.Render(move, false, null, 0);
        renderedMesh.GetComponent<MeshRenderer>().enabled = false;
        // A local scale of 0.006 shrinks the card prefab to fit under the preview mesh it is
        // parented to.
        newCard.transform.localScale = Vector3.one * 0.006f;
    }

    public override bool DisplayNameIsPlayerFacing()
    {
        return true;
    }
}
