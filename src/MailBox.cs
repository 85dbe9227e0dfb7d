/*
 * Mailbox interactable that can be used whenever the inventory's mail2 list holds a deliverable
 * letter. Interacting opens the first such letter in a mail panel and removes it from the list.
 * While a letter waits, Update keeps the open animation running and one particle effect alive, and
 * stops both otherwise. Every lookup first removes duplicate letters whose template asks for that.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MailBox : MonoBehaviour, IInteractable
{
    Transform _transform;
    GameObject effectPlaying;
    public Animation animationComponent;

    void Awake() {
        _transform = transform;
    }

    public bool CanBeInteractedWith()
    {
        return MailCanBeCollected();
    }

    /// <summary>
    /// Only button press 0 registers the open action.
    /// </summary>
    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += this.OpenMail;
        }
    }

    /// <summary>
    /// Relies on a deliverable letter existing, which CanBeInteractedWith checks. The letter is
    /// shown before it is removed from mail2.
    /// </summary>
    public void OpenMail(PlayerInteraction i)
    {
        SentMail m = GetMail();
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().mailboxOpenSound);
        OpenMail_Static(m);
        ManagerSingleton<InventoryManager>.I().mail2.Remove(m);
    }

    public static void OpenMail_Static(SentMail sentMail)
    {
        // Letters using the hanker template open panel variant 1; all others open variant 0.
        int index = sentMail.template == SentMail.MailMessageTemplate.hanker ? 1 : 0;
        ManagerSingleton<UIManager>.I().GetPanel<UI_MailMessage>(null, index).Init(sentMail);
    }

    public string[] FetchHeaders()
    {
        return new string[] { };
    }

    public bool MailCanBeCollected() {
        // This guard matters because GetMail reads mail2 without a null check.
        if(ManagerSingleton<InventoryManager>.I().mail2 == null) {
            return false;
        }

        return GetMail() != null;
    }


    void Update() {
        if(MailCanBeCollected()) {
            DoPlayEffect();
        } else {
            DontPlayEffect();
        }
    }

    /// <summary>
    /// effectPlaying doubles as the "already playing" flag, so only one effect exists at a time. It
    /// spawns 1.65 units above the mailbox.
    /// </summary>
    void DoPlayEffect() {
        if(effectPlaying != null) {
            return;
        }
        animationComponent.Play();
        effectPlaying = Instantiate(GraphicsLibrary.Get().mailbox_particleEffect, _transform.position + Vector3.up * 1.65f, _transform.rotation);
    }

    void DontPlayEffect() {
        if(effectPlaying == null) {
            return;
        }
        animationComponent.Stop();
        // Clearing the reference lets the next waiting letter spawn a fresh effect.
        NewAutoDestroy.Particles(effectPlaying, 0);
        effectPlaying = null;
    }

    /// <summary>
    /// Returns the first letter, in list order, that is deliverable. For deliverOnDay 5: on day 5
    /// at 300 ticks it is not yet deliverable; at 360 ticks it is; any time on day 6 it is.
    /// </summary>
    SentMail GetMail() {
        ClearOutDuplicatesOfMail();
        for (int i = 0; i < ManagerSingleton<InventoryManager>.I().mail2.Count; i++) {
            // If day is past time requirement, grab mail
            if(ServiceSingleton<GameManager>.I().day > ManagerSingleton<InventoryManager>.I().mail2[i].deliverOnDay) {
                return ManagerSingleton<InventoryManager>.I().mail2[i];
            }

            // If it is the delivery day and the morning has begun, grab mail
            if (ServiceSingleton<GameManager>.I().day == ManagerSingleton<InventoryManager>.I().mail2[i].deliverOnDay && ServiceSingleton<GameManager>.I().timeOfDayInTicks >= 360 /* correlates to 6am in-game */) {
                return ManagerSingleton<InventoryManager>.I().mail2[i];
            }
        }
        return null;
    }
    
    /// <summary>
    /// Keeps the first letter for each template. Later letters with the same template are dropped
    /// when that template sets clearOutDuplicatesOfThisMail. Letters without a template are
    /// ignored.
    /// </summary>
    void ClearOutDuplicatesOfMail() {
        List<SendableMailData> allMailDatas = new List<SendableMailData>();
        List<SentMail> mListToClear = new List<SentMail>();
        
        if(ManagerSingleton<InventoryManager>.I().mail2 != null) {
            foreach (SentMail m in ManagerSingleton<InventoryManager>.I().mail2) {
                if(m.mailTemplate == null) {
                    continue;
                }
                if (allMailDatas.Contains(m.mailTemplate)) {
                    if(m.mailTemplate.clearOutDuplicatesOfThisMail) {
                        mListToClear.Add(m);
                    }
                }
                allMailDatas.Add(m.mailTemplate);
            }
        }

        // Removal runs after the scan, so mail2 is not modified while it is being enumerated.
        foreach (SentMail m in mListToClear) {
            ManagerSingleton<InventoryManager>.I().mail2.Remove(m);
        }
    }
}
