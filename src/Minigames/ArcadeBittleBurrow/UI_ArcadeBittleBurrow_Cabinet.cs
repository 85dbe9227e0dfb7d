/*
 * Entry panel of the cabinet: its Awake opens the start screen through the manager, so the
 * manager's instance must exist before this panel is created.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Minigames.ArcadeBittleBurrow
{
    public class UI_ArcadeBittleBurrow_Cabinet : UI_Panel, IRecordInstance
    {
        public static UI_ArcadeBittleBurrow_Cabinet instance;
        public void RecordInstance()
        {
            instance = this;
        }

        #region Init
        private void Awake()
        {
            ArcadeBittleBurrowManager.instance.ShowStartScreen();
        }
        #endregion
    }
}
