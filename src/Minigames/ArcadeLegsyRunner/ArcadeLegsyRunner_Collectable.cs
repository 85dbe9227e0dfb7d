/*
 * Runner item that the player collects by touching it. On contact it plays its sound and changes
 * lives, score and speed through the runner manager, then physics impulses knock it away and it is
 * destroyed after a delay. Its settings are chosen per arcade game mode and cached on first use.
 * Objects with the same name id, once any parenthesised suffix is stripped, share static records
 * of how many are alive and when one last started, and GetSpawnProbability uses those records to
 * gate spawning.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
public class ArcadeLegsyRunner_Collectable : MonoBehaviour
{
   /// <summary>
   /// Live spawn contexts listed per name id and shared by every collectable. The length of a list
   /// is what maxNumberAlive is checked against.
   /// </summary>
   static Dictionary<string, List<SpawnContext>> activeSpawns = new Dictionary<string, List<SpawnContext>>();
   /// <summary>
   /// The time each id last reached Start, read by the cooldown check in GetSpawnProbability.
   /// </summary>
   static Dictionary<string, float> lastSpawnTimes = new Dictionary<string, float>();
   
   [System.Serializable]
   public class CollectableSettings
   {
      public string gameMode;
      [Tooltip("Wait for the level to be active for this long before obj can spawn.")]
      public float waitForSecondsToSpawn;
      [Tooltip("Wait this long before spawning another of this obj.")]
      public float secondsToWaitToSpawnAnother;
      
      [Header("Spawn Settings")]
      public int spawnProbability = 1;
      [Tooltip("How many of this obj can exist at once. If value less than zero this setting is ignored.")]
      public int maxNumberAlive = -1;
      
      [Header("Collect Settings")]
      public AudioSequence collectSound;
      [Tooltip("How it modifies the score")]
      public int points;
      [Tooltip("How it modifies player lives")]
      public int lives;
      public bool goFast;
      
      [Header("Misc")]
      public Vector3 rotateOverTime;
      
      [Header("Destroy Settings")]
      public float destroyDelay = 3;
      public float destroyForce = 10;
      public float destroyTorque = 10;
   }

   private class SpawnContext
   {
      public string id;
      public float lastSpawnTime;
   }

   [SerializeField]
   private CollectableSettings[] allSettings;
   
   private bool mIsDestroying;
   private Collider[] mColliders;
   private Rigidbody mRigidbody;
   private CollectableSettings mCachedSettings;
   private SpawnContext mCachedSpawnCtx;

   /// <summary>
   /// Takes the first entry whose gameMode equals the current arcade game mode and caches it. When
   /// none matches, it logs an error, returns null and searches again on the next access.
   /// </summary>
   private CollectableSettings mSettings
   {
      get
      {
         if (mCachedSettings == null)
         {
            string curGameMode = ArcadeMinigamesManager.GetGameMode(); 
            for (int i = 0; i < allSettings.Length; i++)
            {
               if (allSettings[i].gameMode == curGameMode)
               {
                  mCachedSettings = allSettings[i];
                  break;
               }
            }

            if (mCachedSettings == null)
            {
               Debug.LogError("Failed to find settings for collectable", gameObject);
            }
         }
         
         return mCachedSettings;
      }
   }

   private SpawnContext mSpawnCtx
   {
      get
      {
         if (mCachedSpawnCtx == null)
         {
            mCachedSpawnCtx = new SpawnContext();

            // Strips a non-word character followed by a parenthesised part, so objects named "Coin
            // (2)" and "Coin" share the id "Coin" and are counted together.
            string matchPattern = @"(\W\(.*\))";
            var match = Regex.Match(gameObject.name, matchPattern);
            string nameMinusIndex = gameObject.name;
            if (match != null && !string.IsNullOrEmpty(match.Value))
            {
               nameMinusIndex = nameMinusIndex.Replace(match.Value, "");
            }
            
            mCachedSpawnCtx.id = nameMinusIndex;
            mCachedSpawnCtx.lastSpawnTime = Time.time;

            // Creating the list here lets Awake index activeSpawns by id without checking first.
            if (!activeSpawns.ContainsKey(nameMinusIndex))
            {
               activeSpawns.Add(nameMinusIndex, new List<SpawnContext>());
            }
         }

         return mCachedSpawnCtx;
      }
   }
   
   private void Awake()
   {
      // Colliders become triggers and the body becomes kinematic, so the item stays still and only
      // reports overlaps until it is collected.
      mColliders = GetComponents<Collider>();
      for (int i = 0; i < mColliders.Length; i++)
      {
         mColliders[i].isTrigger = true;
      }

      mRigidbody = GetComponent<Rigidbody>();
      mRigidbody.isKinematic = true;

      // Registering here counts this object toward its id's maxNumberAlive until OnDestroy removes
      // it.
      activeSpawns[mSpawnCtx.id].Add(mSpawnCtx);
   }

   private void Start()
   {
      // Records the current time as the id's last spawn time, which restarts the
      // secondsToWaitToSpawnAnother cooldown for every object with the same id.
      if (!lastSpawnTimes.ContainsKey(mSpawnCtx.id))
      {
         lastSpawnTimes.Add(mSpawnCtx.id, Time.time);
      }
      else
      {
         lastSpawnTimes[mSpawnCtx.id] = Time.time;
      }
   }

   private void OnTriggerEnter(Collider other)
   {
      if (other.gameObject.GetComponent<ArcadeLegsyRunnerPlayerCollider>() == null)
         return;

      ServiceSingleton<AudioManager>.I().PlaySequence(mSettings.collectSound);

      // Any nonzero lives value goes to the manager; only an item with zero lives calls the
      // player's OnCollect.
      int liveChange = mSettings.lives;
      if (liveChange > 0)
      {
         ArcadeLegsyRunnerManager.instance.ChangeLives(liveChange);
      }
      else if (liveChange < 0)
      {
         ArcadeLegsyRunnerManager.instance.ChangeLives(liveChange);
      }
      else
      {
         ArcadeLegsyRunnerPlayer.instance.OnCollect();
      }
      ArcadeLegsyRunnerManager.instance.ChangeScore(mSettings.points, true);
      
      if (mSettings.goFast)
      {
         ArcadeLegsyRunnerManager.instance.GoFast(3);
      }
      
      // Turning off the kinematic flag lets the impulses below move the item.
      mRigidbody.isKinematic = false;
      
      // Reparenting stops it from moving with its previous parent while it flies off.
      transform.parent = ArcadeLegsyRunnerManager.instance.BoardTransform;

      Vector3 dir = Vector3.up;
      // The force is (±0.25, 1, 1) times destroyForce, for example (2.5, 10, 10) with a force of
      // 10 and a positive roll.
      dir.x = RandomDir() / 4;
      dir.z = 1;
      mRigidbody.AddForce(dir * mSettings.destroyForce, ForceMode.Impulse);
      float torque = mSettings.destroyTorque;
      // The same vector is reused for torque. With a torque of 10 it becomes (±2.5, ±10, ±10),
      // each sign rolled separately.
      dir.x *= RandomDir() * torque;
      dir.y *= RandomDir() * torque;
      dir.z *= RandomDir() * torque;
      mRigidbody.AddTorque(dir, ForceMode.Impulse);

      // Stops the spin in Update so only the torque turns the item.
      mIsDestroying = true;
      
      Destroy(gameObject, mSettings.destroyDelay);

      // Colliders are switched off so the item cannot be collected again during destroyDelay.
      for (int i = 0; i < mColliders.Length; i++)
      {
         mColliders[i].enabled = false;
      }
   }

   private void Update()
   {
      if (mIsDestroying == false)
      {
         if (mSettings.rotateOverTime.x != 0 || mSettings.rotateOverTime.y != 0 || mSettings.rotateOverTime.z != 0)
         {
            transform.Rotate(mSettings.rotateOverTime * Time.deltaTime);
         }
      }
   }

   private float RandomDir()
   {
      // Random.Range with ints excludes the upper bound, so this gives -1 or 1 with even odds.
      return Random.Range(0, 2) * 2 - 1;
   }

   /// <summary>
   /// Returns 0 while any gate blocks spawning, otherwise the spawnProbability weight. For example,
   /// the result is 0 when maxNumberAlive is 2 and two objects are registered, or when a 5 s
   /// cooldown last started at 10 s and the time is now 13 s.
   /// </summary>
   public int GetSpawnProbability()
   {
      if (activeSpawns.ContainsKey(mSpawnCtx.id) == false)
      {
         activeSpawns.Add(mSpawnCtx.id, new List<SpawnContext>());
      }
      
      var alreadySpawned = activeSpawns[mSpawnCtx.id];
      if (mSettings.maxNumberAlive > 0 
          && alreadySpawned.Count >= mSettings.maxNumberAlive)
      {
         return 0;
      }

      if (lastSpawnTimes.ContainsKey(mSpawnCtx.id))
      {
         if (mSettings.secondsToWaitToSpawnAnother > 0
             && Time.time - lastSpawnTimes[mSpawnCtx.id] < mSettings.secondsToWaitToSpawnAnother)
         {
            return 0;
         }
      }

      // With waitForSecondsToSpawn set to 4, nothing spawns until the level has been active for 4
      // seconds.
      if (mSettings.waitForSecondsToSpawn > 0
          && ArcadeLegsyRunnerManager.instance.GetLevelActiveTime() < mSettings.waitForSecondsToSpawn)
      {
         return 0;
      }

      return mSettings.spawnProbability;
   }

   private void OnDestroy()
   {
      // Removing the context frees a slot under maxNumberAlive for this id.
      activeSpawns[mSpawnCtx.id].Remove(mSpawnCtx);
   }
}
}
