/*
 * Animates a newspaper press. Every frame one clip is sampled at a staggered phase for each
 * newspaper, each copy is placed at the hidden source's posed transform, and a set of bounce
 * machines moves parts along curves that can fire a particle burst once per cycle.
 */
using System;
using UnityEngine;

public class NewspaperMachine : MonoBehaviour
{
    public AnimationClip clip;
    public GameObject newspaperAnimator_root;
    public GameObject[] newspapers;
    public Transform srcNewspaper;
    public float newspaperSpeed;
    public BounceMachine[] bounceMachines;

	void Start()
	{
		// The source newspaper only carries the sampled pose, so it is never drawn.
		srcNewspaper.GetComponent<MeshRenderer>().enabled = false;
	}

	void Update()
    {
        for (int i = 0; i < newspapers.Length; i++)
        {
            // Each newspaper is offset by 0.2 of a cycle, and the phase wraps to [0, 1). With
            // speed 0.5 at time 1, newspaper 0 is at 0.5 and newspaper 3 is at 1.1, which wraps to
            // 0.1.
            float t = (0.2f * i);
            t += newspaperSpeed * Time.time;
            t %= 1;
            // The wrapped phase is passed as the clip time in seconds, so only the first second of
            // the clip plays. Sampling moves the source, and its pose is then copied to the
            // current newspaper.
            clip.SampleAnimation(newspaperAnimator_root, t);
            newspapers[i].transform.position = srcNewspaper.transform.position;
            newspapers[i].transform.rotation = srcNewspaper.transform.rotation;
        }

        for (int i = 0; i < bounceMachines.Length; i++)
        {
            bounceMachines[i].Evaluate(Time.time);
        }
    }

    [Serializable] public class BounceMachine
    {
        public Transform obj;
        public AnimationCurve curve;
        public Vector3 direction;
        public float speed;
        public float timeOffset;
        public Mode mode;
        public bool stopped;
        public EventType eventType;
        /// <summary>
        /// Phase from the previous frame, used to detect when the cycle wraps.
        /// </summary>
        float timeLastFrame;
        public float eventMarker;
        bool expectingEvent;
        internal void Evaluate(float time)
        {
            if(stopped)
            {
                // A stopped machine gets a zero vector, so position and rotation go to rest and
                // localScale goes to one; localScaleY still follows the curve because it ignores
                // the vector.
                Evaluate(time, Vector3.zero);
                return;
            }
            Evaluate(time, direction);
        }
        void Evaluate(float time, Vector3 vector)
        {
            // The phase wraps to [0, 1) and is used for the event check before the curve remaps
            // it.
            float value = time * speed + timeOffset;
            value %= 1;
            EventIfApplicable(value);
            value = curve.Evaluate(value);
            switch(mode)
            {
                case Mode.localPosition: obj.localPosition = vector * value; break;
                case Mode.localScale: obj.localScale = Vector3.one + (vector * value); break;
                case Mode.localScaleY: obj.localScale = new Vector3(1,value,1); break;
                case Mode.localRotation: obj.localRotation = Quaternion.Euler(vector * value); break;
                case Mode.paused: break;
            }
        }
        void EventIfApplicable(float currentTimeValue)
        {
            if(eventType == EventType.none) { return; }
            // A phase lower than last frame's means the cycle wrapped, which arms the event.
            // Nothing fires in the first cycle, before the first wrap.
            if(currentTimeValue < timeLastFrame)
            {
                expectingEvent = true;
            }
            // With a marker of 0.5, a wrap from 0.9 to 0.1 arms the event, and it fires once when
            // the phase reaches 0.5.
            if (expectingEvent && currentTimeValue >= eventMarker)
            {
                if(eventType == EventType.particleBlast)
                {
                    obj.GetComponentInChildren<ParticleSystem>().Play();
                }

                expectingEvent = false;
            }

            timeLastFrame = currentTimeValue;
        }

        public enum Mode { localPosition, localScale, localScaleY, paused, localRotation }
        public enum EventType { none, particleBlast }
    }
}
