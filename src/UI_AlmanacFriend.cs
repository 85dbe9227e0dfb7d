/*
 * Draws one row of the friends list from an NPC's static data and status. The portrait shows only
 * once the NPC has been met, with a not-met marker otherwise. A hanker indicator appears while a
 * wanted item is pending.
 */
using UnityEngine.UI;
using UnityEngine;

public class UI_AlmanacFriend : MonoBehaviour
{
	public Image portrait;
	public GameObject notMet;
	int[] stickers;

	public Image dailyoIndicator;
	public GameObject hankerIndicator;

	NPCStatus status;

	public void Draw(NPCName n)
	{
		StaticNPCData data = StaticNPCData.Get(n);
		status = NPCStatus.Get(n);
		bool dailyQuest = false;
		// The hanker indicator needs all four conditions, including the NPC being met, while the
		// detail panel in UI_AlmanacFriends does not check met.
		bool hankerQuest = (status.hanker != null) && !status.hankerRecieved && SystemToggle.HankerbotIsRunning() && status.met;
		stickers = status.stickers;

		// sprite
		DrawPortrait(data.portrait, status.met);

		notMet.SetActive(!status.met);

		// quest indicators
		dailyoIndicator.gameObject.SetActive(dailyQuest);
		hankerIndicator.gameObject.SetActive(hankerQuest);
		if (hankerQuest)
		{
			// The indicator needs a child named "sprite" with an Image.
			hankerIndicator.transform.Find("sprite").GetComponent<Image>().sprite = status.hanker.Sprite;
		}
	}

	/// <summary>
	/// When toggle is false the portrait is hidden and its previous sprite is left in place.
	/// </summary>
	public void DrawPortrait(Sprite sprite, bool toggle)
	{
		portrait.gameObject.SetActive(toggle);
		if (!toggle) return;
		portrait.sprite = sprite;
		portrait.SetNativeSize();
	}
}
