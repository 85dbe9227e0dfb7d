using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entity that timed effects act on (sleepiness, stamina, music, AFK), each kept by its
/// effect manager.
/// </summary>
public class ManMadeEntity : MonoBehaviour
{
	public EffectManager effectManager = new EffectManager();
}

public enum EffectType
{
	HaveToSleepInBed,
	InflictedStamina,
	MusicPlaying,
	OobAFK
}

[System.Serializable]
public class EffectManager
{
	private Dictionary<EffectType, Effect> effects = new Dictionary<EffectType, Effect>();

	/// <summary>
	/// Returns the entity's effect of this type, starting it if the entity has none yet.
	/// </summary>
	public Effect GetOrRefreshEffect(EffectType type)
	{
		if (!effects.TryGetValue(type, out var effect))
		{
			effect = new Effect(type);
			effects[type] = effect;
		}
		return effect;
	}
}

public class Effect
{
	public EffectType type;

	public int timeToLive;

	public float strength;

	public bool isNull;

	public Effect(EffectType type)
	{
		this.type = type;
	}

	public void UpdateTimeToLive(int days)
	{
		timeToLive = days;
	}

	public void UpdateStrength(float value)
	{
		strength = value;
	}
}
