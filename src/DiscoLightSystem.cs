/*
 * Drives a ring of cloned spot lights that change colour, aim and brightness in time with the
 * music. Start clones srcLight into a quality-dependent number of lights and starts two
 * coroutines. Tick calls Tock once per tempo-scaled interval to choose which lights are lit, their
 * colours and where they aim. RegularTick rolls once a second for a state change, which Tock
 * applies on its next call. Update eases every light toward those targets at the current State's
 * speeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiscoLightSystem : MonoBehaviour
{
    /// <summary>
    /// Every light is forced off while the game is in any of these states; a null array blocks
    /// nothing.
    /// </summary>
    public GameManager.GameState[] dontUseDuringModes;
    public Transform discoDown;
    public bool notForBattle;
    public Color[] colors;
    public DiscoLight[] discoLights;
    public GameObject srcLight;
    public bool somethingFocusedOn;
    public float radius;
    State currentState;
    public State[] states;
    [System.Serializable]
    public class State
    {
        public float movementLerpSpeed;
        public float fadeLerpSpeed;
        public float tickTime;
        /// <summary>
        /// Scales the base tick by tempo relative to 120 BPM: tickTime 0.5 gives 0.5 s at 120 BPM
        /// and 0.25 s at 240 BPM.
        /// </summary>
        public float TickTime()
        {
            var bpm = ManagerSingleton<MusicManager>.I().currentBPM;
            return tickTime * (120f / bpm);
        }
    }
    public enum Mode
    {
        bright,
        dim,
        off,
    }
    [System.Serializable]
    public class DiscoLight
    {
        public Light light;
        public bool enabled;
        public Transform focusedOn;
        public Mode mode;
        public MeshRenderer cone;
        public Vector3 lookPos;
        /// <summary>
        /// Eased brightness from 0 to 1; Lerp pulls it toward 1 while enabled and toward 0 after
        /// Off.
        /// </summary>
        public float onAmount;
        Material coneMat;
        public bool lookDown;
        public void Off()
        {
            enabled = false;
        }
        public void Color(Color c)
        {
            enabled = true;
            light.color = c;
        }
        /// <summary>
        /// Real pixel lights are switched on only at pc_fantastic quality; at other levels only the
        /// cone mesh shows.
        /// </summary>
        bool AllowPixelLightsInBattle()
        {
            if (MetaManager.GetCurrentQuality() == MetaManager.Quality.pc_fantastic)
                return true;
            return false;
        }
        /// <summary>
        /// Below 0.1 both light and cone are hidden. Above it, onAmount 0.5 gives intensity 1.5 and
        /// a cone tint of the light colour times 0.1.
        /// </summary>
        void ApplyOnAmount()
        {
            var on = onAmount > 0.1f;
            light.enabled = AllowPixelLightsInBattle() ? on : false;
            cone.enabled = on;
            if (!on) return;
            light.intensity = 3 * onAmount;
            SetMatColor(light.color * 0.2f * onAmount);
        }
        void SetMatColor(Color color)
        {
            var mat = GetConeMat();
            mat.SetColor("_TintColor", color);
        }
        /// <summary>
        /// Clones the shared cone material on first use, so each light tints its own copy rather
        /// than every cone sharing the original.
        /// </summary>
        Material GetConeMat()
        {
            if (coneMat == null)
            {
                coneMat = GameObject.Instantiate(cone.sharedMaterial);
                cone.sharedMaterial = coneMat;
            }
            return coneMat;
        }
        /// <summary>
        /// Aims between a point 4 units below the light (distance 0) and the dd transform (distance
        /// 1); Vector3.Lerp clamps values outside 0–1.
        /// </summary>
        public void LookInward(float distance, Vector3 centrePoint, Transform dd)
        {
            lookDown = false;
            Vector3 pointDown = light.transform.position;
            pointDown = pointDown - (Vector3.up * 4);
            Vector3 goal = dd.position;
            lookPos = Vector3.Lerp(pointDown, goal, distance);
        }
        /// <summary>
        /// Called every frame. A focus target overrides lookPos, and rotation and brightness ease
        /// by deltaTime times the given speeds, so higher speeds snap faster.
        /// </summary>
        public void Lerp(float lerpSpeed, float fadeLerp)
        {
            if (lookDown)
            {
                lookPos = light.transform.position + Vector3.down;
            }
            var rot = Quaternion.LookRotation(lookPos - light.transform.position);
            if (focusedOn != null)
            {
                rot = Quaternion.LookRotation(focusedOn.position - light.transform.position);
            }
            light.transform.rotation = Quaternion.Lerp(light.transform.rotation, rot, Time.deltaTime * lerpSpeed);
            onAmount = Mathf.Lerp(onAmount, enabled ? 1 : 0, Time.deltaTime * fadeLerp);
            ApplyOnAmount();
        }

        public void LookDown()
        {
            lookDown = true;
        }
    }
    int NumberOfLights()
    {
        switch(MetaManager.GetCurrentQuality())
        {
            case MetaManager.Quality.pc_fastest:
            case MetaManager.Quality.pc_fast:
            case MetaManager.Quality.pc_simple:
            case MetaManager.Quality.nintendoSwitch:
                return 6;
            case MetaManager.Quality.pc_good:
                return 10;
            default:
                return 14;
        }
    }
    /// <summary>
    /// Clones srcLight under the same parent and spaces the clones evenly on a horizontal circle of
    /// the given radius, so 6 lights sit 60 degrees apart. Each clone needs a child named "cone"
    /// with a MeshRenderer.
    /// </summary>
    void MakeLights()
    {
        discoLights = new DiscoLight[NumberOfLights()];
        for (int i = 0; i < discoLights.Length; i++)
        {
            
            discoLights[i] = new DiscoLight();
            var newLight = GameObject.Instantiate(srcLight).transform;
            newLight.parent = srcLight.transform.parent;
            newLight.localPosition = Quaternion.Euler(0, i * (360f / discoLights.Length), 0) * (Vector3.forward * radius);
            discoLights[i].light = newLight.gameObject.GetComponent<Light>();
            discoLights[i].cone = discoLights[i].light.transform.Find("cone").gameObject.GetComponent<MeshRenderer>();
        }
    }
    public float chanceOfChangeState;
    static DiscoLightSystem battleArena;
    void Start()
    {
        // These lines overwrite the first two states' tick lengths, so states must hold at least
        // two entries.
        states[0].tickTime = 0.5f;
        states[1].tickTime = 1;
        MakeLights();
        StartCoroutine(Tick());
        StartCoroutine(RegularTick());
    }

    IEnumerator Tick()
    {
        while(true)
        {
            Tock();
            yield return new WaitForSeconds(currentState.TickTime());
        }
    }
    IEnumerator RegularTick()
    {
        while(true)
        {
            RegularTock();
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Once a second, chanceOfChangeState out of 100 raises the flag; the switch itself waits for
    /// the next Tock.
    /// </summary>
    void RegularTock()
    {
        if (HelperMonkey.PercentBasedChance(chanceOfChangeState, 100))
        {
            readyToChangeState = true;
        }
    }
    bool readyToChangeState;
    /// <summary>
    /// The result is cached once found. A lone system is returned even if marked notForBattle;
    /// otherwise the first unmarked one is used. A null result is not cached, so the search repeats
    /// on the next call.
    /// </summary>
    public static DiscoLightSystem BattleArena()
    {
        if (battleArena != null)
            return battleArena;
        var dls = FindObjectsOfType<DiscoLightSystem>();
        if (dls.Length == 1)
        {
            battleArena = dls[0];
            return battleArena;
        }
        for (int i = 0; i < dls.Length; i++)
        {
            if(!dls[i].notForBattle)
            {
                battleArena = dls[i];
                return battleArena;
            }
        }
        return null;
    }

    /// <summary>
    /// Shuffles the lights, then pairs them one-to-one with the objects; objects beyond the light
    /// count are skipped, as are null entries.
    /// </summary>
    public void FocusOnThese<T>(T[] objects) where T : MonoBehaviour
    {
        somethingFocusedOn = true;
        HelperMonkey.RandomizeBuiltinArray(discoLights);
        for (int i = 0; i < objects.Length; i++)
        {
            if (HelperMonkey.OutOfRange(i, discoLights.Length))
                continue;
            if (discoLights[i] == null)
                continue;
            if (objects[i] == null)
                continue;
            discoLights[i].focusedOn = objects[i].transform;
        }
    }
    public void FocusOnNothing()
    {
        somethingFocusedOn = false;
        foreach (var disc in discoLights)
        {
            disc.focusedOn = null;
        }
    }

    public NumberLibrary.MinMax angleR;
    Color GetRandomColor(bool darken)
    {
        return colors[Random.Range(0, colors.Length)] * (darken ? 0.5f : 1); ;
    }

    void Update()
    {
        if (currentState == null)
            return;
        foreach (var disco in discoLights)
        {
            disco.Lerp(currentState.movementLerpSpeed, currentState.fadeLerpSpeed);
        }
    }
    public bool paused;
    /// <summary>
    /// Toggles rather than sets; while paused, ModeCheck turns every light off at each tick.
    /// </summary>
    public void Pause()
    {
        paused = !paused;
    }
    void ChangeState()
    {
        readyToChangeState = false;
        currentState = states[Random.Range(0, states.Length)];
    }

    /// <summary>
    /// Reshuffles on every tick so a different random subset is lit. Focused lights go bright. Of
    /// the rest, indices 0 and 1 (i &lt;= 1) light up, dim while anything is focused and bright
    /// otherwise, and all others go off.
    /// </summary>
    void Tock()
    {
        if (readyToChangeState || currentState == null)
            ChangeState();
        var amountOfBrightLights = 1;
        HelperMonkey.RandomizeBuiltinArray(discoLights);
        for (int i = 0; i < discoLights.Length; i++)
        {
            var disco = discoLights[i];
            disco.mode = Mode.off;
            if (disco.focusedOn != null)
            {
                disco.mode = Mode.bright;
            } else
            {
                if (somethingFocusedOn)
                {
                    disco.mode = i <= amountOfBrightLights ? Mode.dim : Mode.off;
                } else
                {
                    disco.mode = i <= amountOfBrightLights ? Mode.bright : Mode.off;
                }
            }
            if (!ModeCheck())
            {
                disco.mode = Mode.off;
            }
            if (disco.mode == Mode.off)
            {
                disco.Off();
            } else
            {
                var c = GetRandomColor(disco.mode == Mode.dim);
                disco.Color(c);
                // Lit lights point straight down 90 percent of the time; otherwise they aim toward
                // discoDown by a random fraction from angleR.
                if (HelperMonkey.PercentBasedChance(90, 100))
                {
                    disco.LookDown();
                } else
                {
                    disco.LookInward(angleR.Get(), transform.position, discoDown);
                }
            }
        }
    }
    bool ModeCheck()
    {
        if (paused)
            return false;
        if (dontUseDuringModes == null)
            return true;
        for (int i = 0; i < dontUseDuringModes.Length; i++)
        {
            if(dontUseDuringModes[i] == ServiceSingleton<GameManager>.I().currentState)
            {
                return false;
            }
        }
        return true;
    }
}
