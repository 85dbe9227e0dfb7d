/*
 * Petition page whose content follows the Oobnet event state. On the first visit it plays a timed
 * signing sequence, force-closes the modal and advances the state. After the petition is completed
 * it plays the ending: the counter rises to 100, comments appear, particles play and a response
 * panel opens. Later states show the final comments at 100 along with a message notification.
 * Comments are clones of the hidden listEntry template.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;

public class UI_OobnetPetition : UI_OobnetPage, IRecordInstance
{
    public static UI_OobnetPetition instance;

    public FlipCounter signatureCounter; // 0-100.

    public Transform listTransform;
    public GameObject listEntry;
    public UnityEngine.UI.Button messageButton;
    public GameObject notificationObj;
    [TextArea(2,3)]
    public string[] introComments;

    
    [TextArea(2,3)]
    public string[] endPremadeComments;

    [TextArea(2,3)]
    public string[] endComments;

    public ParticleSystem[] celebrateParticleEffects;
    public AudioSequence messageSound;
    public AudioSequence celebrateSound;
    public AudioSequence notificationSound;

    public void RecordInstance()
    {
        instance = this;
    }

    public string[] introComments_obj
    {
        get
        {
            // Each access builds a fresh localized array from the inspector strings; later code
            // reads indices 0 and 1, so each comment array needs at least two entries.
            return TextObject.CreateArray("UI_Oobnet/petitionComments_intro", introComments).ToStrings();
        }
    }

    public string[] endComments_obj
    {
        get
        {
            return TextObject.CreateArray("UI_Oobnet/petitionComments_end", endComments).ToStrings();
        }
    }
    
    public string[] endPremadeComments_obj
    {
        get
        {
            return TextObject.CreateArray("UI_Oobnet/petitionComments_endPremade", endPremadeComments).ToStrings();
        }
    }


    public override void Init()
    {
        UpdateAddressBar(UI_Oobnet_Purchase.petitionAddress.ToString());
        base.Init();
        // The template is hidden so that only clones made by SpawnComment appear in the list.
        listEntry.SetActive(false);

        messageButton.interactable = false;
        notificationObj.SetActive(false);

        switch(EventChain_Oobnet.GetES())
        {
            case EventChain_Oobnet.EventState.seeOobnetFirstTime:
                StartCoroutine(SignatureStartCutscene());
                break;
            case EventChain_Oobnet.EventState.lookAtCompletedPetition:
                StartCoroutine(SignatureEndCutscene());
                break;
            case EventChain_Oobnet.EventState.oobnetMessage:
                // In oobnetMessage the counter jumps straight to 100 without animating, and the
                // message button is only enabled after MessageNotification's delay.
                signatureCounter.SetNumber(100);

                SpawnComment(endComments_obj[0], false, NPCName.portforward_futhum);
                SpawnComment(endComments_obj[1], false, NPCName.mamoonia_kropredy);

                StartCoroutine(MessageNotification());
                break;
            // In the done state no counter value, comments or notification are set.
            case EventChain_Oobnet.EventState.done:
                break;
            case EventChain_Oobnet.EventState.openMine:
            case EventChain_Oobnet.EventState.findMineEntrance:
            // These states and any unlisted one show the same final comments, but the notification
            // appears at once, the message panel opens immediately, and messageButton stays
            // disabled.
            default:
                signatureCounter.SetNumber(100);

                SpawnComment(endComments_obj[0], false, NPCName.portforward_futhum);
                SpawnComment(endComments_obj[1], false, NPCName.mamoonia_kropredy);


                notificationObj.SetActive(true);
                ManagerSingleton<UIManager>.I().GetPanel<UI_Oobnet_PetitionMessage>().Init();
                break;
        }
    }

    IEnumerator MessageNotification()
    {
        yield return new WaitForSecondsRealtime(0.3f);
        ServiceSingleton<AudioManager>.I().PlaySequence(notificationSound);
        messageButton.interactable = true;
        notificationObj.SetActive(true);
    }
        

    IEnumerator SignatureStartCutscene()
    {
        // Stops TryBackOobnet during the sequence; it is not reset here because the modal is
        // force-closed at the end.
        canClose = false;
        yield return new WaitForSecondsRealtime(1f);

        ManagerSingleton<UIManager>.I().GetPanel<UI_Oobnet_SignNotif>().Init(2f);

        yield return new WaitForSecondsRealtime(2.35f);
        // Timeline in realtime seconds: the notification opens at 1 for 2 seconds, the counter
        // goes up by two at 3.35, comments appear at 4.65 and 5.95, and the modal closes at 7.95.
        signatureCounter.IncrementNumber();
        signatureCounter.IncrementNumber();

        yield return new WaitForSecondsRealtime(1.3f);

        SpawnComment(introComments_obj[0], true, NPCName.nullwhere_nilda);

        yield return new WaitForSecondsRealtime(1.3f);

        SpawnComment(introComments_obj[1], true, NPCName.mamoonia_downmark);

        yield return new WaitForSecondsRealtime(2f);

        if (UI_OobnetModal.instance)
        {
            UI_OobnetModal.instance.ForceCloseOobnet(true);
        }
        // The state advances after the forced close has begun; ForceCloseOobnet(true) means action
        // subscribers receive false.
        EventChain_Oobnet.instance.SetES(EventChain_Oobnet.EventState.sawOobnetPetition);
    }


    IEnumerator SignatureEndCutscene()
    {
        // spawn premade comments
        canClose = false;

        foreach (var premade in endPremadeComments_obj)
        {
            SpawnComment(premade, true, NPCName.nobody);
        }

        // Starting at 98, the two increments below bring the counter to 100, the value the other
        // states set directly.
        signatureCounter.SetNumber(98);


        yield return new WaitForSecondsRealtime(1f);
        signatureCounter.IncrementNumber();
        signatureCounter.IncrementNumber();

        yield return new WaitForSecondsRealtime(1.3f);

        // Each later comment waits 1.3 seconds after the one before.
        SpawnComment(endComments_obj[0], true, NPCName.portforward_futhum);

        yield return new WaitForSecondsRealtime(1.3f);

        SpawnComment(endComments_obj[1], true, NPCName.mamoonia_kropredy);

        yield return new WaitForSecondsRealtime(2f);

        // celebrate
        foreach (var vfx in celebrateParticleEffects)
        {
            vfx.Play();
        }

        ServiceSingleton<AudioManager>.I().PlaySequence(celebrateSound);

        yield return new WaitForSecondsRealtime(2f);
        ManagerSingleton<UIManager>.I().GetPanel<UI_Oobnet_OCHResponse>().Init();
    }

    public void SpawnComment(string commentText, bool playSound = true, NPCName fromWhom = NPCName.nobody)
    {
        // Each clone is parented under listTransform, so new comments are added after existing
        // ones.
        GameObject newEntry = Instantiate(listEntry, listTransform);

        newEntry.SetActive(true);
        newEntry.transform.Find("CommentEntry/CommentText").GetComponent<TMP_Text>().text = commentText;
        // The signature comes from static NPC data, and premade comments use NPCName.nobody.
        newEntry.transform.Find("CommentSignature").GetComponent<TMP_Text>().text = StaticNPCData.Get(fromWhom).npcName_obj;

        if (playSound)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(messageSound);
        }
    }

    public void CheckMessages()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_Oobnet_PetitionMessage>().Init();
    }
}
