/*
 * Loads the scene in leadsToScene: enters cutscene state, stops this object's coroutines, sets a
 * fromSave transition with 0.4 and 0.4 timings, and begins loading.
 */
using UnityEngine;

namespace Assets.Code.Minigames
{
    public class ArcadeSceneSwitcher : MonoBehaviour
    {
        public SceneTag leadsToScene;
        public void SwitchScene()
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
            StopAllCoroutines();
            ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(leadsToScene, 0.4f, 0.4f, SceneTransition.TravelMode.fromSave);
            ServiceSingleton<GameManager>.I().BeginLoadScene();
        }
    }
}
