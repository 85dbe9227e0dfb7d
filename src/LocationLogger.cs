/*
 * Remembers where a battle actor stood so it can be moved elsewhere and later sent back. LogThis
 * keeps at most one logger per actor in a list the caller owns. Log snapshots a copy of the
 * actor's transform. TeleportActorTo hands the move to the Teleport method of the actor's concrete
 * type.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


[System.Serializable]
public class LocationLogger
{
    public MonoBehaviour actor;
    public Transform loggedHook;

    public void Log( MonoBehaviour a )
    {
        actor = a;
        loggedHook = HelperMonkey.CopyTransform( a.transform, true, true, true );
    }
    public void TeleportActorTo( Transform t )
    {

        TeleportActorTo( t.position, t.rotation );
    }
	public void TeleportActorTo( Vector3 position, Quaternion rotation)
    {
        if ( actor == null )
            return;
        // The comparison is on the exact runtime type, so subclasses of these three types and any
        // other actor are silently not moved.
        if( actor.GetType() == typeof( Player ) )
        {
            Player player = (Player)actor;
            player.Teleport( position, rotation );
            return;
        }
        if( actor.GetType() == typeof( OobletController ) )
        {
            OobletController oblet = ( OobletController ) actor;
            if( oblet.gameObject.name == "testMe")
            {
                Debug.Log("WHY AM I NOT BEING TELEPORTED");
            }
            oblet.Teleport( position, rotation, false );
            return;
        }
        if( actor.GetType() == typeof( NPCController ) )
        {
            Debug.Log("hello?? am i teleporting npc");
            NPCController npc = (NPCController)actor;
            npc.Teleport( position, rotation );
        }

    }
    public void ReturnToOriginal()
    {
        // This uses the snapshot taken by Log, so Log must have run first or loggedHook is null.
        TeleportActorTo( loggedHook.position, loggedHook.rotation );
    }
    static public LocationLogger LogThis(MonoBehaviour actor, List<LocationLogger> existingLogs)
    {
        // Matching is by reference. An actor already in the list keeps its first snapshot instead
        // of being re-logged at its current spot.
        for( int i=0; i< existingLogs.Count; i++)
        {
            if( existingLogs[ i ].actor == actor )
                return existingLogs[i];
        }
        LocationLogger l = new LocationLogger();
        l.Log( actor );
        existingLogs.Add( l );
        return l;
    }
}
