/*
 * Asks WorldManager to refresh linked town projects when the Mamoonia project is done.
 */
using UnityEngine;

public class TP_EventHandler_Mamoonia : TP_EventHandler
{
    public override void OnDone()
    {
        ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
    }
}
