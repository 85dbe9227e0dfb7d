/*
 * Sells the day's vehicle from either the seasonal or the vanilla shop inventory and plays a
 * delivery cutscene. Look checks stock and warns when no ooblet holds a permit, then OpenKiosk
 * shows a spinning, unlit preview car and opens UI_DMVKiosk for this kiosk. DeliverCar plays the
 * car driving in through a shutter door, buys one item and calls Exit. Update scrolls the sign
 * texture and turns the delivery car's wheels by the distance it moved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;

public class DMVKiosk : MonoBehaviour, IInteractable {
	public Renderer carMaterial;
	public bool seasonalKiosk = false;
	public Transform carDoor;
	public CameraSetting cs1;
	public CameraSetting cs2;
	public CameraSetting cs3;
	public Transform animHook;
	public Transform waitHook;
	public AudioSequence beepbeep;
	public AudioSequence vroom;
	public AudioSequence shutters;
	public const float shutterDelay = .5f;
	Transform[] wheelsForRotate;
	GameObject deliveryCar;
	Vector3 deliveryCarLastPosition;
    public Transform camTarget;
    public Camera renderCamera;
    public Transform renderCarPos;
    public CameraSetting cs;
    public Material unlit;
    GameObject carForScreen;
	/// <summary>
	/// Only usable once licenses are available.
	/// </summary>
	public bool CanBeInteractedWith(){
		return ManagerSingleton<QuestManager>.I().licensesAvailable;
	}
	public void DetermineAction(PlayerInteraction i){
		if(i.btnPress==0){
			i.completeAction += Look;
		}
	}

    public void DeliverCar(OobletAccessory vehicle)
    {
        StartCoroutine(DeliverCarRoutine(vehicle));
    }
	IEnumerator PlayerGoHere(Transform hk){
		Player.instance.SetPathTargetWithFixedOrientation(hk.position, hk.position+hk.forward);
		HelperMonkey.Timeout t = new HelperMonkey.Timeout();
		// Gives up after 2 s even if the player has not arrived.
		while(!Player.instance.ReachedTarget()&&!t.TimedOut(2f)){
			yield return null;
		}
	}
	/// <summary>
	/// carDoor must have children named spawn, carTo, camHook1, camHook2 and shutter. The alarm and
	/// the open shutter last while the car drives in for 3 s. Its turn starts 1 s late so it turns
	/// only once inside. Purchase and Exit happen after the car is destroyed.
	/// </summary>
	IEnumerator DeliverCarRoutine(OobletAccessory vehicle){
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		CameraLerp.InstantSwitch(animHook, cs3);
		Player.BeVisible();
		yield return StartCoroutine(PlayerGoHere(animHook));
		Player.instance.PA().PlayClip("ringingUpTill", 1f);
		ServiceSingleton<AudioManager>.I().PlaySequence3D(beepbeep, transform.position);
		yield return new WaitForSeconds(1.8f);
		yield return StartCoroutine(PlayerGoHere(waitHook));
		GameObject car = DrawCar(false, vehicle);
		// Makes the player face the car; Exit clears this.
		PlayerAnimator.overrideTarget = car.transform;
		FetchWheels(car);
		Transform carTo = carDoor.Find("carTo");
		CameraLerp.InstantSwitch(carDoor.Find("camHook1"), cs1);
		yield return new WaitForSeconds(1.2f);
		FindObjectOfType<FactoryAlarm>().on = true;
		ServiceSingleton<AudioManager>.I().PlaySequence3D(shutters, carDoor.Find("shutter").position);
		carDoor.Find("shutter").ZKlocalScaleTo(new Vector3(1,.25879f,1), .34f).setEaseType(EaseType.BackOut).setDelay(shutterDelay).start();
		yield return new WaitForSeconds(shutterDelay);
		car.transform.ZKpositionTo(carTo.position, 3f).setEaseType(EaseType.QuartInOut).start();
		car.transform.ZKrotationTo(carTo.rotation, 2f).setDelay(1f).setEaseType(EaseType.BackOut).start();//car doesn't turn. wait until it's inside
		ServiceSingleton<AudioManager>.I().PlaySequence3D(vroom, car.transform.position);
		yield return new WaitForSeconds(2);
		CameraLerp.InstantSwitch(carDoor.Find("camHook2"), cs2);
		carDoor.Find("shutter").ZKlocalScaleTo(new Vector3(1,1,1), .34f).setEaseType(EaseType.QuintIn).setDelay(shutterDelay).start();
		FindObjectOfType<FactoryAlarm>().on = false;
		ServiceSingleton<AudioManager>.I().PlaySequence3D(shutters, carDoor.Find("shutter").position);
		yield return new WaitForSeconds(3f);
		Destroy(car);
		ShopItem().SimpleBuy(null, 1);
		CameraLerp.InstantDefault();
		ServiceSingleton<GameManager>.I().GoToNormalState();
		Exit();
	}
	/// <summary>
	/// Wraps each renderer whose name contains "wheel" in a new pivot at the wheel's position,
	/// aligned with the car. That way a rotation about local x spins the wheel about its own
	/// centre. Slots for other renderers stay null, and Update skips them.
	/// </summary>
	void FetchWheels(GameObject car){
		deliveryCar = car;
		MeshRenderer[] allRends = car.GetComponentsInChildren<MeshRenderer>();
		wheelsForRotate = new Transform[allRends.Length];
		for(int i=0;i<allRends.Length;i++){
			if(allRends[i].gameObject.name.ToLower().Contains("wheel")){
				Transform origParent = allRends[i].transform.parent;
				Transform newParent = new GameObject("whlPar").transform;
				newParent.position = allRends[i].transform.position;
				newParent.rotation = deliveryCar.transform.rotation;
				allRends[i].transform.parent = newParent;
				newParent.parent = origParent;
				wheelsForRotate[i] = newParent;
			}
		}
	}
	void Update(){
		float sensitivity = 2f;
		// RoundToInt of time times 2 steps twice a second, so the offset jumps by 0.1 each step.
		// For example, at time 1.0 the offset is 0.2, while the seasonal kiosk, shifted by 0.3 s,
		// rounds 2.6 up to 3 and gets 0.3.
		float uvAdditive = .1f * Mathf.RoundToInt((Time.time+(seasonalKiosk?.3f:0))*sensitivity);
		carMaterial.material.mainTextureOffset = new Vector2(uvAdditive, 0);
		if(deliveryCar!=null){
			if(wheelsForRotate!=null)
				for(int i=0;i<wheelsForRotate.Length;i++){
					if(wheelsForRotate[i]!=null){
						// The wheels turn 150 degrees per unit the car moved since the last frame.
						float m = Vector3.Distance(deliveryCar.transform.position, deliveryCarLastPosition);
						wheelsForRotate[i].Rotate(new Vector3(1,0,0)*m*150);
					}
				}
			deliveryCarLastPosition = deliveryCar.transform.position;
		}
	}
	public static bool OobletHasLicense(OobletStats oob){
		return oob.hasDrivingPermit;
	}
	public void Look(PlayerInteraction i){
		// Out of stock means the shop slot is missing or empty.
		if(TodaysOobmobile()==null){
			DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, "They're out of vehicles right now. Maybe I should come back tomorrow.", DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
			return;
		}
		List<OobletStats> licensed = ManagerSingleton<OobletManager>.I().FilteredListOfPlayerOoblets(OobletHasLicense);
		bool permitExists = (licensed.Count>0);
		UI_InfoDialog dialog;
		// Without any permit, a warning dialog is shown, and its confirm action opens the kiosk.
		if(!permitExists){

			dialog = UIManager.I().GetPanel<UI_InfoDialog>(null, 1);
			 dialog.ShowText("It looks like none of your Ooblets have a vehicle permit. If you buy this vehicle you'll have to hold onto it until your Ooblet is licensed!",true,700);
			 UI_InfoDialog.instance.action += delegate(){ 
				OpenKiosk(); 
			};
		}else{
			OpenKiosk();
		}

	}
    void OpenKiosk()
    {
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        CameraLerp.InstantSwitch(camTarget, cs);
        carForScreen = DrawCar(true, TodaysOobmobile() as OobletAccessory);
		Player.BeInvisible();
        // The panel opens one second later, after the camera has switched.
        HelperMonkey.I().DoThisInXSeconds(1f, delegate { UIManager.I().GetPanel<UI_DMVKiosk>().Init(this); });
    }
    internal void Exit()
    {
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        CameraLerp.InstantDefault();
		Player.BeVisible();
        Destroy(carForScreen);
		PlayerAnimator.overrideTarget = null;

	}

	/// <summary>
	/// Uses the first of today's items in the chosen inventory, or null if that inventory is
	/// missing.
	/// </summary>
	public ShopInventory.ShopItem ShopItem(){
		ShopInventory chosenInventory = seasonalKiosk? ManagerSingleton<ShopManager>.I().dmvShop_seasonal : ManagerSingleton<ShopManager>.I().dmvShop_vanilla;

		if(chosenInventory!=null){
			return HelperMonkey.SafeFetch<ShopInventory.ShopItem>(0,chosenInventory.GetTodaysItems());
		}
		return null;
	}
	public CollectableItem TodaysOobmobile(){
		ShopInventory.ShopItem si = ShopItem();
		if(si!=null){
			return (!si.IsEmpty())?si.item:null;
		}
		return null;
	}

    /// <summary>
    /// The preview sits at renderCarPos at scale 1, spins at 45 and is drawn with the unlit
    /// material. The delivery car spawns at the spawn child at scale 1.7. A null vehicle gives
    /// null.
    /// </summary>
    GameObject DrawCar(bool forScreen, OobletAccessory chosenVehicle)
	{
		Transform target = forScreen?renderCarPos:carDoor.Find("spawn");
		if (chosenVehicle == null)
			return null;
		GameObject inst = Instantiate(chosenVehicle.prefab);
		inst = OobletAccessory.Oobmobile_SimplifyInstanceForSimpleRender(inst);
		inst.transform.position = target.position;
		inst.transform.rotation = target.rotation;
		GraphicsLibrary.ResizeGameObject(inst, RenderUIMesh.SizeAdjusterMethod.heightAndWidthAndDepth, forScreen?1:1.7f);
        if (forScreen)
        {
			inst.AddComponent<SpinAThing>().speed = 45;
			MeshRenderer[] allRends = inst.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer rend in allRends){
				rend.sharedMaterial = unlit;
			}
        }
		return inst;

	}
	public string[] FetchHeaders()
    {
        return new string[0];
    }
}
