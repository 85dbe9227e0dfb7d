/*
 * Cabinet panel for the Herder arcade; as soon as it is created it asks the manager to show the
 * start screen.
 */
using UnityEngine;
using TMPro;

namespace Minigames.ArcadeHerder
{
    public class UI_ArcadeHerder_Cabinet : UI_Panel, IRecordInstance
    {
        public static UI_ArcadeHerder_Cabinet instance;
        public void RecordInstance()
        {
            instance = this;
        }
        void Awake()
        {
            ArcadeHerderManager.instance.ShowStartScreen();
        }
    }
}
