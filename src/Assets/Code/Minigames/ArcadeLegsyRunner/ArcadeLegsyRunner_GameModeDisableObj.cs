/*
 * Keeps this object active only when the runner's default-mode check equals enableForGameModeA,
 * decided once in Awake.
 */
using UnityEngine;
using Minigames.ArcadeLegsyRunner;
using Minigames;

namespace Assets.Code.Minigames.ArcadeLegsyRunner
{
    public class ArcadeLegsyRunner_GameModeDisableObj : MonoBehaviour
    {
        public bool enableForGameModeA;

        void Awake()
        {
            gameObject.SetActive(ArcadeLegsyRunnerManager.IsDefaultGameMode() == enableForGameModeA);
        }
    }
}
