/*
 * Spreads particle emission over the child boxes of the scene object named particlePos. Awake
 * makes one UI_List item per child, sizes its particle shape to the child's scale, and weights it
 * by the child's volume. SetAmount splits a total rate across the systems by those weights, and
 * does nothing if particlePos was not found.
 */
using UnityEngine;

public class InteriorParticleSystem : MonoBehaviour {
    public UI_List list;
    private Transform root;
    private bool initialized;
    private ParticleSystem[] ps;
    private float[] proportions;

    void Awake () {
      var pos = GameObject.Find("particlePos");
      if(pos == null) return;
      root = pos.transform;

      if(root == null) return;

      list.ResizeTo(root.childCount);
      initialized = true;
      ps = new ParticleSystem[root.childCount];
      proportions = new float[ps.Length];
      float sum = 0;
      for(int i = 0; i < proportions.Length; i++){
        sum += Vol(root.GetChild(i).localScale);
      }

      for(int i = 0; i < list.items.Length; i++){
        // Each item goes to its child's position plus the item's own local offset.
        list.items[i].transform.position = root.GetChild(i).position + list.items[i].transform.localPosition;
        ps[i] = list.items[i].GetComponent<ParticleSystem>();
        var shape = ps[i].shape;
        shape.scale = root.GetChild(i).localScale;
        // Each system's share of the total volume; boxes with volumes 2 and 6 get 0.25 and 0.75,
        // so SetAmount(40) gives 10 and 30.
        proportions[i] = Vol(root.GetChild(i).localScale) / sum;
      }
    }

    public float Vol(Vector3 src){
      return src.x * src.y * src.z;
    }

    public void SetAmount(float amount){
      if(!initialized) return;
      for(int i = 0; i < ps.Length; i++){
        SetAmount(ps[i], proportions[i] * amount);
      }
    }

    /// <summary>
    /// Writes amount as the maximum constant of the emission rate over time; rateOverTime is a
    /// struct copy, so it is assigned back for the change to apply.
    /// </summary>
    public void SetAmount(ParticleSystem sys, float amount){
      var emission = sys.emission;
      var rate     = emission.rateOverTime;
      rate.constantMax = amount;
      emission.rateOverTime = rate;
    }
}
