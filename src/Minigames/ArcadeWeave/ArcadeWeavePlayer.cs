/*
 * Drives the player in a side-scrolling arcade minigame: while a button or the left mouse button
 * is held, an upward force pushes it, and otherwise its own gravity pulls it down, both scaled up
 * by the manager's difficulty. Update reads input and toggles the speed-boost effects, FixedUpdate
 * applies forces, keeps the player inside vertical bounds and manages the looping audio. Touching
 * an object that carries the hurt component deals damage. After a hit, the player is invincible
 * for three seconds and its sprite flashes. Only one instance is kept, through the static field.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{


  public class ArcadeWeavePlayer : MonoBehaviour
  {
    public Collider Collider => mCollider;

    [SerializeField] private SpriteRenderer spriteRenderer = default;
    [SerializeField] private float upForce = default;

    [Header("Sound")]
    [SerializeField] private AudioSequence goFastStartSound = default;
    [SerializeField] private AudioSequence goFastSound = default;
    [SerializeField] private AudioSequence stopGoFastSound = default;
    [SerializeField] private AudioSequence fallingSound = default;
    [SerializeField] private AudioSequence climbingSound = default;
    [SerializeField] private AudioSequence climbingStartSound = default;
    [SerializeField] private AudioSequence climbingEndSound = default;
    [SerializeField] private AudioSequence damageSound = default;
    [SerializeField] private AudioSequence deathSound = default;
    [SerializeField] private AudioProperties moveUpSound = default;
    [SerializeField] private Transform flameEffect = default;
    [SerializeField] private Color flameColor = default;

    public static ArcadeWeavePlayer instance = null;
    private Rigidbody mRigidBody = null;
    private Animator mAnim = null;
    private bool mInvincible = false;
    private bool debugInvincible = false;
    private Collider mCollider = null;
    /// <summary>
    /// Applied manually in FixedUpdate as a force, because Rigidbody gravity is switched off in
    /// Awake.
    /// </summary>
    private Vector3 gravity = new Vector3(0, -15.696f, 0);

    /// <summary>
    /// Vertical limits: leaving them clamps the player back in and costs one health per physics
    /// step outside.
    /// </summary>
    private float yPoBounds = 9.8f;
    private float yNegBounds = -13f;
    private bool mHasInput = false;
    private bool mSpeedFxActive = false;
    private AudioSource mFallingSrc = null;
    private AudioSource mClimbingSrc = null;
    private AudioSource mBoostLoopSrc = null;
    private System.Collections.IEnumerator mIEFlashing = null;
    private WaitForSeconds mFlashingWait = new WaitForSeconds(0.1f);

    private void Awake()
    {
      // A second player destroys itself, so the first one registered stays the static instance.
      if (instance != null)
      {
        Destroy(gameObject);
        return;
      }

      instance = this;
      mRigidBody = GetComponent<Rigidbody>();
      mRigidBody.useGravity = false;
      mCollider = GetComponentInChildren<Collider>();
      mAnim = GetComponent<Animator>();
      // Quiet start: shows the non-boosted visuals without playing the stop-boost sound.
      SetFlame(false, true);
    }

    /// <summary>
    /// Difficulty is read as a percentage, so 150 gives 1.5. Callers wrap this value in
    /// Mathf.Max(1, ...), so forces are never scaled below their base value.
    /// </summary>
    private float GameDiffFactor()
    {
      return ArcadeWeaveManager.instance.GetGameDifficutly() * 0.01f;
    }

    private void Update()
    {
      // Once no lives remain, input is no longer read or passed to the animator.
      if (ArcadeWeaveManager.instance.GetLives() <= 0)
      {
        return;
      }

      mHasInput = AnyInput();
      mAnim.SetBool("Up", mHasInput);

      // SetFlame is only called when the manager's override state differs from mSpeedFxActive, so
      // the looping boost source is started or destroyed just once per change.
      if (ArcadeWeaveManager.instance.isOverridingSpeed)
      {
        if (mSpeedFxActive == false)
        {
          SetFlame(true);
        }
      }
      else if (mSpeedFxActive == true)
      {
        SetFlame(false);
      }
    }

    /// <summary>
    /// Turns the boost look on or off together: looping boost audio, animator layer 1 weight, flame
    /// object and sprite tint. Passing quiet skips the start and stop sounds.
    /// </summary>
    private void SetFlame(bool on, bool quiet = false)
    {
      if (on)
      {
        if (!quiet)
        {
          ServiceSingleton<AudioManager>.I().PlaySequence(goFastStartSound);
        }
        // Plays only the first clip of the sequence and keeps its source, so it can loop until the
        // boost ends.
        mBoostLoopSrc = ServiceSingleton<AudioManager>.I().Play2D(goFastSound.chain[0], goFastSound.volumeMultiplierForChain, goFastSound.pitchMultiplierForChain);
      }
      else
      {
        if (!quiet)
        {
          ServiceSingleton<AudioManager>.I().PlaySequence(stopGoFastSound);
        }
        if (mBoostLoopSrc != null)
        {
          Destroy(mBoostLoopSrc.gameObject);
          mBoostLoopSrc = null;
        }
      }
      mAnim.SetLayerWeight(1, on ? 1 : 0);
      mSpeedFxActive = on;
      flameEffect.gameObject.SetActive(on);
      spriteRenderer.color = on ? flameColor : Color.white;
    }

    private void FixedUpdate()
    {
      bool hitBounds = false;
      // At the edge the position is clamped and vertical velocity is zeroed, so the player stops
      // flush against the bound.
      if (transform.position.y > yPoBounds || transform.position.y < yNegBounds)
      {
        Vector3 pos = transform.position;
        pos.y = Mathf.Clamp(pos.y, yNegBounds, yPoBounds);
        transform.position = pos;
        Vector3 vel = mRigidBody.velocity;
        vel.y = 0;
        mRigidBody.velocity = vel;
        hitBounds = true;
        // player is losing, by bumping into bounds
        ArcadeWeaveManager.instance.ModifyHealth(-1);
      }

      if (mHasInput)
      {
        // At a bound, thrust is applied only when y is below 0, which is the bottom edge. Pressing
        // into the top edge adds no further push.
        if (!hitBounds || (hitBounds && transform.position.y < 0))
        {
          mRigidBody.AddForce(Vector3.up * upForce * Mathf.Max(1f, GameDiffFactor()));
        }
        // The climbing loop is created once when the button is first held, and the start sound
        // plays alongside it.
        if (mClimbingSrc == null)
        {
          mClimbingSrc = ServiceSingleton<AudioManager>.I().Play2D(climbingSound.chain[0], climbingSound.volumeMultiplierForChain, climbingSound.pitchMultiplierForChain);
          ServiceSingleton<AudioManager>.I().PlaySequence(climbingStartSound);
        }
      }
      else
      {
        // Mirrors the thrust rule: at a bound, gravity is applied only when y is above 0, the top
        // edge. This keeps the player from being pushed further into the floor.
        if (!hitBounds || (hitBounds && transform.position.y > 0))
        {
          mRigidBody.AddForce(gravity * Mathf.Max(1f, GameDiffFactor()));
        }
        // Releasing the button ends the climbing loop and plays its end sound.
        if (mClimbingSrc != null)
        {
          Destroy(mClimbingSrc.gameObject);
          mClimbingSrc = null;
          ServiceSingleton<AudioManager>.I().PlaySequence(climbingEndSound);
        }
      }

      // The falling loop is started lazily and kept playing; only its volume changes.
      if (mFallingSrc == null)
      {
        mFallingSrc = ServiceSingleton<AudioManager>.I().Play2D(fallingSound.chain[0], fallingSound.volumeMultiplierForChain, fallingSound.pitchMultiplierForChain);
      }

      // the faster the fall, the louder the falling sound
      float velo = Mathf.Clamp01((1f - mRigidBody.velocity.y) / 10);
      // For example, y velocity -4 gives (1+4)/10 = 0.5 volume, and -9 or lower gives full volume.
      // At y velocity 1 or higher the value is 0, and the last volume is left as it was.
      if (velo > 0)
      {
        mFallingSrc.volume = Mathf.Lerp(0, 1f, velo);
      }
    }

    private bool AnyInput()
    {
      InputController ic;
      Rewired.Player player;
      InputController.GetInputObjects(out ic, out player);
      // Accepts either the left mouse button or the Rewired arcade button held on the current
      // player.
      return (Input.GetMouseButton(0) || ic.Arcade1BtnHeld(player));
    }

    private void OnTriggerEnter(Collider col)
    {
      ArcadeWeave_HurtPlayer hurt = col.gameObject.GetComponent<ArcadeWeave_HurtPlayer>();
      if (hurt != null)
      {
        // Damage is applied by the obstacle's own HurtPlayer, and only while CanHurt allows it.
        if (CanHurt() == true)
        {
          hurt.HurtPlayer();
        }
      }
    }

    public void OnDeath()
    {
      // Destroys all three looping sources; StopSound clears each field through ref.
      StopSound(ref mBoostLoopSrc);
      StopSound(ref mClimbingSrc);
      StopSound(ref mFallingSrc);
    }

    private void StopSound(ref AudioSource src)
    {
      if (src == null)
      {
        return;
      }

      Destroy(src.gameObject);
      src = null;
    }

    public bool CanHurt()
    {
      // No damage is taken while hit-invincible, while debug-invincible, or while the arcade is
      // quitting the minigame.
      return (mInvincible == false && debugInvincible == false && ArcadeMinigamesManager.IsQuittingMiniGame == false);
    }

    public void OnHurt()
    {
      if (mInvincible == true)
      {
        return;
      }

      StartCoroutine(_Hurt());
    }

    private System.Collections.IEnumerator _Hurt()
    {
      // Picks the damage or death sound from the lives count at the moment of the hit.
      if (ArcadeWeaveManager.instance.GetLives() > 0)
      {
        ServiceSingleton<AudioManager>.I().PlaySequence(damageSound);
      }
      else
      {
        ServiceSingleton<AudioManager>.I().PlaySequence(deathSound);
      }
      mAnim.SetTrigger("Hurt");
      mInvincible = true;

      // Any flashing coroutine still running is stopped before a new one starts, so two never
      // alternate the alpha at once.
      if (mIEFlashing != null)
      {
        StopCoroutine(mIEFlashing);
      }
      mIEFlashing = _Flash();
      StartCoroutine(mIEFlashing);

      yield return new WaitForSeconds(3f);
      mInvincible = false;
    }

    private System.Collections.IEnumerator _Flash()
    {
      // Alternates full and half alpha every 0.1 s until invincibility ends, then restores full
      // alpha. Only alpha changes, so the boost tint is kept.
      while (mInvincible == true)
      {
        SetSpriteAlpha(1f);
        yield return mFlashingWait;
        SetSpriteAlpha(0.5f);
        yield return mFlashingWait;
      }
      SetSpriteAlpha(1f);
      mIEFlashing = null;
    }

    private void SetSpriteAlpha(float alpha)
    {
      Color col = spriteRenderer.color;
      col.a = alpha;
      spriteRenderer.color = col;
    }
  }


}
