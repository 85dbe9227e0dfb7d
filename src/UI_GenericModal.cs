/*
 * A modal backdrop whose image colour can be set or picked at random from a palette. When it
 * closes, it detaches its particle systems so they play out and are destroyed on their own.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class UI_GenericModal : UI_Panel, IRecordInstance {
	public static UI_GenericModal instance;
	public void RecordInstance()   {	instance = this;	}

	public Color[] randomizedColors;
	public UnityEngine.UI.Image modalImage;

	public void RandomizeColor() {
		SetColor(randomizedColors[UnityEngine.Random.Range(0,randomizedColors.Length)]);
	}

	public void SetColor (Color col) {
		if (this.modalImage == null)	return;
		this.modalImage.color = col;
	}

	public static void CloseIfInstanced () {
		if (instance && !instance.closing)
			instance.BeginClose();
	}

	public ParticleSystem[] particles;
	public override void OnPanelIsClosing() {
		ReleaseParticles();
	}
	/// <summary>
	/// Detaching the particles from their parent lets them outlive the closing panel.
	/// </summary>
	void ReleaseParticles() {
		foreach (var go in particles) {
			go.transform.parent = null;
			NewAutoDestroy.Particles(go,1);
		}
	}
}
