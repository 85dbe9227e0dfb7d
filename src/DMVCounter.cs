/*
 * Runs the permit counter. When licenses are available, an interaction starts a cutscene that
 * raises a shared ticket number, fills in dialogue placeholders and plays a ticket-and-shutter
 * coroutine. Counters without thisisMain pass the request on to the main one. The public step
 * coroutines then pick an eligible ooblet from a list panel and walk it to a pose spot. They
 * photograph it with a lowered prop camera, charge costOfLicense and set hasDrivingPermit, then
 * drive a random car out of a box. selectedOoblet and chosenVehicle are written only by
 * ChooseOoblet and CancelSelect, so the list step has to finish before the later steps read them.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;
using TMPro;

public class DMVCounter : MonoBehaviour, IInteractable {
	public CutsceneTemplate ct;
	public bool thisisMain; //counters aren't interchangable right now since they display their own ticket number. will require refactor to fix
	public GameObject shutter;
	/// <summary>
	/// Static, so every counter shares one count. It only counts up from 0, so TicketNumberAsString
	/// always gets plain digits.
	/// </summary>
	static int ticketNumber = 0;//jokey. but, you know, a counter could be modified to allow waiting for tickets to be called
	const int mode = 2;
	public GameObject boxPrefab;
	public Transform boxPosition;
	public Transform oobletPosition2;
	public Transform oobletPosition3;
	public Transform walkFromSpot;
	public Transform cameraMesh;
	public Transform cameraLens;
	public Transform poseHook;
	/// <summary>
	/// Set true by CancelSelect and reset to false at the start of every ChooseOoblet call, even
	/// when the pick is refused.
	/// </summary>
	public static bool playerCancelled = false;
	public Mesh holdableBox;
	/// <summary>
	/// Substituted into dialogue as [costOfLicense] and subtracted from money once the license
	/// panel closes.
	/// </summary>
	public const int costOfLicense = 800;
	public GameObject cam;
	/// <summary>
	/// Non-null only after an eligible pick; the step coroutines skip their work while it is null.
	/// </summary>
	OobletStats selectedOoblet = null;
	OobletAccessory chosenVehicle = null;

	public Transform ticket;
	public CameraSetting cs1;
	public CameraSetting cs2;
	public CameraSetting cs3;
	public CameraSetting cs4;
	public TMP_Text ticketNumberText;
	public Transform playerTicketPos1;
	public Transform playerTicketPos2;
	public float playerTicketTakeTime = 1f;
	public string animationToPlay = "chooseItem";
	public AudioSequence shutterSound;
	public AudioSequence cameraSound;
	public AudioSequence cameraAdjustSound;
	public AudioSequence lookAtIDSound;
	public AudioSequence printTicketSound;

	/// <summary>
	/// Blocks interaction while any cutscene is running.
	/// </summary>
	public bool CanBeInteractedWith() {
		return (NewCutsceneSystem.instance==null);
	}
	/// <summary>
	/// Only the primary button does anything: it shows a thought line until licenses are available,
	/// and takes a ticket after that.
	/// </summary>
	public void DetermineAction(PlayerInteraction i){
		if(!ManagerSingleton<QuestManager>.I().licensesAvailable){
			if(i.btnPress==0){
				i.completeAction += Look;
			}
			return;
		}
		if(i.btnPress==0){
			i.completeAction += TakeTicket;
		}		
	}
	void Look(PlayerInteraction i){

		DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.iWonderWhatThisIs, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
	}
	/// <summary>
	/// The ticket routine has to run on the main counter because its own ticket transform and
	/// number text are used. Other counters search the scene and forward the call, and log an error
	/// if there is no main counter.
	/// </summary>
	public void TakeTicket(PlayerInteraction i){
		if(thisisMain){
			StartCoroutine(TakeTicketRoutine());
			return;
		}
		DMVCounter[] allCounters = FindObjectsOfType<DMVCounter>();
		foreach(DMVCounter c in allCounters){
			if(c.thisisMain){
				c.TakeTicket(i);
				return;
			}
		}
		Debug.LogError("could not find main counter");
		return;
	}
	/// <summary>
	/// The number is incremented before the replacer is registered, so the dialogue shows the new
	/// value: after three earlier tickets, "[ticketNumber]" becomes "4".
	/// </summary>
	IEnumerator TakeTicketRoutine(){
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		ticketNumber++;
		DialogueHandler.I().AddStringReplacer("[ticketNumber]", ticketNumber.ToString());
		DialogueHandler.I().AddStringReplacer("[costOfLicense]", costOfLicense.ToString());
		NewCutsceneSystem.StaticGO(ct);
		// ResetEverything is hooked to run before the fade, so the scene is restored while it is
		// still hidden.
		NewCutsceneSystem.instance.endAction_beforeFade += ResetEverything;
		NewCutsceneSystem.instance.manualCoroutineIfApplicable = DispenseTicketAndOpenShutter();
		yield return null;
	}
	/// <summary>
	/// Undoes the cutscene. Follow ooblets get their nav mesh control back, and every AnimatableBox
	/// in the scene is destroyed, including the car box from pt4. The shutter closes and the camera
	/// prop returns to its local origin after PoseOobletAndTakePhoto lowered it.
	/// </summary>
	void ResetEverything(){
		foreach(PlayerOoblet po in ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies()){
			po.OC().ResumeNavMeshAgentControl();
		}
		PlaceItemHelper.Ooblets(true);
		foreach(AnimatableBox b in FindObjectsOfType<AnimatableBox>()){
			Destroy(b.gameObject);
		}
		OpenShutter(false);
		cameraMesh.localPosition = Vector3.zero;
	}
	/// <summary>
	/// Spells the number digit by digit, for example 305 becomes "three zero five" and 12 becomes
	/// "one two".
	/// </summary>
	public string TicketNumberAsString(int num){
		string numString = num.ToString();
		string conStr = "";
		for(int i=0;i<numString.Length;i++){
			char c = numString[i];
			int iC = int.Parse(c+"");
			string[] numberWords = {"zero","one","two","three","four","five","six","seven","eight","nine"};
			if(i!=0){
				conStr += " ";
			}
			conStr += numberWords[iC];
		}
		return conStr;
	}
	/// <summary>
	/// Greys out ineligible ooblets in both lists, then polls each frame until the panel instance
	/// is gone. After that it walks and photographs the ooblet, but only if ChooseOoblet stored
	/// one.
	/// </summary>
	public IEnumerator TakeTicketRoutine_pt2(){
		UIManager.I().GetPanel<UI_GenericOobletList>();

		UI_GenericOobletList.instance.oobletList.followBabyList2.GreyOutOoblets(UnlicenseableOoblets());
		UI_GenericOobletList.instance.oobletList.homebuddyList2.GreyOutOoblets(UnlicenseableOoblets());
		
		UI_GenericOobletList.instance.Init("select", ChooseOoblet, CancelSelect, true, false);
		UI_GenericOobletList.instance.EnableCancelButton();
		
		while(UI_GenericOobletList.instance!=null){
			yield return null;
		}
		if(selectedOoblet!=null)
			yield return StartCoroutine(OobletWalkToPoseSpot2(selectedOoblet.OC()));
		if(selectedOoblet!=null){
			PlaceItemHelper.Ooblets(false, selectedOoblet.OC());//all else null. just want pathway system to function
			yield return StartCoroutine(PoseOobletAndTakePhoto(selectedOoblet.OC()));
		}
	}
	/// <summary>
	/// The walk and photo half of pt2 on its own, for use after TakeTicketRoutineAlt_pt2 has set
	/// selectedOoblet.
	/// </summary>
	public IEnumerator TakeTicketRoutineAlt_pt2b(){
		if(selectedOoblet!=null)
			yield return StartCoroutine(OobletWalkToPoseSpot2(selectedOoblet.OC()));
		if(selectedOoblet!=null){
			PlaceItemHelper.Ooblets(false, selectedOoblet.OC());//all else null. just want pathway system to function
			yield return StartCoroutine(PoseOobletAndTakePhoto(selectedOoblet.OC()));
		}
	}
	/// <summary>
	/// The selection half of pt2 on its own.
	/// </summary>
	public IEnumerator TakeTicketRoutineAlt_pt2(){
		UIManager.I().GetPanel<UI_GenericOobletList>();

		UI_GenericOobletList.instance.oobletList.followBabyList2.GreyOutOoblets(UnlicenseableOoblets());
		UI_GenericOobletList.instance.oobletList.homebuddyList2.GreyOutOoblets(UnlicenseableOoblets());
		
		UI_GenericOobletList.instance.Init("select", ChooseOoblet, CancelSelect, true, false);
		UI_GenericOobletList.instance.EnableCancelButton();
		
		while(UI_GenericOobletList.instance!=null){
			yield return null;
		}
	}
	public static List<CollectableItem> GetOobletCars(){
		// The flags are negated: HALLOWEEN is true when it is not the Halloween date, and that is
		// when spooky cars are filtered out. So spooky cars are offered only on that date, and
		// festive cars work the same way.
		bool HALLOWEEN = !GameManager.HalloweenDate(false);
		bool FESTIVE = !GameManager.FestiveDate(false);
		List<CollectableItem> rtnList = FullItemLibrary.Get().GetFilteredItemList(IsOobmobile);
		if(HALLOWEEN){
			rtnList = FullItemLibrary.FilterItems<CollectableItem>(IsNotSpooky, rtnList.ToArray());	
		}
		if(FESTIVE){
			rtnList = FullItemLibrary.FilterItems<CollectableItem>(IsNotFestive, rtnList.ToArray());	
		}
		Debug.Log(rtnList.Count);
		return rtnList;
	}
	/// <summary>
	/// Null items are dropped by both tag filters.
	/// </summary>
	static bool IsNotSpooky(CollectableItem itm){
		if(itm==null)
			return false;
		return (!itm.IsTaggedAs(ItemTag.spooky));
	}
	static bool IsNotFestive(CollectableItem itm){
		if(itm==null)
			return false;
		return (!itm.IsTaggedAs(ItemTag.festive));
	}
	/// <summary>
	/// An item counts only if it is an OobletAccessory of type car.
	/// </summary>
	static bool IsOobmobile(CollectableItem itm){
		OobletAccessory o = (itm as OobletAccessory);
		if(o==null)
			return false;
		return (o.type==OobletAccessory.AccessoryType.car);
	}
	/// <summary>
	/// Stops unless the ooblet has a controller and a FollowBaby. The walk from position 2 to 3 is
	/// started without waiting for it. The routine waits only for the box animation, then equips
	/// chosenVehicle, so that must already be set. Following is switched off during the spin and
	/// switched back on 2 s later.
	/// </summary>
	public IEnumerator TakeTicketRoutine_pt4(){
		OobletController oob = selectedOoblet.OC();
		if(oob==null||selectedOoblet.GetOobOfType<FollowBaby>()==null)
			yield break;
		Transform tr = oob.transform;
		
		AnimatableBox bx = Instantiate(boxPrefab, boxPosition.position, boxPosition.rotation).GetComponent<AnimatableBox>();
		StartCoroutine(OobletGoFromHereToHere(selectedOoblet.OC(), oobletPosition2, oobletPosition3, 5f, 2f));
		yield return StartCoroutine(bx.GoRout(chosenVehicle.prefab, true));
		oob.PlayStarjump();
		yield return new WaitForSeconds(2f);
		oob.stats.WearAccessory(chosenVehicle, null);
		CameraLerp.InstantSwitch(bx.obj.transform, cs4);
		oob.Teleport(bx.obj.transform);
		selectedOoblet.GetOobOfType<FollowBaby>().doFollow = false;
		float t = Time.time;
		bx.obj.SetActive(false);//hide the box so we can spin without worry
		float rotateSpeed = 500;
		// Spins at 500 degrees per second for one second, about 500 degrees in total.
		while(Time.time<t+1f){
			tr.Rotate(new Vector3(0,rotateSpeed*Time.deltaTime,0));
			yield return null;
		}
		yield return new WaitForSeconds(2f);
		selectedOoblet.GetOobOfType<FollowBaby>().doFollow = true;
		yield return new WaitForSeconds(2.5f);
	}
	public IEnumerator TakeTicketRoutine_pt3(){

		yield return null;
	}
	void Bo(OobletController oc){
		oc.OverrideAnimation(OobletLibrary.Get().GetRandomClip(oc.RigType()), "Stubby_spin");
		oc.PlayOnceInitialized();
	}
	/// <summary>
	/// Following is switched off so it does not steer the ooblet, and this method never switches it
	/// back on. The loop ends when the ooblet reaches the target or timeOut seconds pass, whichever
	/// comes first, and only then does andThen run.
	/// </summary>
	IEnumerator OobletGoFromHereToHere(OobletController ooblet, Transform from, Transform to, float timeOut=10, float speed=1, System.Action andThen=null){
		
		FollowBaby fb = ooblet.stats.GetOobOfType<FollowBaby>();
		if(fb!=null)
			fb.doFollow = false;
		ooblet.Teleport(from);
		ooblet.NavAgent().speed = speed;
		ooblet.additionalAnimationMultiplier = 3f;
		ooblet.GoHere(to, false);
		OobletManager.Timeout tm = new OobletManager.Timeout();
		while(!ooblet.ReachedTarget()&&!tm.TimedOut(timeOut)){
			yield return null;
		}
		if(andThen!=null)
			andThen();
	}
	IEnumerator OobletWalkToPoseSpot2(OobletController ooblet){
		// The camera moves to the prop camera's parent before the walk, so the approach is seen
		// from the photo spot.
		CameraLerp.InstantSwitch(cameraMesh.parent, cs2, true);
		yield return StartCoroutine(OobletGoFromHereToHere(ooblet, walkFromSpot, poseHook, 5f));
	}
	IEnumerator PoseOobletAndTakePhoto_Debug(){
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		yield return StartCoroutine(PoseOobletAndTakePhoto(ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies()[0].OC()));
	}
	/// <summary>
	/// Hides the player, snaps the ooblet onto poseHook and works out how far to drop the camera
	/// prop so the lens lines up with the face. For example, a lens at y 1.5 and a face at y 0.9
	/// give a drop of 0.6. Money and the permit change only after the license panel has closed.
	/// </summary>
	IEnumerator PoseOobletAndTakePhoto(OobletController ooblet){
		Player.BeInvisible();
		if(NewCutsceneSystem.instance!=null)//there is a distortion cutscene that needs to be killed before switching to an invis cam
			NewCutsceneSystem.instance.currentCamFromCurrentNode = null;
		CameraLerp.InstantSwitch(cameraMesh.parent, cs2);
		ooblet.transform.position = poseHook.transform.position;
		ooblet.transform.rotation = poseHook.transform.rotation;
		Vector3 pt1 = GuessPositionOfOobletFace(ooblet);
		float moveAmount = cameraLens.position.y - pt1.y;
		Vector3 lowerCameraTo = cameraMesh.transform.position - (Vector3.up*moveAmount);
		// First tween goes 60% of the way down.
		Vector3 moveTo = Vector3.Lerp(cameraMesh.transform.position, lowerCameraTo, .6f);
		
		ServiceSingleton<AudioManager>.I().PlaySequence(cameraAdjustSound);
		cameraMesh.ZKpositionTo(moveTo, .35f).setEaseType(EaseType.BackOut).start();
		yield return new WaitForSeconds(.45f);
		// LerpUnclamped at 1.25 overshoots past the target by a quarter of the remaining gap. The
		// last tween then settles exactly on it.
		Vector3 moveTo2 = Vector3.LerpUnclamped(cameraMesh.transform.position, lowerCameraTo, 1.25f);
		cameraMesh.ZKpositionTo(moveTo2, .35f).setEaseType(EaseType.BackOut).start();
		yield return new WaitForSeconds(.45f);
		cameraMesh.ZKpositionTo(lowerCameraTo, .35f).setEaseType(EaseType.BackOut).start();
		yield return null;
		ServiceSingleton<AudioManager>.I().PlaySequence(cameraSound);
		yield return new WaitForSeconds(1);
		PhotoGenerator.InitNewPhoto();//this is necessary otherwise mode could be wrong
		Vector3 prevPos = Camera.main.transform.position;
		Quaternion prevRot = Camera.main.transform.rotation;
		PhotoGenerator.instance.SetupCamera(cam, Camera.main);
		// The capture uses the lens pose, not the view the player currently sees.
		PhotoGenerator.instance.OverrideCamPosition(cameraLens.position, cameraLens.rotation, 54);
		PhotoGenerator.instance.CaptureImages(Camera.main, null);
		PhotoGenerator.instance.ShowPhotoAsLicense(ooblet);
		ServiceSingleton<AudioManager>.I().PlaySequence(lookAtIDSound);
		while(UI_ShowLicense.instance!=null){
			yield return null;
		}
		ManagerSingleton<InventoryManager>.I().money-=costOfLicense;
		ooblet.stats.hasDrivingPermit = true;
		Player.BeVisible();
	}
	/// <summary>
	/// Takes the point 80% of the way from the ooblet's root to its hat hook, keeping only that
	/// height. For example, root y 0 and hook y 1 give y 0.8, with x and z taken from the root.
	/// </summary>
	Vector3 GuessPositionOfOobletFace(OobletController ooblet){
		Transform t = ooblet.stats.GetAccessoryHook(ooblet.transform, OobletAccessory.AccessoryType.hat);
		Vector3 guess = Vector3.Lerp(ooblet.transform.position, t.position, .8f);
		guess.x = ooblet.transform.position.x;
		guess.z = ooblet.transform.position.z;

		return guess;
	}
	List<OobletStats> UnlicenseableOoblets(){
		return ManagerSingleton<OobletManager>.I().FilteredListOfPlayerOoblets(OobletIsUnlicenseable);
	}
	
	public static bool OobletIsUnlicenseable(OobletStats oob){	
		return UnlicenseableReason(oob)!=0;
	}
	/// <summary>
	/// Returns 1 for under level 10, 2 for already permitted, 3 for already wearing a car, and 0
	/// for eligible. Checks run in that order, so a level 5 ooblet that has a permit still returns
	/// 1.
	/// </summary>
	public static int UnlicenseableReason(OobletStats oob){
		//reasons: low level, already licensed, already driving
		if(oob.level<10)
			return 1;
		if(oob.hasDrivingPermit)
			return 2;
		if(oob.WornAccessoryOfType(OobletAccessory.AccessoryType.car)!=null)
			return 3;
		return 0;
	}
	/// <summary>
	/// An eligible pick stores the ooblet and a random car. Random.Range with ints excludes the
	/// maximum, so any index of the list can come up. It then starts closing the panel, which the
	/// pt2 loops poll for. A refused pick shows a localized error and leaves the list open.
	/// </summary>
	void ChooseOoblet(OobletStats obj){
		playerCancelled = false;
		int reasonUnlicenseable = UnlicenseableReason(obj);
		if(reasonUnlicenseable==0){//license
			selectedOoblet = obj;
			List<CollectableItem> potentialCars = GetOobletCars();
			chosenVehicle = (potentialCars[UnityEngine.Random.Range(0,potentialCars.Count)] as OobletAccessory);
			UI_GenericOobletList.instance.BeginClose();
		}else if(reasonUnlicenseable==1){
			UIManager.I().GetPanel<UI_ErrorTip>().Init(TextObject.Create("UI_Errors/permit_levelError", "Ooblet must be at least level 10"));
		}else if(reasonUnlicenseable==2){
			UIManager.I().GetPanel<UI_ErrorTip>().Init(TextObject.Create("UI_Errors/permit_alreadyError", "This ooblet already has a permit"));
		}else if(reasonUnlicenseable==3){
			UIManager.I().GetPanel<UI_ErrorTip>().Init(TextObject.Create("UI_Errors/permit_vehicleError", "Remove vehicle before taking photo"));
		}else{

		}
	}
	/// <summary>
	/// Clears the selection so the later steps skip their work.
	/// </summary>
	void CancelSelect(OobletStats obj){
		selectedOoblet = null;
		playerCancelled = true;
	}
	/// <summary>
	/// The ticket is set to its pulled-out pose and tweened back to zero over 0.75 s, so it appears
	/// to print out. The player walk runs alongside it. After 3 s the ticket is put back in the out
	/// pose so the next dispense starts from the same place.
	/// </summary>
	IEnumerator DispenseTicketAndOpenShutter(){
		ticketNumberText.text = TicketNumberAsString(ticketNumber);
		CameraLerp.InstantSwitch(ticket.parent, cs3);
		yield return new WaitForSeconds(1.2f);
		ServiceSingleton<AudioManager>.I().PlaySequence(printTicketSound);
		ticket.localPosition = new Vector3(0, .015f, -0.314f);
		ticket.localEulerAngles = new Vector3(-43.054f,0,0);
		ticket.ZKlocalPositionTo(Vector3.zero, .75f).start();
		ticket.ZKlocalEulersTo(Vector3.zero, .75f).start();
		StartCoroutine(PlayerWalkInfontOfTicket());
		yield return new WaitForSeconds(3f);
		ticket.localPosition = new Vector3(0, .015f, -0.314f);
		ticket.localEulerAngles = new Vector3(-43.054f,0,0);
		CameraLerp.InstantSwitch(transform, cs1);
		OpenShutter(true);//it'll be a nice visual cue during the buy cutscene
		yield return new WaitForSecondsRealtime(1.5f);
	}
	/// <summary>
	/// Teleports the player to the first spot, waits playerTicketTakeTime, then paths to the second
	/// spot facing its forward. It waits up to 3 s before playing the take animation.
	/// </summary>
	IEnumerator PlayerWalkInfontOfTicket(){
		Player.instance.Teleport(playerTicketPos1);
		yield return new WaitForSeconds(playerTicketTakeTime);

		Transform target = playerTicketPos2;
		Player.instance.SetPathTargetWithFixedOrientation(target.position, target.position+target.forward);
		HelperMonkey.Timeout t = new HelperMonkey.Timeout();
		while(!Player.instance.ReachedTarget()&&!t.TimedOut(3)){
			yield return null;
		}//wait to reach target
		Player.instance.PA().PlayClip(animationToPlay, 1f);
	}
	/// <summary>
	/// true raises the shutter and squashes its height; false returns it to the origin at full
	/// scale. The sound plays in both cases.
	/// </summary>
	void OpenShutter(bool openOrClose){
		ServiceSingleton<AudioManager>.I().PlaySequence3D(shutterSound, shutter.transform.position);
		shutter.transform.ZKlocalPositionTo(new Vector3(0,openOrClose?.869832f:0,0), .3f).start();
		shutter.transform.ZKlocalScaleTo(new Vector3(1,openOrClose?.79154f:1,1), .3f).start();
	}
	
    public string[] FetchHeaders()
    {
        return new string[0];
    }
    void Start () {
		
	}
	
	void Update () {
		
	}
}
