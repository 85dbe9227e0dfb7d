/*
 * Drives the Animator from the car's speed: speed percent times animSpeedFactor sets "speed", and
 * "isMoving" is true above 0.1, so limited riders, which report 0, stay idle.
 */
using UnityEngine;

public class Oobmobile_babyYaga : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private float animSpeedFactor = 1f;
    private Oobmobile mobile;
    private void Awake() 
    {
        TryGetComponent(out mobile);    
    }

    private void Update() 
    {
        var speed = mobile.GetCurrentSpeedPercent() * animSpeedFactor;
        anim.SetFloat("speed", speed);
        anim.SetBool("isMoving", speed > 0.1f);
    }
}
