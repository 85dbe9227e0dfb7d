/*
 * Draws a battle move onto a card face in 3D or 2D form. Render sets fallback fonts for Chinese
 * and then picks a path by threeDee. Render3D fills the texts from the move and its card template
 * and creates five material instances on the first call only, reusing them afterwards. When greyed
 * out, it swaps their shaders for greyOutShader. Shiny templates start a repeating coroutine that
 * scrolls the shiny layer's texture offset. Render2D sets the texts, the colour and a foil
 * background when the level is not zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_BattleMoveRenderer2 : MonoBehaviour {

	public bool threeDee;

	[Header("3D stuff")]
	public TMP_Text moveName;
	public TMP_Text moveDesc;
	public TMP_Text actionPoints;
	public TMP_Text turns;

	public MeshRenderer card;
	public MeshRenderer graphic;
	public MeshRenderer back;
	public MeshRenderer strip;
	public MeshRenderer cornerBit;
	public MeshRenderer shiny;
	public MeshRenderer turnsBit;
	public MeshRenderer otugBit;
	public Material materialToInstance;
	/// <summary>
	/// Per-card instances: 0 is the card face (also used by turnsBit and otugBit), 1 the move
	/// graphic, 2 the strip colour, 3 the back and 4 the shiny layer.
	/// </summary>
	Material[] materials;
	public Material colorMaterial;
	public Shader greyOutShader;

	[Header("2D stuff")]
	public Image twoDee_moveNameBG;
	public RawImage twoDee_moveGraphic;
	public Image twoDee_cardBG;

	public Material shinyMaterial;

	public TMP_Text otugText;

	BattleLibrary.CardTemplate template;

	public void Render(BattleMove_New move, bool greyOut, MoveInBattle moveID, int moveLevel) {
        LocalizedLibrary.SetFallbackFonts(this.transform, MetaManager.lang == LocalizedGroup.Language.cn);
        if (threeDee) {
			Render3D(move, greyOut, moveID, moveLevel);
		}else {
			Render2D(move, greyOut, moveID, moveLevel);
		}
    }

	public void Render3D(BattleMove_New move, bool greyOut, MoveInBattle moveID, int moveLevel){
		bool isOTUG = move.cardType == BattleMove_New.CardType.oneTimeUseGeneric;
		this.template = BattleLibrary.Get().cardTemplates[move.template];

        moveName.text = move.visualName_obj;
		moveDesc.text = move.GetDescription(moveID, moveLevel);
        moveDesc.color = template.textColor;

		int numTurns = move.OccupiesOobletForTurns(moveID);
		// Shown only when the move occupies the ooblet for at least one turn; for 2 turns, "[x]"
		// becomes "2".
		turns.text = (numTurns >= 1) ? "<voffset=-0.1em><size=130%><b>[x]</b><size=100%><voffset=0em> turns".Replace("[x]", numTurns.ToString()) : "";
		otugText.text = (isOTUG ? "one-time" : "");

		// Uses the live MoveInBattle's beats cost when one is given, otherwise the ap value from
		// the move's level table.
		int beats = moveID == null ? move.GetLvl(moveLevel).ap : moveID.GetBeatsCost();
        actionPoints.text = beats.ToString();
		

		// Created only on the first render, so Refresh calls reuse the same instances instead of
		// making new ones.
		if (materials == null || materials.Length == 0)
			materials = CreateMaterials();


		shiny.gameObject.SetActive(template.shiny);
        materials[0].mainTexture = this.template.texture;
        // Greying out replaces only the shader; the texture assignment stays the same.
        materials[0].shader = greyOut ? greyOutShader : materialToInstance.shader;


        materials[1].mainTexture = move.graphic;
        materials[1].shader = greyOut ? greyOutShader : materialToInstance.shader;
        materials[1].SetTextureOffset("_MainTex", new Vector2(0, 0));
        materials[1].SetTextureScale("_MainTex", new Vector2(1, 1));

        
        materials[2].shader = greyOut ? greyOutShader : colorMaterial.shader;
        materials[2].color = this.template.stripColor;

        materials[3].shader = greyOut ? greyOutShader : materialToInstance.shader;
        materials[3].mainTexture = this.template.back;

        // Assigning sharedMaterial uses these instances directly; assigning .material would make
        // Unity create a further copy.
        card.sharedMaterial    = materials[0];
		graphic.sharedMaterial = materials[1];
        strip.sharedMaterial   = materials[2];
        back.sharedMaterial    = materials[3];
        turnsBit.sharedMaterial = materials[0];
		turnsBit.gameObject.SetActive(numTurns >= 1);
        otugBit.sharedMaterial = materials[0];
		otugBit.gameObject.SetActive(isOTUG);
        
        if (template.shiny) {
			shiny.sharedMaterial = materials[4];
			materials[4].mainTextureOffset = new Vector2(0.5f, 0f);
			// This stops every coroutine on the component, which keeps repeated renders from
			// stacking shimmer loops.
			StopAllCoroutines();
			StartCoroutine(ShinyRoutine());
		}
		

    }
	/// <summary>
	/// Waits a random 2 to 6 seconds, sweeps once, and repeats until it is stopped or the object is
	/// disabled.
	/// </summary>
	IEnumerator ShinyRoutine() {
		yield return new WaitForSeconds(Random.Range(2f, 6f));
		while (true) {
			yield return StartCoroutine(Shimmer());
			yield return new WaitForSeconds(Random.Range(2f, 6f));
		}
	}
	IEnumerator Shimmer() {
		float t = 0;
		while (t < 1f) {
			// At a rate of 0.25 per second, a sweep lasts about 4 seconds and moves the offset
			// from 0.5 to 1.5.
			t += Time.deltaTime * 0.25f;
			materials[4].mainTextureOffset = new Vector2(t + 0.5f, 0f);
			yield return null;
		}
	}

	public Material[] CreateMaterials() {
		return new Material[] {
            Instantiate(materialToInstance),
			Instantiate(materialToInstance),
			Instantiate(colorMaterial),
			Instantiate(materialToInstance),
			Instantiate(shinyMaterial)
        };
	}

	public void Render2D(BattleMove_New move, bool greyOut, MoveInBattle moveID, int moveLevel) {

		// Any level other than zero gets the foil background.
		bool foil = moveLevel != 0;
		moveName.text = move.visualName_obj;
		moveDesc.text = move.GetDescription(moveID, moveLevel);

		int beats = moveID == null ? move.GetLvl(moveLevel).ap : moveID.GetBeatsCost();
		actionPoints.text = beats.ToString();

		twoDee_cardBG.sprite = foil ? BattleLibrary.Get().cardBg_twoDee_foil : BattleLibrary.Get().cardBg_twoDee;
		twoDee_moveNameBG.color = move.GetMoveColor();
		twoDee_moveGraphic.texture = move.graphic;
    }

}
