/// <summary>
/// Marks an interactor that moves around (NPCs, herders, home buddies), so its Interactable is
/// kept in a list checked every time instead of the static quad tree.
/// </summary>
public interface IDynamicInteractable : IInteractable
{
}
