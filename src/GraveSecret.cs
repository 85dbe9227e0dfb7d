/*
 * Runs a yearly grave puzzle. Start picks one GraveDropZone and writes its location onto a sign,
 * Update shows night-time icon blinkers while the Halloween event is active, and GraveGivenItems
 * starts the GraveItemEvent cutscene when the chosen zone hands over items. That cutscene spins
 * the items over the grave and consumes them, then ForceBattleRoutine raises a random ooblet from
 * gleamyOobletArray and asks the player to fight. Confirming calls InitiateBattle and cancelling
 * calls ResetSecret, while BattleLost and SetCompleted close the battle path. The year stored in
 * QuestManager by SetCompleted is the shared flag that Start, Update and the sign text all test.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.AI;

public class GraveSecret : MonoBehaviour
{

    public TMP_Text posGraveText;
    public ReadableEventGrave posGraveSign;

    public GraveDropZone[] graveZones;
    public AudioSequence graveSound;
    public AudioSequence graveDirtSound;

    public GraveText[] gravesToDisable;
    public GameObject[] graveIconBlinkers;

    [Header("Ooblet Options")]
    public BattleTestHelper.OobletTemplateHelper[] gleamyOobletArray;

    [Header("Item Collect Settings")]
    public GameObject particlePrefab;
    public GameObject dirtParticlePrefab;
    public GameObject itemParticlePrefab;
    public float circleTopHeight;
    public float circleBottomHeight;
    public float minCircleRadius;
    public float maxCircleRadius;
    public float itemMoveDelay;
    public float itemMoveTime;
    public float normalSpinTime;
    public float slowSpinSpeed = 1.35f;
    public float fastSpinSpeed = 15f;
    public float shrinkTime;
    /// <summary>
    /// True only while the items are parented to savedSpinObject; FixedUpdate rotates that object
    /// only when this is set.
    /// </summary>
    private bool spinStart;
    private GameObject savedSpinObject;
    /// <summary>
    /// Items handed over by the zone; GetPosInCircle spaces its points by this array's length.
    /// </summary>
    private GameObject[] gottenItems;
    /// <summary>
    /// The live spin values. GraveItemEvent sets them to the slow, max and top values, then lerps
    /// them toward the fast, min and bottom values during the shrink phase.
    /// </summary>
    private float currentRotationSpeed;
    private float currentCircleHeight;
    private float currentCircleRadius;

    [Header("Secret Requirements")]
    public GraveDropZone selectedGraveZone;
    public int itemCountNeeded;

    [Header("Debug")]
    public bool test;
    public GameObject spawnPrefab;
    public int spawnNum = 10;

    public bool doingGraveBattle;

    private bool isVisible;

    /// <summary>
    /// Put on both the sign text and the readable sign once the secret is recorded for the current
    /// calendar year.
    /// </summary>
    private string beatenText = "More may rise next spooky season!";

    /// <summary>
    /// Read once when this component is constructed and not re-read later; Update treats a null
    /// value as the event not running.
    /// </summary>
    EventChain_HalloweenEvent halloweenEvent = EventChain_HalloweenEvent.instance;

    /// <summary>
    /// Built by CreateBattlePlan, then used by the prompt message, InitiateBattle and ResetSecret.
    /// </summary>
    BattlePlan graveBattlePlan;

    void Start()
    {
        // Blinkers start hidden; Update turns them on only at night while the event is active.
        foreach(GameObject blinker in graveIconBlinkers)
        {
            blinker.SetActive(false);
        }

        // If the secret is already beaten this year, the sign shows the beaten message and zone
        // selection is skipped, so selectedGraveZone stays unset.
        if (QuestManager.I().graveSecretFound_whatYear == System.DateTime.Now.Year)
        {
            posGraveText.text = beatenText;
            posGraveSign.textToRead = beatenText;
            return;
        }

        // Reseeds Unity's shared random generator from the game name's hash plus the stored year,
        // so the zone pick below is tied to those two values. This also affects every later caller
        // of UnityEngine.Random.
        Random.InitState(MetaManager.I().gameName.GetHashCode() + QuestManager.I().graveSecretFound_whatYear);

        // The integer Random.Range excludes its upper bound, so any index from 0 to Length - 1 can
        // come out.
        selectedGraveZone = graveZones[Random.Range(0, graveZones.Length)];
        selectedGraveZone.graveParent = this;

        string txt = posGraveText.text;
        // The sign's template text holds the placeholder locString, which is replaced with the
        // chosen zone's locationName; the readable copy also gets a line-height tag in front.
        txt = txt.Replace("locString", selectedGraveZone.locationName);

        posGraveSign.textToRead = "<line-height=120%>" + txt;
        posGraveText.text = txt;
    }

    /// <summary>
    /// Called with the items the zone received. If OobletManager reports no follow babies, it shows
    /// the error tip and resets the zone instead of starting the cutscene.
    /// </summary>
    public void GraveGivenItems(GameObject[] givenItems)
    {
        if (!OobletManager.I().PlayerHasFollowBabies())
        {
            UI_ErrorTip e = UIManager.I().GetPanel<UI_ErrorTip>();
            e.Init(UI_ErrorTip.dontHaveOobletToBattleWith.ToString());
            selectedGraveZone.ResetZone();
            return;
        }

        // Items with NewPhysicsPickup get that script disabled and collision detection switched
        // off, so the coroutines can move them by transform without physics interfering.
        // GraveItemEvent re-enables the script just before consuming them.
        foreach(GameObject givenItem in givenItems)
        {
            if(givenItem.GetComponent<NewPhysicsPickup>())
            {
                givenItem.GetComponent<NewPhysicsPickup>().enabled = false;
                givenItem.GetComponent<Rigidbody>().detectCollisions = false;
            }
        }

        gottenItems = givenItems;

        StartCoroutine(GraveItemEvent());
    }

    /// <summary>
    /// The timing runs in this order: 0.5 s, then the player walk and emote, then 0.5 s. Next, one
    /// item is launched every itemMoveDelay, then itemMoveTime lets the last one land, then
    /// normalSpinTime of slow spin, then shrinkTime of speeding up and closing in. Finally the
    /// items are consumed and the battle routine starts.
    /// </summary>
    IEnumerator GraveItemEvent()
    {
        GameManager.I().TransitionState(GameManager.GameState.cutscene);

        yield return new WaitForSeconds(0.5f);

        // The zone's first child marks where the player stands and faces; ForceBattleRoutine later
        // waits until the player reaches it.
        Transform lookPosOnGrave = selectedGraveZone.transform.GetChild(0).transform;
        Player.instance.SetPathTargetWithFixedOrientation(lookPosOnGrave.position, lookPosOnGrave.rotation.eulerAngles);

        Player.instance.gameObject.GetComponentInChildren<FaceAnimator>().PlayEmotion(DialogueGroup.DialogueEmote.woah, false);
        Player.instance.PA().PlayClip("receiving_gift", 1);

        // Cleared so FixedUpdate does not rotate anything until all items are in place and
        // parented.
        spinStart = false;

        currentRotationSpeed = slowSpinSpeed;

        currentCircleRadius = maxCircleRadius;
        currentCircleHeight = circleTopHeight;

        AudioManager.I().PlaySequence(graveSound);
        CameraLerp.instance.Shake(0.3f, 0);

        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < gottenItems.Length; i++)
        {
            // GetPosInCircle returns an offset from the circle's centre, so the zone position is
            // added to get a world-space target.
            Vector3 itemMoveTarget = GetPosInCircle(i) + selectedGraveZone.gameObject.transform.position;

            StartCoroutine(MoveItemToSpot( gottenItems[i], itemMoveTarget));

            GameObject itemParicle = Instantiate(itemParticlePrefab, gottenItems[i].transform.position, Quaternion.identity);
            itemParicle.transform.SetParent(gottenItems[i].transform);

            yield return new WaitForSeconds(itemMoveDelay);
        }

        // Each launch is followed by itemMoveDelay, and this extra itemMoveTime lets the last item
        // finish its lerp before the items are reparented.
        yield return new WaitForSeconds(itemMoveTime);

        // An empty pivot at the zone position. Parenting the items to it lets FixedUpdate turn the
        // whole ring with one RotateAround, and lets the shrink loop write GetPosInCircle offsets
        // as local positions relative to the centre.
        GameObject spinObject = new GameObject();
        spinObject.transform.position = selectedGraveZone.transform.position;
        foreach(GameObject gi in gottenItems)
        {
            gi.transform.SetParent(spinObject.transform);
        }
        savedSpinObject = spinObject;

        spinStart = true;

        yield return new WaitForSeconds(normalSpinTime);

        GameObject particleObj = Instantiate(particlePrefab, selectedGraveZone.transform.position + new Vector3(0, circleTopHeight, 0), Quaternion.identity);
        particleObj.transform.SetParent(savedSpinObject.transform, true);

        float elapsedTime = 0f;
        // Over shrinkTime, t runs from 0 to 1: speed goes from slowSpinSpeed to fastSpinSpeed,
        // radius from max to min, and height from top to bottom. With the default speeds at t =
        // 0.5, the speed is 1.35 + 0.5 × 13.65 = 8.175.
        while (elapsedTime < shrinkTime)
        {
            float t = elapsedTime / shrinkTime;
            currentRotationSpeed = Mathf.Lerp(slowSpinSpeed, fastSpinSpeed, t);
            currentCircleRadius = Mathf.Lerp(maxCircleRadius, minCircleRadius, t);
            currentCircleHeight = Mathf.Lerp(circleTopHeight, circleBottomHeight, t);

            for (int i = 0; i < gottenItems.Length; i++)
            {
                // Local positions are in the pivot's rotated space, so the ring keeps its current
                // rotation while it shrinks.
                gottenItems[i].transform.localPosition = GetPosInCircle(i);
                particleObj.transform.localPosition = new Vector3(0, currentCircleHeight, 0);
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        CameraLerp.instance.Shake(0, 0);

        // Items carrying NewPhysicsPickup are re-enabled and consumed through it; any other object
        // is destroyed.
        foreach (GameObject gi in gottenItems)
        {
            NewPhysicsPickup thisPickup = gi.GetComponent<NewPhysicsPickup>();
            if (thisPickup)
            {
                thisPickup.enabled = true;
                thisPickup.ConsumeItem();
            }
            else
            {
                Destroy(gi);
            }
        }

        // The spin flag is cleared before the pivot is destroyed, so FixedUpdate stops rotating
        // it.
        gottenItems = new GameObject[0] { };
        spinStart = false;
        Destroy(spinObject);

        Player.instance.gameObject.GetComponentInChildren<FaceAnimator>().StartNeutral();

        // Picks one template from gleamyOobletArray and starts the rise as a challenging battle.
        StartCoroutine(ForceBattleRoutine(new BattleTestHelper.OobletTemplateHelper[] { gleamyOobletArray[UnityEngine.Random.Range(0, gleamyOobletArray.Length)] }, true));
    }
    /// <summary>
    /// Lerps an item linearly from its starting position toward targetPos over itemMoveTime. The
    /// loop ends when time runs out without a final snap, so the item stops within one frame's step
    /// of the target.
    /// </summary>
    IEnumerator MoveItemToSpot(GameObject itemObj, Vector3 targetPos)
    {
        float elapsedTime = 0;
        Vector3 startPos = itemObj.transform.position;

        while(elapsedTime < itemMoveTime)
        {
            itemObj.transform.position = Vector3.Lerp(startPos, targetPos, elapsedTime / itemMoveTime);

            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Spreads gottenItems.Length points evenly round a circle of currentCircleRadius at
    /// currentCircleHeight, returned as an offset from the centre. With 4 items, index 0 gives
    /// angle 0, so (0, h, -r); index 1 gives π/2, so (r, h, 0).
    /// </summary>
    public Vector3 GetPosInCircle(int index)
    {
        float angle = (2 * Mathf.PI / gottenItems.Length) * index;

        float xOffset = currentCircleRadius * Mathf.Sin(angle);
        float zOffset = currentCircleRadius * Mathf.Cos(angle);

        Vector3 circlePos = new Vector3(xOffset, currentCircleHeight, -zOffset);
        return circlePos;
    }

    private void FixedUpdate()
    {
        if(spinStart)
        {
            // RotateAround takes degrees, so currentRotationSpeed is degrees per physics step
            // about the vertical axis through the zone.
            savedSpinObject.transform.RotateAround(selectedGraveZone.gameObject.transform.position, Vector3.up, currentRotationSpeed);
        }

        // Debug path: when no items are stored it spawns spawnNum copies of spawnPrefab at the
        // zone, otherwise it replays the stored array; both go through GraveGivenItems.
        if(test)
        {
            test = false;
            if(gottenItems == null)
            {
                GameObject[] testItemArray = new GameObject[spawnNum];
                for(int i = 0; i < spawnNum; i++)
                {
                    GameObject thisObj = Instantiate(spawnPrefab, selectedGraveZone.gameObject.transform.position, Quaternion.identity);
                    testItemArray[i] = thisObj;
                }

                GraveGivenItems(testItemArray);
            }
            else
            {
                GraveGivenItems(gottenItems);
            }
        }
    }

    /// <summary>
    /// The night window wraps past midnight: after 1300 or before 250 in OobletsTime units.
    /// Blinkers show only if the secret is not beaten this year and the event is active. They fade
    /// out once time lies strictly between 250 and 1300 or the year is recorded. At exactly 250 or
    /// 1300 neither branch changes anything.
    /// </summary>
    private void Update()
    {
        OobletsTime currentTime = OobletsTime.Now();

        if(!isVisible)
        {
            if(currentTime.time > 1300 || currentTime.time < 250)
            {
                if (QuestManager.I().graveSecretFound_whatYear == System.DateTime.Now.Year)
                    return;

                if (halloweenEvent && halloweenEvent.GetES() == EventChain_HalloweenEvent.EventState.isActive)
                {
                    foreach (GameObject blinker in graveIconBlinkers)
                    {
                        blinker.SetActive(true);
                    }

                    isVisible = true;
                }
            }
        }
        else
        {
            if((currentTime.time < 1300 && currentTime.time > 250) || QuestManager.I().graveSecretFound_whatYear == System.DateTime.Now.Year)
            {
                isVisible = false;
                StartCoroutine(FadeOutBlinkers());
            }
        }
    }

    IEnumerator FadeOutBlinkers()
    {
        foreach (GameObject blinker in graveIconBlinkers)
        {
            // Each blinker's Animation is stopped first so it no longer drives the colour while
            // the alpha fade runs.
            blinker.GetComponent<Animation>().Stop();
        }

        // The fade starts from the first blinker's colour and writes that same colour to all of
        // them, so every blinker ends up matching whatever its own starting alpha was.
        Color startColor = graveIconBlinkers[0].GetComponent<MeshRenderer>().material.GetColor("_Color");
        float startVal = startColor.a;
        float endVal = 0;

        float elapsedTime = 0f;
        // Fades alpha to 0 over two seconds, then deactivates the blinkers, returning them to the
        // hidden state Start set.
        while(elapsedTime < 2)
        {
            Color newColor = new Color(startColor.r, startColor.g, startColor.b, Mathf.Lerp(startVal, endVal, elapsedTime / 2f));

            foreach (GameObject blinker in graveIconBlinkers)
            {
                blinker.GetComponent<MeshRenderer>().material.SetColor("_Color", newColor);
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        foreach (GameObject blinker in graveIconBlinkers)
        {
            blinker.SetActive(false);
        }
    }

    /// <summary>
    /// Waits until the walk begun in GraveItemEvent brings the player within 0.2 of the look point,
    /// as measured by HelperMonkey.FlattenedDistance. It then plays the grave-rise camera, dirt and
    /// sound, raises the ooblet and opens the battle prompt.
    /// </summary>
    IEnumerator ForceBattleRoutine(BattleTestHelper.OobletTemplateHelper[] ooblets, bool challengingBattle)
    {
        Vector3 lookPosOnGrave = selectedGraveZone.transform.GetChild(0).transform.position;
        while (HelperMonkey.FlattenedDistance(Player.instance.transform.position, lookPosOnGrave) > 0.2f)
        {
            yield return null;
        }

        CameraLerp.instance.SwitchState("graveRiseZoom");
        CameraLerp.instance.ChangeTarget(selectedGraveZone.transform);

        Instantiate(dirtParticlePrefab, selectedGraveZone.transform.position, dirtParticlePrefab.transform.rotation);

        AudioManager.I().PlaySequence(graveDirtSound);

        yield return new WaitForSeconds(1f);

        OobletController gleamyOoblet = CreateBattlePlan(ooblets, challengingBattle);
        gleamyOoblet.DisableForBeingMovedInCode();
        // The ooblet is placed 8 units below the zone while its rising animation is set up, then
        // moved up to the zone 0.1 seconds later, with control handed back to its nav mesh agent.
        gleamyOoblet.Teleport(selectedGraveZone.transform.position + new Vector3(0, -8, 0), gleamyOoblet.transform.rotation);
        AnimationClip graveRiseAnimation = OobletLibrary.Get().graveyardRaising.Get(gleamyOoblet.RigType(), gleamyOoblet.stats.oobletType.species);
        gleamyOoblet.OverrideAnimation(graveRiseAnimation, "Stubby_spin");
        gleamyOoblet.PlayOnceInitialized();

        yield return new WaitForSeconds(0.1f);

        gleamyOoblet.Teleport(selectedGraveZone.transform.position, gleamyOoblet.transform.rotation);
        gleamyOoblet.ResumeNavMeshAgentControl();

        yield return new WaitForSeconds(2.5f);

        CameraLerp.instance.SwitchState("graveRise");

        yield return new WaitForSeconds(1.5f);

        UI_ConfirmationDialog d = UIManager.I().GetPanel<UI_ConfirmationDialog>();
        d.Init(graveBattlePlan.GetMsg(), yPos: -300);
        // Confirm starts the battle through InitiateBattle and cancel undoes the cutscene through
        // ResetSecret; both handlers are added to the shared dialog instance.
        UI_ConfirmationDialog.instance.action += new UI_ConfirmationDialog.DoThis(this.InitiateBattle);
        UI_ConfirmationDialog.instance.cancelAction += new UI_ConfirmationDialog.DoThis(this.ResetSecret);
    }
    /// <summary>
    /// doingGraveBattle stays true until BattleLost or SetCompleted clears it. The battle planner
    /// opens on the plan built in CreateBattlePlan.
    /// </summary>
    public void InitiateBattle()
    {
        doingGraveBattle = true;
        UI_BattlePlanner ui_BattlePlanner = UIManager.I().GetPanel<UI_BattlePlanner>();
        ui_BattlePlanner.Init_Attack(graveBattlePlan);
        graveBattlePlan.EndSFS();
    }

    /// <summary>
    /// Builds a special-wild forced-event plan with one participant per template and creates its
    /// preview scene at the zone. It returns the controller at index 0, which the rise sequence
    /// then animates.
    /// </summary>
    OobletController CreateBattlePlan(BattleTestHelper.OobletTemplateHelper[] ooblets, bool challengingBattle)
    {
        graveBattlePlan = new BattlePlan();
        graveBattlePlan.shouldBeChallengingBattle = challengingBattle;
        graveBattlePlan.CreateBattlePlan_ForceEvent(numberOfParticipants: ooblets.Length, ooblets: ooblets, newBattleType: BattlePlan.BattleType.specialWild);
        graveBattlePlan.CreatePreviewScene(selectedGraveZone.transform);
        OobletController graveRiser = graveBattlePlan.GetOobletController(0, selectedGraveZone.transform);
        return graveRiser;
    }

    /// <summary>
    /// Ends the battle state and resets the zone; the stored year is left unchanged, so the secret
    /// can be tried again.
    /// </summary>
    public void BattleLost()
    {
        doingGraveBattle = false;
        selectedGraveZone.ResetZone();
    }

    /// <summary>
    /// Cancel path from the prompt: returns to the normal game state, cancels the plan, points the
    /// camera back at the player and resets the zone.
    /// </summary>
    public void ResetSecret()
    {
        GameManager.I().TransitionState(GameManager.GameState.normal);
        graveBattlePlan.Cancel();
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.ChangeTargetToPlayer();
        selectedGraveZone.ResetZone();
    }

    /// <summary>
    /// Recording the current year is what makes Start and Update treat the secret as beaten. The
    /// signs switch to the beaten message and each grave in gravesToDisable fades out.
    /// </summary>
    public void SetCompleted()
    {
        doingGraveBattle = false;
        QuestManager.I().graveSecretFound_whatYear = System.DateTime.Now.Year;
        posGraveText.text = beatenText;
        posGraveSign.textToRead = beatenText;

        foreach(GraveText g in gravesToDisable)
        {
            g.ManuallySetVisibility(false);
        }
    }
}
