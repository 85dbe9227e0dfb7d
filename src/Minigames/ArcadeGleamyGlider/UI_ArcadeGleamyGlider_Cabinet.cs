/*
 * Records the cabinet panel as the static instance, asks the manager to show the start screen when
 * it wakes, and exposes its Animator through Anim.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    public class UI_ArcadeGleamyGlider_Cabinet : UI_Panel, IRecordInstance
    {
        public static UI_ArcadeGleamyGlider_Cabinet instance;

        private Animator mAnim;

        public void RecordInstance()
        {
            instance = this;
        }

        private void Awake()
        {
            ArcadeGleamyGliderManager.instance.ShowStartScreen();
            mAnim = GetComponent<Animator>();
        }

        public Animator Anim => mAnim;
    }
}
