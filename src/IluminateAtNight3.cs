/*
 * Switches a light and two object groups on at night when the player is within range, and off
 * otherwise; outside a running game the camera is used instead of the player. Update runs Tick at
 * a random per-instance interval. Tick starts TransitionState when the wanted state differs from
 * onState and no transition is running, and TransitionState updates onState when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;

public class IluminateAtNight3 : MonoBehaviour
{
  public float distanceToEnable = 20f;

  public float _distanceToEnable
  {
    get
    {
      MetaManager.Quality setting = MetaManager.GetCurrentQuality();
      // On the two highest PC quality settings the range shrinks to 70%, so 20 becomes 14.
      if(setting == MetaManager.Quality.pc_beautiful || setting == MetaManager.Quality.pc_fantastic)
        return distanceToEnable * 0.7f;
      else
        return distanceToEnable;
    }
  }
  public float transitionSpeed = 1f;

  bool onState; // enabled or disabled
  bool transitioning;

  public Light light;
  public GameObject[] enableAtNight;
  public GameObject[] disableAtNight;

  float nextTick;

  public bool useEarlyEnd = false;

  float offset;
  bool hasLight;

  public bool useLightingSystemTimeInsteadOfGameManagerTime = false;

  void Awake()
  {
    hasLight = light != null;

    if(hasLight)
      light.range = 6f;

    // Each instance gets its own Tick interval between 0.5 and 1 second.
    offset = UnityEngine.Random.Range(.5f, 1f);

    // Setting onState to the opposite of the wanted state makes the first Tick start a transition.
    // The objects are still set right away by night alone, ignoring distance.
    onState = !ShouldOn(); // force some transitions
    ToggleObjects(IsNight());
  }

  void Update()
  {
    if(Time.time > nextTick)
    {
      nextTick = Time.time + offset;
      Tick();
    }
  }

  void Tick()
  {
    if(ShouldOn() != onState && !transitioning)
      StartCoroutine(TransitionState(ShouldOn()));
  }

  bool DistCheck()
  {
    Transform focalPoint = null;
    if(Player.instance != null)
      focalPoint = Player.instance.transform;

    if(focalPoint == null && !GameManager.I().gameRunning)
    {
      focalPoint = CameraLerp.instance.transform;
    }

    if(focalPoint == null)
      return false;

    // Compares squared distances, which avoids a square root.
    return (focalPoint.position - transform.position).sqrMagnitude <= (this._distanceToEnable * this._distanceToEnable);
  }

  bool ShouldOn()
  {
    if(!IsNight())
      return false;

    return DistCheck();
  }

  /// <summary>
  /// Night means a tick count above 1284 or below 300 (120 with useEarlyEnd). If the LightingSystem
  /// source is selected but has no instance, it is never night.
  /// </summary>
  bool IsNight()
  {
	if (useLightingSystemTimeInsteadOfGameManagerTime && LightingSystem.instance == null)
	{
		return false;
	}

    int numHours = useLightingSystemTimeInsteadOfGameManagerTime ? LightingSystem.instance.newTime : GameManager.I().timeOfDayInTicks;

    if(numHours > 1284f)
      return true;

    int earlyEnd = useEarlyEnd ? 120 : 300;

    return numHours < earlyEnd;
  }

  IEnumerator TransitionState(bool to)
  {
    transitioning = true;

    Debug.Log("transitioning to state " + to);

    // Turning on enables the light and objects at once, then waits while the intensity rises.
    // Turning off waits for the intensity to reach 0 before disabling the light and objects. The
    // extra 0.1 s gives the tween time to finish.
    if(to)
    {
      if(hasLight)
      {
        light.enabled = true;
        light.ZKintensityTo(1f, transitionSpeed).start();
      }

      ToggleObjects(true);
      yield return new WaitForSeconds(transitionSpeed + 0.1f);
    }
    else
    {
      if(hasLight)
        light.ZKintensityTo(0f, transitionSpeed).start();
      yield return new WaitForSeconds(transitionSpeed + 0.1f);

      if(hasLight)
        light.enabled = to;
      ToggleObjects(to);
    }

    // onState changes only here at the end; until then the transitioning flag keeps Tick from
    // starting a second coroutine.
    transitioning = false;

    onState = to;
  }

  void ToggleObjects(bool isNight)
  {
    if(enableAtNight != null)
      for(int i = 0; i < enableAtNight.Length; i++)
        enableAtNight[i].SetActive(isNight);

    if(disableAtNight != null)
      for(int i = 0; i < disableAtNight.Length; i++)
        disableAtNight[i].SetActive(!isNight);
  }
}
