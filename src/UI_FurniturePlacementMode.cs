/*
 * Starts closing the open furniture placement panel, doing nothing if none is open or it is
 * already closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_FurniturePlacementMode : UI_Panel
{
	public static void CloseLatest() {
		UI_FurniturePlacementMode hud = ManagerSingleton<UIManager>.I().GetOpenPanel<UI_FurniturePlacementMode>();
		if (!hud) return;
		if (hud.closing) return;
		hud.BeginClose();
	}
}
