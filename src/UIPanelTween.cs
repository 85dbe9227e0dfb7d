/*
 * Asset listing the tween steps applied to a UI panel.
 */
using System;
using UnityEngine;
public class UIPanelTween : ScriptableObject
{
	public Tween[] tweens;

	[Serializable]
	public class Tween
	{
		public TweenType type;
		public enum TweenType {translateY,scale,alpha,translateX,modalFade,rotateZ}
		public float time;
		public float delay;
		/// <summary>
		/// Duration including delay, e.g. 0.3 + 0.1 = 0.4.
		/// </summary>
		public float TotalTime() { return time + delay; }
		public float value;
		public Prime31.ZestKit.EaseType easing;
		public string grpName;
	}
}
