/*
 * Records the cutscene frame panel as a static instance, so CloseLatest can close it unless it is
 * already closing.
 */
using UnityEngine;




public class UI_CutsceneFrame : UI_Panel, IRecordInstance
{
    public static UI_CutsceneFrame instance;
    public void RecordInstance()
    {
        instance = this;
    }



    public static void CloseLatest()
    {
        if(instance==null){return;}
        if(instance.closing){return;}
        instance.BeginClose();
    }   
}
