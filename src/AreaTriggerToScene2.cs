/*
 * Sends the player to leadsToScene once they walk far enough inside a trigger made of spheres. The
 * player is inside when within half the x-scale of any radii transform, so a scale of 10 gives a
 * radius of 5. Entering records an entrance point, and moving more than distanceToTrigger from it
 * while still inside starts the scene load. With playerArrivesInsideTrigger set, the player must
 * first be seen outside the trigger. In the player shop while it is still open, the player is
 * walked back to the entrance with an error tip instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class AreaTriggerToScene2 : MonoBehaviour 
{
	public Transform[] radii;
	[System.NonSerialized] public bool triggered;


	// True if the trigger is along the path to a destination (usually on th other side of a trigger. If the trigger is the trigger to the destination, then has to be false.
	public bool playerArrivesInsideTrigger = true;
	public float distanceToTrigger = 5f;
	Vector3 entrancePoint;
	public bool longFade;

	public string message;

	bool playerHasBeenOutsideTrigger;
	GameObject entrancePointGo;
	LineRenderer distanceShower;
	bool sceneIsChanging;


	void Start()
	{
		// Hides the radius marker meshes, since only their position and scale are used.
		for(int i = 0; i < radii.Length; i++)
		{
			Renderer rend = radii[i].GetComponent<Renderer>();
			if (rend != null)
			{
				rend.enabled = false;
			}
		}
	}


		

	public SceneTag leadsToScene;
	public int sceneEntrance;

	void Update () 
	{
		if (!playerHasBeenOutsideTrigger)
		{
			if (playerArrivesInsideTrigger)
			{
				if (Player.HasInstance && !PlayerIsInsideTrigger())
				{
					playerHasBeenOutsideTrigger = true;
				}
			}
		}
		if (!triggered && PlayerIsInsideTrigger())
		{
			Trigger();
		}
		// Leaving clears the trigger, so entering again records a fresh entrance point.
		if (triggered && !PlayerIsInsideTrigger())
		{
			UnTrigger();
		}

		if (triggered)
		{
			CheckDistanceFromEntrancePoint();
		}
	}

	void Trigger()
	{
		triggered = true;
		entrancePoint = Player.instance.transform.position;    
	}

	void ShowDistance()
	{
		if (triggered)
		{
			if (entrancePointGo == null)
			{
				entrancePointGo = HelperMonkey.MakeMesh_OldSwatch(DataLibrary.Get().sphere);
				distanceShower = new GameObject().AddComponent<LineRenderer>();
			}
			entrancePointGo.transform.position = entrancePoint;
			distanceShower.SetPositions(new Vector3[]{entrancePoint, Player.instance.transform.position});
		}
		else
		{
			if (entrancePointGo != null)
			{
				Destroy(entrancePointGo);
				Destroy(distanceShower);
			}
		}
	}

	void UnTrigger()
	{
		triggered = false;
	}

	void CheckDistanceFromEntrancePoint()
	{
		// Prevents a second load once a transition has started.
		if (sceneIsChanging)
		{
			return;
		}
		if (Vector3.Distance(entrancePoint, Player.instance.transform.position) > distanceToTrigger)
		{
			if (playerArrivesInsideTrigger)
			{
				if (playerHasBeenOutsideTrigger)
				{
					SwitchScene();
				}
			}
			else
			{
				SwitchScene();
			}
		}
	}

	void SwitchScene()
	{
		if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerShop && ManagerSingleton<PlayerShopManager>.I().shopActuallyClosed == false)
		{
			if (!movingPlayerBack)
			{
				StartCoroutine(MovePlayerToShopEntrance());
			}
			return;
		}

		// Pending dialogue is cleared before the scene changes; longFade passes 2 instead of 0.4
		// to the transition.
		DialogueHandler.I().talkyOrder = null;
		DialogueHandler.I().lateTalky = null;

		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		sceneIsChanging = true;

		ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(leadsToScene, 0.4f, longFade ? 2f : 0.4f, SceneTransition.TravelMode.walk);
		ServiceSingleton<GameManager>.I().BeginLoadScene();
	}

	bool movingPlayerBack;
	IEnumerator MovePlayerToShopEntrance()
	{
		// The flag stops SwitchScene, which runs every frame while the player is beyond the
		// distance, from starting a second walk-back; the nonGame state lasts until navigation
		// completes.
		movingPlayerBack = true;
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.nonGame);

		ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ShopCheckout.cantLeaveStillOpen.ToString());

		Transform t = ManagerSingleton<PlayerShopManager>.I().enteranceEndPoint;
		Player.instance.SetPathTargetWithFixedOrientation(t.position, t.forward + t.position);
		while (Player.instance.actionStatus != "navigationComplete")
		{
			yield return null;
		}

		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
		movingPlayerBack = false;
	}

	bool PlayerIsInsideTrigger()
	{
		if (!Player.HasInstance)
			return false;
		
		for (int i = 0; i < radii.Length; i++)
		{
			if (Vector3.Distance(radii[i].transform.position, Player.instance.transform.position) < radii[i].lossyScale.x * 0.5f)
			{
				return true;
			}
		}
		return false;
	}
}
