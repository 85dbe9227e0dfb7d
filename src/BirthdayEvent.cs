/*
 * Puts birthday hats on NPCs and on following ooblets, and sends a one-time mail on the game's
 * anniversary date. BirthdayHatShould checks for the anniversary and for being in the new
 * Badgetown region. BirthdayHatRefresh instead follows whatever flag its caller passes, and keeps
 * NPCController.wearingBirthdayHat in step with the attached hat object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OobSave;

public class BirthdayEvent : MonoBehaviour
{   
    public static void BirthdayHatRefresh(bool should, NPCController npc) {
        // Returns early when the NPC is already in the requested state, so repeated calls never
        // attach a second hat or destroy one twice.
        if(npc.wearingBirthdayHat == should) {
            return;
        }

        if(!should) {
            if(npc.wornBirthdayHat != null) {
                Destroy(npc.wornBirthdayHat);
            }
        } else {
            Vector3 pos = GraphicsLibrary.Get().hat_pos;
            Vector3 rot = Vector3.zero;
            float scale = GraphicsLibrary.Get().hat_scale;

            // Only zuffle overrides the library position and adds a forward tilt; every other NPC
            // keeps the default placement and scale.
            switch(npc.whom) {
                case NPCName.zuffle:
                    pos = new Vector3(0f, 0.0358f, 0.0084f);
                    rot = new Vector3(13.811f, 0f, 0f);
                    break;
                case NPCName.polt:
                    break;
                default:
                    break;
            }

            GameObject newPrefab = Instantiate(GraphicsLibrary.Get().birthdayHatForNPCs);
            npc.wornBirthdayHat = npc.AttachSpecialAccessory(newPrefab, pos, rot, scale);
        }

        npc.wearingBirthdayHat = should;
    }

    public static void PlaceBirthdayHat(List<OobletAccessory> originalAccessories, OobletStats stats) {
        if(!BirthdayHatShould()) {
            return;
        }
        if(stats.status != OobletStats.Status.npcfollowing) {
            return;
        }

        // An existing hat wins: the birthday hat is added to the list in place only when no hat
        // accessory is already present.
        for(int i=0; i<originalAccessories.Count; i++) {
            if(originalAccessories[i].type == OobletAccessory.AccessoryType.hat) {
                return;
            }
        }

        originalAccessories.Add(GraphicsLibrary.Get().birthdayHatForOoblets);
    }
    
    public static void SendMail() {
        if(!GameManager.AnniversaryDate()) {
            return;
        }

        SendableMailData mail = QuestLibrary.Get().scheduledMail_badgetownBirthday;
        if(mail.EverSent()) { return;}

        mail.Send(NPCName.tinstle);
    }

    internal static bool BirthdayHatShould()
    {
        return GameManager.AnniversaryDate() && RegionLog.SubSceneToRegionScene(GameManager.I().WhatSceneAreWeIn()) == SceneTag.newBadgetown_whitebox;
    }
}
