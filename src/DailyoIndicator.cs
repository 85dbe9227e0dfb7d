/*
 * Keeps a marker sprite floating above an NPC's head and facing the main camera, and restyles it
 * whenever the NPC controller's beckon type changes. Init must run first to supply the target,
 * controller and status. Until then, LateUpdate only destroys the object if no target is set. Once
 * running, the object destroys itself when its target is gone or the beckon becomes none. It hides
 * the sprite whenever the game is outside its normal state or the UI camera is off.
 */
using UnityEngine;

public class DailyoIndicator : MonoBehaviour
{
    private float distanceFromHead = 0.7f;

    public Transform target;
    NPCController controller;
    NPCStatus npc;

    public GameObject sprite;
    SpriteRenderer sr;

    SinScaleAnimate anim;
    NPCController.BeckonType lastType;

    public void Init(Transform targ, NPCName whom, NPCController _controller)
    {
        controller = _controller;
        npc = NPCStatus.Get(whom);
        target = targ;
        // videon's marker sits higher, 1.1 units above the target, while every other NPC's sits
        // 0.7 units above.
        distanceFromHead = whom == NPCName.videon ? 1.1f : 0.7f;
        sr = GetComponentInChildren<SpriteRenderer>();
        anim = sr.GetComponent<SinScaleAnimate>();
    }

    /// <summary>
    /// Only the dailyo and new_questUpdate types restyle the sprite. Any other type just updates
    /// lastType and keeps the previous colour and animation values.
    /// </summary>
    void BeckonChanged(NPCController.BeckonType to)
    {
        if (lastType == to)
        {
            return;
        }

        lastType = to;

        if (to == NPCController.BeckonType.dailyo)
        {
            sr.color = Color.white;
            anim.offset = 0.2f;
            anim.multiplier = 0f;
        }
        else if (to == NPCController.BeckonType.new_questUpdate)
        {
            sr.color = HelperMonkey.HexToColor(0xFF7000);
            anim.ySpeed = 6f;
            anim.offset = 0.35f;
            anim.multiplier = 0.05f;
        }
    }

    void LateUpdate()
    {
        if (target == null)
        {
            Destroy(this.gameObject);
            return;
        }

        if (npc == null || controller == null)
        {
            return;
        }

        if (controller.beckon == NPCController.BeckonType.none)
        {
            Destroy(this.gameObject);
        }

        if (controller.beckon != lastType)
        {
            BeckonChanged(controller.beckon);
        }

        transform.position = target.transform.position + Vector3.up * (distanceFromHead);

        // LookAt turns the transform's forward axis toward the camera every frame, so the sprite
        // keeps facing the view as it moves.
        transform.LookAt(Camera.main.transform);

        if (ServiceSingleton<GameManager>.I().InNormalState() == false
            || (ManagerSingleton<UIManager>.HasInstance == true
                && ManagerSingleton<UIManager>.I().uiCamEnabled == false))
        {
            sprite.SetActive(false);
            return;
        }
        sprite.SetActive(true);
    }
}
