/*
 * Sticker item that returns its stored mesh and replacement texture for every variation and
 * reports a fixed 0.6 junk size multiplier.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Sticker", fileName = "New Item")]
public class StickerItem : OobletsItem {
    public override Mesh GetMesh(int itemVariation = 0) {
        return mesh;
    }

    public override Texture2D GetTexture() {
        return replacementTexture;
    }
    public override float GetJunkGetSizeMultiplier() {
        return 0.6f;
    }
}
