/*
 * Quest template asset for a clubhouse. GetReward adds a token reward to the fixed rewards, and
 * Description picks one subquest description at random.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Clubhouse Random Quest")]
public class ClubhouseRngQuestTemplate : ReferenceableObject
{
	public Clubhouse clubhouse;

	public bool DebugIgnore;

	public string notes;

	[Header("description")]
	public string questShortDescription = "";

	public string[] subquestDescriptions = new string[0];

	[Space(10f)]
	public SubQuest subquest;

	[Header("rewards")]
	public int clubhouseTokensReward;

	public Reward[] rewards;

	/// <summary>
	/// A single Reward is cached and updated on each call, so every array returned by GetReward
	/// holds the same token-reward instance.
	/// </summary>
	private Reward tokenReward;

	public Reward[] GetReward()
	{
		List<Reward> list = new List<Reward>(rewards);
		// At zero or fewer tokens, the result is just a copy of the rewards array.
		if (clubhouseTokensReward > 0)
		{
			if (tokenReward == null)
			{
				tokenReward = new Reward();
			}
			tokenReward.item = ItemLibrary.Get().ClubhouseToToken(clubhouse);
			tokenReward.quantity = clubhouseTokensReward;
			list.Add(tokenReward);
		}
		return list.ToArray();
	}

	public string Description()
	{
		return subquestDescriptions[HelperMonkey.RandomIndexFromArray(subquestDescriptions)];
	}
}
