using UnityEngine;

/// <summary>
/// Monitors input from player to decide if and when to play idle animation
/// Also resets idle state when input occurs
/// </summary>
public class PlayerIdler : MonoBehaviour
{
    public float secsTillIdleStart = 3f;

    /// <summary>
    /// if no input for X seconds, start "idling" state
    /// if input occurs, reset "idling" state
    /// </summary>
    Player mPlayer;
    PlayerAnimator mAnim;
    float mLastInputTime;
    string mIdlingID;
    bool mIsIdle;

    void Awake()
    {
        mPlayer = GetComponent<Player>();
        mAnim = GetComponent<PlayerAnimator>();
    }

    /// <summary>
    /// Outside play state every frame counts as input, so menus and dialogue never let the idle
    /// start.
    /// </summary>
    void Update()
    {
        //input = gui on, dialogue on, mouse pressed (held down too), movement keys pressed, 
        if (GameManager.I().currentState != GameManager.GameState.normal)
        {
            OnInput();
            return;
        }

        var heldItem = InventoryManager.I().SelectedHotbarItem();
        // A held item that forbids idling keeps resetting the timer without calling OnInput, so an
        // idle already running is not aborted.
        if(heldItem != null && heldItem.amt > 0 && !heldItem.template.holdableItemProperties.canPlayerIdleWhileActiveInHotbar)
        {
            mLastInputTime = Time.time;
            return;
        }

        InputController input;
        Rewired.Player player;
        InputController.GetInputObjects(out input, out player);
        if (input.AnyInput(player))
        {
            OnInput();
        }

        // Idle starts once, after more than secsTillIdleStart seconds with no input.
        if (Time.time - mLastInputTime > secsTillIdleStart && !mIsIdle)
        {
            mIsIdle = true;
            Player.instance.PA().ToggleNoInputIdleState(true);
        }
    }

    bool IsIdling()
    {
        return mIsIdle;
    }

    void OnInput()
    {
        mLastInputTime = Time.time;
        if (IsIdling())
        {
            AbortIdle();
        }
    }

    void AbortIdle()
    {
        mIsIdle = false;
        Player.instance.PA().ToggleNoInputIdleState(false);
    }
}
