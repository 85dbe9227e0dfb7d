/*
 * Draws the player's energy and stamina bars and sizes them in proportion to the energy cap.
 * Refresh and StaminaMeter both recompute each bar's width from EnergyCap times the scaled width
 * multiplier. They then push values either instantly (hardSet) or through the meter's normal
 * SetValues. A single static "modular" instance is created from a prefab and is the only copy
 * whose Update runs. That instance refreshes both bars every frame and slides itself off screen
 * once its display deadline passes.
 */
using UnityEngine;

public class EnergyMeter : MonoBehaviour {
    public RectTransform energyMeter_bg;
    public UI_LinearMeter energyMeter;
    public UI_LinearMeter energyMeter2;
    public UI_LinearMeter energyMeter_max;
    public UI_LinearMeter energyMeter3;
    public TMPro.TMP_Text energyText;
    public float widthMultiplier = 3f;
    public int meterPadding;

    public RectTransform staminaMeter_bg;
    public UI_LinearMeter staminaMeter;

    static EnergyMeter modularInstance;
    float modular_showEnergyUntil;
    bool modular_energyShowing;

    float energyDepth;

    public GameObject overtiredIndicator;

    /// <summary>
    /// Example: the default widthMultiplier of 3 gives 1.8 px per energy point here.
    /// </summary>
    float WidthMultiplier()
    {
        return widthMultiplier * 0.5999999f;
    }

    public void Refresh(bool hardSet = false)
    {
        // A missing overtired indicator only logs an error, so the rest of the refresh still runs.
        try { overtiredIndicator.SetActive(NumberLibrary.TimeSinceSleptMultiplier() < 0.4f); }
        catch { Debug.LogError("no overtired indicator set up?"); }

        if(hardSet && modularInstance == this)
            Debug.Log("who is hard setting me??");

        float energyAmount = ManagerSingleton<InventoryManager>.I().currentPlayerEnergy;
        energyText.text = energyAmount.ToString("0") + "\uF0E7";
        // The text's parent container shows only at 25 energy or less.
        energyText.transform.parent.gameObject.SetActive(energyAmount <= 25f);
        // Example: a cap of 100 with the default multiplier gives round(180) = 180 px for the
        // background. The inner meters are 180 minus meterPadding wide.
        int maxSize = Mathf.RoundToInt(NumberLibrary.PlayerCharacterProperties.EnergyCap() * WidthMultiplier());
        energyMeter_bg.sizeDelta = new Vector2(maxSize, 43);

        energyMeter.fullSize = new Vector2(maxSize - meterPadding, 29f);
        energyMeter2.fullSize = energyMeter.fullSize;
        energyMeter3.fullSize = energyMeter.fullSize;
        energyMeter_max.fullSize = energyMeter.fullSize;

        // All four bars share the same maximum, PlayerEnergySize(false). The three current-energy
        // bars get the current amount, while energyMeter_max gets PlayerEnergySize(true) as its
        // value.
        int meterSize = NumberLibrary.PlayerEnergySize(false);
        MeterSet(energyMeter   ,energyAmount, meterSize, hardSet);
        MeterSet(energyMeter3  ,energyAmount, meterSize, hardSet);
        MeterSet(energyMeter2  ,energyAmount, meterSize, hardSet);
        MeterSet(energyMeter_max,NumberLibrary.PlayerEnergySize(true), meterSize, hardSet);
    }

    public void MeterSet(UI_LinearMeter meter, float v, float mv, bool hardSet)
    {
         if(hardSet) meter.HardSet(v,mv);
         else
         {
            meter.SetValues(v, mv);
         }
    }

    public void StaminaMeter(bool hardSet = false)
    {
        if(ManagerSingleton<InventoryManager>.I().exhausted)
        {
            staminaMeter.colors = new Color[] { HelperMonkey.HexToColor(0xff5545), HelperMonkey.HexToColor(0xff5545) };
        }
        else
        {
            staminaMeter.colors = new Color[] { HelperMonkey.HexToColor(0x6a45ff), HelperMonkey.HexToColor(0x47b3ff) };
        }
        // Uses the same width formula as the energy bar, so both bars line up at every cap.
        int maxSize = Mathf.RoundToInt(NumberLibrary.PlayerCharacterProperties.EnergyCap() * WidthMultiplier());
        staminaMeter_bg.sizeDelta = new Vector2(maxSize, 26);
        staminaMeter.fullSize = new Vector2(maxSize - meterPadding, 12);
        MeterSet(staminaMeter,ManagerSingleton<InventoryManager>.I().stamina, NumberLibrary.PlayerEnergySize(false), hardSet);
    }

    RectTransform offPosition { get { return transform.parent.parent.Find("offScreen") as RectTransform; } }
    RectTransform onPosition { get { return transform.parent.parent.Find("onScreen") as RectTransform; } }
    /// <summary>
    /// Creates the instance from the prefab only the first time. Later calls return the cached one
    /// regardless of the transform or prefab passed.
    /// </summary>
    internal static EnergyMeter ModularInstance(Transform transform, GameObject prefab)
    {
        if(modularInstance == null)
        {
            modularInstance = Instantiate(prefab, transform).GetComponentInChildren<EnergyMeter>();
        }
        return modularInstance;
    }
    /// <summary>
    /// Reads the static modularInstance, so ModularInstance must have run first. Both bars are
    /// hard-set and the panel is placed off screen at once.
    /// </summary>
    public void Modular_Init()
    {
        StaminaMeter(true);
        modularInstance.Refresh(true);
        ManagerSingleton<UIManager>.I().SlideSection_Instant(transform.parent, offPosition, false);
    }

    /// <summary>
    /// Turning on slides the parent from the off to the on position and sets the hide deadline
    /// duration seconds ahead in unscaled time. Turning off slides the other way and leaves the
    /// deadline unchanged.
    /// </summary>
    internal void Modular_DoDisplay(bool onOrOff, float duration)
    {
        if(onOrOff)
        {
            modular_showEnergyUntil = Time.unscaledTime + duration;
        }
        ManagerSingleton<UIManager>.I().SlideSection(transform.parent, onOrOff ? offPosition : onPosition, onOrOff ? onPosition : offPosition, onOrOff);
        modular_energyShowing = onOrOff;
    }

    void Update()
    {
        if (modularInstance == null || modularInstance != this) return;

        Refresh();
        StaminaMeter();

        // The showing flag guards the hide, so the slide-out runs once rather than every frame
        // after the deadline.
        if (Time.unscaledTime > modular_showEnergyUntil)
        {
            if (!modular_energyShowing) return;
            Modular_DoDisplay(false, 0f);
        }
    }
}
