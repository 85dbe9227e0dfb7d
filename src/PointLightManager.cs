/*
 * Keeps only the point lights nearest the player lit. Awake wraps each point light from
 * lightsInScene in a holder. Every frame, Update measures each holder's distance to the player and
 * sorts them nearest first. It then eases the closest maxLights toward the target intensity and
 * the rest toward zero.
 */
using UnityEngine;

public class PointLightManager : MonoBehaviour
{
    public int maxLights = 3;
    public float lerpSpeed = 10f;
    public float intensity = 1f;
    public Light[] lightsInScene;
    public LightHolder[] pointLights;

    void Awake()
    {
        var tempList = new System.Collections.Generic.List<LightHolder>();
        // Non-point lights are dropped here and never managed.
        for (int i = 0; i < lightsInScene.Length; i++)
        {
            if (lightsInScene[i].type == LightType.Point)
            {
                var l = new LightHolder();
                tempList.Add(l);
                l.pointLight = lightsInScene[i];
            }
        }
        pointLights = tempList.ToArray();
    }

    void Update()
    {
        if (Player.HasInstance == false)
        {
            return;
        }

        for (int i = 0; i < pointLights.Length; i++)
        {
            pointLights[i].distance = Vector3.Distance(Player.instance.transform.position, pointLights[i].pointLight.transform.position);
        }

        SortByDistance();

        for (int i = 0; i < pointLights.Length; i++)
        {
            pointLights[i].close = (i < (maxLights)) ? true : false;
            // Lerp by deltaTime × lerpSpeed closes a fraction of the remaining gap each frame. At
            // 60 fps with speed 10, that fraction is about 0.17.
            pointLights[i].pointLight.intensity = Mathf.Lerp(pointLights[i].pointLight.intensity, (pointLights[i].close) ? intensity : 0f, Time.deltaTime * lerpSpeed);
            // A light is disabled once its intensity is 0.01 or below, and enabled again as soon
            // as it rises above that.
            pointLights[i].pointLight.enabled = pointLights[i].pointLight.intensity > 0.01f;
        }
    }

    void SortByDistance()
    {
        System.Array.Sort(pointLights, delegate (LightHolder x, LightHolder y) {
            return x.distance.CompareTo(y.distance);
        });
    }

    [System.Serializable]
    public class LightHolder
    {
        public Light pointLight;
        public bool close;
        public float distance;
    }

}
