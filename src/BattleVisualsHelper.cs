/*
 * Plays a battle move's visuals on an ooblet: it starts each particle effect of a move as a
 * coroutine, and plays the move's animation clips one after another by overriding the state that
 * matches the ooblet's rig type. The static tester entry points aim particles at the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleVisualsHelper : ManagerSingleton<BattleVisualsHelper> {

    /// <summary>
    /// Not persistent, so it lives with the scene that contains it.
    /// </summary>
    protected override bool Persistent => false;

    public static void PerformMoveTester(BattleMove_New move, OobletController ooblet)
    {        
        PerformMoveTester(move.performer_particles, move.performerAnimation, ooblet);
    }

    public static void PerformMoveTester(BattleParticles p, BattleMoveAnimationQueue anim, OobletController ooblet)
    {
        BattleVisualsHelper.I().PlayParticles(ooblet.transform, Player.instance.transform, p);
        BattleVisualsHelper.I().Move_PlayAppropriateAnimationQueue(anim, ooblet);
    }

    /// <summary>
    /// A null particle set does nothing; otherwise every entry starts at once and each applies the
    /// set's global delay.
    /// </summary>
    public void PlayParticles(Transform src, Transform target, BattleParticles particles)
    {
        if (particles == null) { return; }

        for (int i = 0; i < particles.particles.Length; i++)
        {
            TriggerParticleEffect(particles, i, src, target);
        }
    }

    public void TriggerParticleEffect(BattleParticles p, int index, Transform src, Transform target)
    {
        StartCoroutine(p.particles[index].PlayWithDelay(src, target, p.globalDelay));
    }

    public void Move_PlayAppropriateAnimationQueue(BattleMoveAnimationQueue queue, OobletController oc)
    {
       OobletSpeciesData.RigType rigType = oc.stats.GetRigType();
        // The rig type's integer value selects one of these three names, which is the animator
        // state that each clip overrides.
        string[] expectedAnimNames = new string[3] { "Stubby_spin", "longLeg_buttWiggle", "quadstack_jump" };
        Debug.Log(queue.name);

        IEnumerator playQueueEnum = Move_PlayAnimationQueue(queue.GetClips(rigType), expectedAnimNames[(int)rigType], oc);
        StartCoroutine(playQueueEnum);
    }

    /// <summary>
    /// Each clip sets the animator speed, overrides the state and waits its length divided by the
    /// speed, minus 0.1 s so the next clip starts slightly early. A 2 s clip at speed 2 waits 0.9
    /// s. The speed is reset to 1 at the end.
    /// </summary>
    public IEnumerator Move_PlayAnimationQueue(BattleMoveAnimationQueue.AnimationQueueClip[] clips, string srcAnimationName, OobletController oc)
    {
        for (int i = 0; i < clips.Length; i++)
        {
            BattleMoveAnimationQueue.AnimationQueueClip clip = clips[i];
            
            oc.animator.SetFloat("battleAnimationSpeed", clip.speed);
            oc.OverrideAnimation(clip.clip, srcAnimationName);
            oc.PlayOnceInitialized(clip.speed);
            float length = clip.clip.length * (1f / clip.speed);
            length -= 0.1f;

            yield return new WaitForSeconds(length);
        }
        oc.animator.SetFloat("battleAnimationSpeed", 1);
    }
}
