using UnityEngine;
/// <summary>
/// Records its instance and opens the save directory on request.
/// </summary>
public class UI_ExperimentalInfo : UI_Panel, IRecordInstance
{
	public static UI_ExperimentalInfo instance;
	public void RecordInstance() { instance = this;}

    public void OpenFileLoc()
    {
        UI_Settings.OpenSaveDirectory();
    }
}
