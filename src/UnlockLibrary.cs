/*
 * Holds asset references for town projects, clubhouse repairs, gift baskets and other unlocks,
 * grouped under section banners, plus the baked photo booth photos. GetTownProject maps a
 * TownProjectTag onto townProjects by its numeric value. BakedPhotoBoothPhoto.Get searches
 * bakedPhotos by uuid through the instance that DataLibrary holds.
 */
using Badges;
using System;
using TownProjects;
using UnityEngine;

public class UnlockLibrary : ScriptableObject {
	///////////
	///COLLECTIONS 
	////////////
	public float header_collections;
	/// <summary>
	/// GetTownProject indexes this array by the integer value of TownProjectTag, so element order
	/// must follow the enum.
	/// </summary>
	public TownProject[] townProjects;
	public TownProjectBundle[] townProjectBundles;
	public TownProjectBundle[] townProjectBundles_v2;
	////////////////
	///TOWN HALL
	///////
	public TownProjectTag[] flatTownProjects;
	public GameObject fixUpHouse;
	public float header_townhall;
	public QuestStatus remindPlayer;
	public GameObject tinstlesCardboardDesk;
	public GameObject presentationBoard;
	public GameObject presentationBoard_interactable;
	////////////////
	///PLAYER SHOP
	///////

	public float header_playershop;
	public GameObject playerShopRepairKit;
	/// <summary>
	/// Three cutscene templates declared in one statement, each a separate serialized field.
	/// </summary>
	public CutsceneTemplate playerShopCutscene1, playerShopCutscene2, playerShopCutscene3;

	////////////////
	///Clubhouses
	///////
	public float header_clubhouses;
	public float header_small_frunbuns;
	public DialogueGroup meldaFrunbunsDialogue;
	public GameObject frunbunsRepairKit;
	public GameObject frunbunsFlag, frunbunsRepairKit2;
	public CutsceneTemplate frunbunsCutscene1, frunbunsCutscene2, frunbunsCutscene3;

	public float header_small_mossprouts;
	public CutsceneTemplate mossproutsCutscene, mossproutsCutscene2, mossproutsCutscene3;
	public GameObject mossproutsRepairKit;

	public float header_small_mimpins;
	public DialogueGroup videonMimpinsDialogue;
	public GameObject mimpinsFixup;
	public CutsceneTemplate mimpins_inside;

	public float header_small_peaksnubs;
	public GameObject peaksnubsGate;
	public GameObject peaksnubsRepairKit, peaksnubsFlag;
	public CutsceneTemplate peaksnubsCutscene1, peaksnubsCutscene2, peaksnubsCutscene3;

	////////////////
	///Gift Basket
	///////
	public float header_giftBaksets;
	public float header_small_A;
	public GameObject giftBasketA;
	public CutsceneTemplate giftBasketA_cutscene1, giftBasketA_cutscene2;

	public float header_small_B;
	public GameObject giftBasketB;
	public CutsceneTemplate giftBasketB_cutscene1, giftBasketB_cutscene2;

	////////////////
	///Reconstitoot
	///////
	public float header_misc;
	public float header_small_reconstitoot;
	public CutsceneTemplate reconstitootCustscene;
	public CutsceneTemplate reconstitoot_new_cutscene;
	public CutsceneTemplate reconstitoot_new_cutscene2;

	////////////////
	///DMV
	///////
	public float header_small_scanner;
	public CutsceneTemplate scannerCutscene;
	public float header_small_DMV;
	public CutsceneTemplate openDMVCutscene1, openDMVCutscene2, openDMVCutscene3;
	public GameObject openDmvRepairKit;

	////////////////
	///ROBOT
	///////
	public float header_small_hankerbot;
	public GameObject hankerbotDeposit;
	public CutsceneTemplate hankerbotCutscene;
	public CutsceneTemplate hankerbotCutscene2;


	////////////////
	///Event
	///////
	public float header_small_events;
	public GameObject badgetownDayDecor;

	////////////////
	///Stickies
	///////
	public float header_set1;
	public float header_small_printyPress;
	public CutsceneTemplate arahStickersCutscene;
	public CutsceneTemplate arahStickersCutscene2;
	public GameObject printypressDeposit;

	////////////////
	///GotsaplopCutscene
	///////
	public float header_small_gotsaplopOrders;
	public CutsceneTemplate gotsaplopCutscene;


	////////////////
	///Sixpack
	///////
	public float header_small_scanSixOoblets;
	////////////////
	///SET TWO
	///////
	public float header_set2;
	public float header_small_oobnetTower;
	public DialogueGroup oobnet_dontLeave;
	public DialogueGroup fishingTutorial_dontLeave;

	public CutsceneTemplate towerCutscene1, towerCutscene2, towerCutscene3, towerCutscene4;

	////////////////
	///ShippingCrate
	///////
	public float header_small_exportCrateA;
	public CutsceneTemplate exportCrateA_cutscene1, exportCrateA_cutscene2;
	public GameObject exportCrate;

	////////////////
	///WILDS
	///////
	public float header_small_wilds;
	public CutsceneTemplate tp_wildsCutscene1, tp_wildsCutscene_yes, tp_wildsCutscene_no;

	////////////////
	///SET THREE
	///////

	public float header_set3;
	public float header_small_danceBarnProject;
	public GameObject dancebarnRepairkit;
	public CutsceneTemplate tinstle_danceBarnEnd;

	public float header_small_balloonProject;
	public NPCSchedule balloon_gimbleWait;
	public CutsceneTemplate tp_balloon1, tp_balloon2, balloonUpgrade_cs, balloonUpgrade_cs2;
	public GameObject balloon_repairKit, fixedBalloon, brokenBalloon, balloon_upgradeKit;

	public string header_small_exportCrateB;
	public CutsceneTemplate exportCrateB_cutscene1, exportCrateB_cutscene2;

	public float header_small_reconstitootB;

	////////////////
	///SET FOUR
	///////

	public float header_set4;

	public float header_small_mamoonia;
	public CutsceneTemplate tp_gettingOnBalloon_mamoonia;

	public string header_small_exportCrateC;
	public CutsceneTemplate exportCrateC_cutscene1, exportCrateC_cutscene2;

	public string header_small_scanTwelveOoblets;

	public float header_bundleCompleteStuff;
	public QuestStatus bundleCompleteQuest;
	/// <summary>
	/// Five completion cutscenes, named by index 0 to 4.
	/// </summary>
	public CutsceneTemplate cs_bundle0Complete, cs_bundle1Complete, cs_bundle2Complete, cs_bundle3Complete, cs_bundle4Complete;

	public GameObject dirigibleTownInteract;

	////////////////
	///SET FIVE
	///////

	public float header_set5;

	////////////////
	///SET SIX
	///////

	public float header_small_Oobnet;

	public float header_small_Pantsabearhill;
	public SendableMailData pantsabearAvailableMail;
	public CutsceneTemplate cs_pantsabearRelicActive;
	public CutsceneTemplate cs_pantsabearRelicDone;
	public GameObject
		pantsabearHillTowerTSInteract,
		pantsabearHillRelicKit,
		pantsabearHillAllPiecesKit;

	public CollectableItem
		pantsabearHillRelic,
		pantsabearHillFakeRock,
		pantsabearHillWorldPiece;
	public SendableMailData diribileFirstMail;
	public CollectableItem oobletIslandMap;
	public QuestStatus quest_oobletIsland;

	public float header_small_BungleHQ;
	public CollectableItem ochSeal;

	public BakedPhotoBoothPhoto[] bakedPhotos;

	/// <summary>
	/// Goes through DataLibrary, so it returns whichever UnlockLibrary that library references at
	/// call time.
	/// </summary>
	public static UnlockLibrary Get() {
		return DataLibrary.Get().unlockLibrary;
	}

	public TownProject GetTownProject(TownProjectTag tag) {
		// e.g. a tag whose value is 3 returns townProjects[3]; a value that OutOfRange rejects
		// gives null instead of throwing here.
		int index = (int)tag;
		if(HelperMonkey.OutOfRange(index, townProjects.Length)) {
			return null;
		}

		return townProjects[index];
	}

	[Serializable]
	public class BakedPhotoBoothPhoto {
		public string uuid;
		public Texture2D full;
		public Texture2D downloadable;
		public Texture2D thumb;
		/// <summary>
		/// New entries start at -1 until a value is set in the asset.
		/// </summary>
		public int slot = -1;

		public static BakedPhotoBoothPhoto Get(string uuid) {
			// Linear search by exact uuid; the first match is returned and an unmatched uuid gives
			// null.
			for(int i = 0; i < UnlockLibrary.Get().bakedPhotos.Length; i++) {
				if(UnlockLibrary.Get().bakedPhotos[i].uuid == uuid) {
					return UnlockLibrary.Get().bakedPhotos[i];
				}
			}

			return null;
		}
	}
}
