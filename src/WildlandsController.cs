using UnityEngine;

public class WildlandsController : MonoBehaviour
{
    public Transform spicyArea;
    public Transform fishingArea;
    public Transform nurnyArea;
    //*should really just refactor this thing at some point, nothing that needs to be editable down the road :( drag please!

    [System.Serializable]
    public class WildlandsArea
    {
        public bool enabled; //feels kinda backasswards but bro up late
        public GameObject[] obstacles;
        public GameObject trafficCone;
        /// <summary>
        /// Takes a player-facing level. The area is open once the internal wildlandsLevel reaches
        /// level - 1. For example, an unlock level of 6 opens at internal level 5, shown as "Level
        /// 6".
        /// </summary>
        internal void Enable(int playerFacingLevel)
        {
            int actualIdx = playerFacingLevel - 1;
            enabled = ManagerSingleton<WorldManager>.I().wildlandsLevel >= actualIdx;
            for (int i = 0; i < obstacles.Length; i++)
            {
                obstacles[i].SetActive(!enabled);
            }
            trafficCone.SetActive(!enabled);
        }
    }

    public  WildlandsArea spicy;
    public  WildlandsArea fishing;
    public  WildlandsArea nurnyMine;

    NumberLibrary.Radius[] noEntry_spicy;
    NumberLibrary.Radius[] noEntry_fishing;
    NumberLibrary.Radius[] noEntry_nurnyMine;

    /// <summary>
    /// Unlock state is only read here, so an area unlocked while the scene is loaded stays blocked
    /// until the scene loads again.
    /// </summary>
    void Start()
    {
        //this isn't awake, so whenever we load into this scene, its fresh
        
        spicy.Enable(WildlandsSystemLibrary.Get().spicyAreaUnlockLevel);
        fishing.Enable(WildlandsSystemLibrary.Get().fishingAreaUnlockLevel);
        nurnyMine.Enable(WildlandsSystemLibrary.Get().nurnyAreaUnlockLevel);

        noEntry_spicy = SceneData.GetRadii(spicyArea);
        noEntry_fishing = SceneData.GetRadii(fishingArea);
        noEntry_nurnyMine = SceneData.GetRadii(nurnyArea);
    }

    //for now this 'auto-respawn' requirement was a bit aggro
    float lastTick;

    void Update()
    {
        // Checks the player's position every half second instead of every frame; Time.time is
        // scaled, so checks stop while the game is paused.
        if (Time.time > lastTick + tick)
        {
            CheckPos();
            lastTick = Time.time;
        }
    }

    const float tick = 0.5f;

    void CheckPos()
    {
        if (spicy.enabled == false)
        {
            NoEntry(noEntry_spicy);
        }
        if (fishing.enabled == false)
        {
            NoEntry(noEntry_fishing);
        }
        if (nurnyMine.enabled == false)
        {
            NoEntry(noEntry_nurnyMine);
        }
    }

    void NoEntry(NumberLibrary.Radius[] radii)
    {
        //this could be waaaaaay cleaner lmao :D
        if (Player.HasInstance == false)
        {
            return;
        }

        Vector3 p = Player.instance.transform.position;
        // A player inside a locked area's radii is sent to the wilds' entrance that links to the
        // town scene.
        if (HelperMonkey.PositionIsInsideRadii(radii, p))
        {
            Player.instance.Teleport(SceneInfo.Get(SceneTag.badgetownWilds).GetEntranceHookTo(SceneTag.newBadgetown_whitebox));
        }
    }

    internal static void SceneWasLoaded(SceneTag s)
    {
        if (s == SceneTag.newBadgetown_whitebox)
        {
            //SPAWN THE WILDLANDS SIGN
            //Ok we cool now ;)

            Instantiate(WildlandsSystemLibrary.Get().wildlandsSign);

        }
    }
}
