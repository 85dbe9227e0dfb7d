/*
 * Floats a progress meter over each registered PlacedItemInteractor. MeImHere and RemoveMeter keep
 * piis and the meters list the same length, so meter i belongs to item i. Each frame, Update
 * positions and fills every meter from that item's pwi2 processor state.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_ProgressMeters : UI_Panel, IRecordInstance
{
    public static UI_ProgressMeters instance;

    public UI_List meters;

    List<PlacedItemInteractor> piis;

    public Vector3 worldOffset;
    public Vector3 screenOffset;

    public Canvas canvas;

    Camera cam;


    /// <summary>
    /// registers a placed item so that it gets a progress meter
    /// </summary>
    /// <param name="pii"></param>
    public void MeImHere(PlacedItemInteractor pii)
    {


        if (piis == null)
        {
            piis = new System.Collections.Generic.List<PlacedItemInteractor>();
        }

        piis.Add(pii);
        meters.ResizeTo(piis.Count);
    }

    public void RemoveMeter(PlacedItemInteractor pii)
    {
        if (piis != null)
        {
            piis.Remove(pii);
            meters.ResizeTo(piis.Count);
        }
    }

    void Update()
    {
        if (piis == null)
        {
            return;
        }

        bool needToFilter = false;
        for (int i = 0; i < piis.Count; i++)
        {
            if (piis[i] == null)
            {
                needToFilter = true;
                continue;
            }

            MeterUpdate((RectTransform)meters.items[i].transform, piis[i]);
        }

        if (needToFilter)
        {
            RefreshList();
        }
    }

    void MeterUpdate(RectTransform meterRoot, PlacedItemInteractor pii)
    {
        bool shouldBeActive = true;

        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
        {
            shouldBeActive = false;
        }

        if (shouldBeActive)
        {

            // A meter shows only in the normal game state, when the item and its processor exist
            // and either input or output holds something.
            if (pii == null || pii.pwi2 == null || (pii.pwi2.InputEmpty() && pii.pwi2.OutputEmpty()))
            {
                shouldBeActive = false;
            }

        }

        meterRoot.gameObject.SetActive(shouldBeActive);

        if (!shouldBeActive)
        {
            return;
        }

        // Divides screen pixels by the canvas scale factor to get canvas units. Example: screen x
        // 800 with scaleFactor 2 gives 400, plus screenOffset.
        meterRoot.anchoredPosition = ScreenPosition(pii.transform.position + worldOffset) / canvas.scaleFactor + screenOffset;

        UI_LinearMeter meter = meterRoot.transform.Find("meter/meter").GetComponent<UI_LinearMeter>();
        float percent = pii.pwi2.processor_progress;
        // Progress is a fraction of 1; values at or below 0.01 go through HardSet instead of
        // SetValues.
        if (percent > 0.01f)
        {
            meter.SetValues(percent, 1);
        }
        else
        {
            meter.HardSet(percent, 1);
        }


        // The amount label shows only when there is output, and the output sprite is greyed out
        // while the output is empty.
        meterRoot.transform.Find("meter/processorStuff/amt").gameObject.SetActive(!pii.pwi2.OutputEmpty());
        meterRoot.transform.Find("meter/processorStuff/amt").GetComponentInChildren<TMPro.TMP_Text>().text = pii.pwi2.OutputEmpty() ? "0" : pii.pwi2.processor_outputItems.amount.ToString();
        meterRoot.transform.Find("meter/processorStuff/sprite").GetComponent<UnityEngine.UI.Image>().sprite = UI_Processor.OutputOf(pii.pwi2).sprite;
        GraphicsLibrary.GreyOut(meterRoot.transform.Find("meter/processorStuff/sprite").gameObject, pii.pwi2.OutputEmpty(), true, false);

    }

    void RefreshList()
    {

    }

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// translate 3d position into a 2d position
    /// </summary>
    /// <param name="worldPosition"></param>
    /// <returns></returns>
    Vector3 ScreenPosition(Vector3 worldPosition)
    {
        // Caches Camera.main; with no camera the meter is placed at the origin.
        if (!cam)
        {
            cam = Camera.main;
        }

        if (!cam)
        {
            return new Vector3(0, 0, 0);
        }

        return cam.WorldToScreenPoint(worldPosition);
    }
}
