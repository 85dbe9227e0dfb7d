/*
 * Plays a dust puff when this transform starts moving upward, as when a foot lifts. Each rise
 * triggers at most one attempt, attempts are at least 0.25 seconds apart, and each has a 45%
 * chance to play.
 */
using UnityEngine;

public class FootDust : MonoBehaviour {

    float lastPosition; 

    public ParticleSystem emitter;

    bool goingUp; 

    private void Update()
    {
        if (lastPosition < transform.position.y)
        {
            if (!goingUp)
            {
                goingUp = true;
                Poof();
            }
        }
        else
        {
            goingUp = false; 
        }
            lastPosition = transform.position.y;
    }

    float lastPlay; 

    void Poof()
    {
        if (Time.time - lastPlay < .25f)
            return;
        if (HelperMonkey.PercentBasedChance(45, 100))
            emitter.Play();
        lastPlay = Time.time; 
    }
}
