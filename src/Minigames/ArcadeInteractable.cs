/*
 * Drives an arcade cabinet. On interaction it walks the player to a fixed spot, stores the
 * cabinet's game mode and loads the minigame scene. After a minigame, ArcadeMinigamesManager calls
 * PlayEndGameCutscene. That cutscene hides the player and followers, plays the ticket feed for the
 * owed tickets and then pays them out. DoingCutscene stays true for the length of the cutscene so
 * a caller can wait on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames 
{
    public class ArcadeInteractable : MonoBehaviour, IInteractable
    {
        [SerializeField] private Transform goIntoHere;

        [SerializeField] private Transform cutsceneCameraTarget;
        [SerializeField] private CameraSetting cutsceneCamSettings;
        /// <summary>
        /// This field is optional in the inspector; Awake falls back to the first feed found under
        /// this object's parent.
        /// </summary>
        [SerializeField] private ArcadeTicketFeed ticketFeed;
        [SerializeField] private bool debugCheatScreen;
        [SerializeField] private int debugTicketsOwed = 10;

        public bool DoingCutscene { get; private set; }
        public SceneTag leadsToScene;

        /// <summary>
        /// The mode variant is copied into ArcadeMinigamesManager on play, and it is also used to
        /// match this cabinet when returning from the minigame.
        /// </summary>
        public string gameMode = "a";

        /// <summary>
        /// Returns an empty array when the target scene has no SceneInfo. Otherwise it returns a
        /// "simple" tag and the display name. Legsy Runner's name is picked by mode because both
        /// variants load the same scene.
        /// </summary>
        public string[] FetchHeaders()
        {
            SceneInfo info = SceneInfo.Get(leadsToScene);
            if (info == null)
                return new string[0];

            string headerName = info.sceneVisualName_obj;

            if (leadsToScene == SceneTag.arcade_legsyRunner) {
                
                if (gameMode == "a") {
                    headerName = "Leg It";
                }
                else {
                    headerName = "Let Loose";
                }

            }

            return new string[]
            {
                "simple",
                headerName
            };
        }

        public bool CanBeInteractedWith() { return true; }

        /// <summary>
        /// Only button index 0 does anything. With debugCheatScreen set, the press opens the cheat
        /// screen instead of starting the game.
        /// </summary>
        public void DetermineAction(PlayerInteraction i)
        {
            if (i.btnPress == 0)
            {
                if (debugCheatScreen)
                {
                    i.completeAction += DebugOpenCheatScreen;
                    return;
                }

                // setting the action to play the arcade game
                i.completeAction += Play;
            }
        }

        void Awake()
        {
            if (ticketFeed == null)
            {
                ticketFeed = transform.parent.GetComponentInChildren<ArcadeTicketFeed>();
            }
        }

        private void DebugOpenCheatScreen(PlayerInteraction i)
        {
            ManagerSingleton<UIManager>.I().GetPanel<MinigameTypesetting.UI_MinigameTypesetting>();
        }

        private void Play(PlayerInteraction i)
        {
            StartCoroutine(_PlayGame());
        }

        private IEnumerator _PlayGame()
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

            Player.instance.SetPathTargetWithFixedOrientation(goIntoHere.position, goIntoHere.position + goIntoHere.forward);

            // Waits until the player is within 0.2 units of the spot, measured with the flattened
            // distance, before loading.
            while (HelperMonkey.FlattenedDistance(Player.instance.transform.position, goIntoHere.transform.position) > 0.2f)
            {
                yield return null;
            }

            StopAllCoroutines();

            // The mode must be stored before the load so the minigame scene and the later exit can
            // read it through GetGameMode.
            ArcadeMinigamesManager.SetGameMode(gameMode);
            ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(leadsToScene, 0.4f, 0.4f, SceneTransition.TravelMode.simpleWalk);
            ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
            ServiceSingleton<GameManager>.I().BeginLoadScene();
        }

        IEnumerator mIEEndCutscene;

        [ContextMenu("Play Endgame Cutscene")]
        public void PlayEndGameCutscene()
        {
            // Refuses to start a second cutscene while one is running; the coroutine clears the
            // field near its end.
            if (mIEEndCutscene != null)
                return;

            mIEEndCutscene = _EndGameCutscene();
            StartCoroutine(mIEEndCutscene);
        }

        private IEnumerator _EndGameCutscene()
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

            // Hide Ooblets
            DoingCutscene = true;

            CameraLerp.InstantSwitch(cutsceneCameraTarget, cutsceneCamSettings, false);
            Player.BeInvisible();

            var babies = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();
            for (int i = 0; i < babies.Count; i++)
            {
                babies[i].OC().SetVisible(false);
            }

            yield return new WaitForSecondsRealtime(1f);

            // Owed tickets are read and zeroed before the feed plays, so a later cutscene cannot
            // pay the same tickets again.
            int ticketsOwed = ArcadeMinigamesManager.GetTicketsOwed();
            ArcadeMinigamesManager.SetTicketsOwed(0, false); // Reset the tickets owed

            yield return StartCoroutine(ticketFeed.Play(ticketsOwed));

            // Clearing DoingCutscene here is what lets the exit routine in ArcadeMinigamesManager
            // finish.
            DoingCutscene = false;
            mIEEndCutscene = null;
            
            CameraLerp.InstantDefault();
            ServiceSingleton<GameManager>.I().GoToNormalState();
            Player.BeVisible();

            // Show Ooblets
            for (int i = 0; i < babies.Count; i++)
            {
                babies[i].OC().SetVisible(true);
            }

            CollectableItem ticketItem = ArcadeMinigamesManager.GetArcadeTicketItem();
            // At most 50 tickets burst out as pickups and the rest go straight to the inventory.
            // For example, 80 owed puts 30 into the inventory and spawns 50 pickups at goIntoHere.
            int soft50Cap = 50;
            if (ticketsOwed > soft50Cap)
            {
                int remainder = ticketsOwed - soft50Cap;
                ticketsOwed = soft50Cap;
                InventoryManager.I().playerInventory.Add(ticketItem, remainder);
            }

            PickupSpawner.I().ItemExplosion_New(ticketItem, ticketsOwed, goIntoHere.position,  0.55f);
        }
    }
}
