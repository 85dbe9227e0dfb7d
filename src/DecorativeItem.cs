/*
 * Decorative items carry PlayerBuildingDecor data and replace a rendered mesh's materials based on
 * the decor type. Paint, which uses outer walls, puts the generated decor material in slot 0 and
 * biggerSwatch in slot 1, while flooring and wallpaper, which uses inner walls, use the reverse
 * order. Each path scales the texture offset differently, and only wallpaper is tinted.
 */
using UnityEngine;

public class DecorativeItem : CollectableItem {
    /// <summary>
    /// IsGivenCategory maps these values to the decor-type checks; NotApplicable always gives
    /// false.
    /// </summary>
    public enum DecorativeCategory {
        NotApplicable,
        Paint,
        Flooring,
        Wallpaper,
    }

            public PlayerBuildingDecor decorData;

    /// <summary>
    /// Replaces the whole material array, and the slot that gets the decor material depends on the
    /// type. Paint doubles the texture offset, while flooring and inner walls use it unscaled and
    /// without the override material.
    /// </summary>
    public override void SpecialMeshRender(GameObject renderedMesh) {
        if (decorData.type == PlayerBuildingDecor.DecorType.outerWalls) { //Paint
            var mar = GraphicsLibrary.Get().GenerateMat(decorData.texture, decorData.textureOffset * 2f, decorData.overrideMaterial);
            var nm = new Material[] { mar, GraphicsLibrary.Get().biggerSwatch };
            renderedMesh.GetComponent<MeshRenderer>().materials = nm;
        }
        if (decorData.type == PlayerBuildingDecor.DecorType.flooring || decorData.type == PlayerBuildingDecor.DecorType.innerWalls) {
            var mar = GraphicsLibrary.Get().GenerateMat(decorData.texture, decorData.textureOffset);
            var nm = new Material[] { GraphicsLibrary.Get().biggerSwatch, mar };
            renderedMesh.GetComponent<MeshRenderer>().materials = nm;
        }
        
    }

    /// <summary>
    /// Only wallpaper gets new materials here; paint and flooring keep the base materials.
    /// </summary>
    public override GameObject RenderInWorld() {
        GameObject rendered = base.RenderInWorld();

        if(decorData.type == PlayerBuildingDecor.DecorType.innerWalls) { //Wallpaper
            RenderWallpaperOnMesh(GraphicsLibrary.Get(), rendered.GetComponent<MeshRenderer>());
       }

        return rendered;
    }

    /// <summary>
    /// The base render must run first so that GetRendereredMesh returns the newly rendered object.
    /// </summary>
    public override void RenderUIMesh(RenderUIMesh msh) {
        base.RenderUIMesh(msh);
        GameObject  rendered = msh.GetRendereredMesh();
        if (decorData.type == PlayerBuildingDecor.DecorType.innerWalls) { //Wallpaper
            RenderWallpaperOnMesh(GraphicsLibrary.Get(), rendered.GetComponent<MeshRenderer>());
		}
        if (decorData.type == PlayerBuildingDecor.DecorType.outerWalls) { //Paint
            RenderPaintOnMesh(GraphicsLibrary.Get(), rendered.GetComponent<MeshRenderer>());
		}
	}

	/// <summary>
	/// Uses 0.75 times the offset and tints the material with decorData.color, so an offset of
	/// (1,0) becomes (0.75,0).
	/// </summary>
	public void RenderWallpaperOnMesh(GraphicsLibrary gl, MeshRenderer mr) {
		var mar = gl.GenerateMat(decorData.texture, decorData.textureOffset * 0.75f, decorData.overrideMaterial);
		mar.color = decorData.color;
		var nm = new Material[] { gl.biggerSwatch, mar };
		mr.materials = nm;
	}

	/// <summary>
	/// Doubles the offset as the paint branch of SpecialMeshRender does, but without passing the
	/// override material.
	/// </summary>
	public void RenderPaintOnMesh(GraphicsLibrary gl, MeshRenderer mr) {
		var mar = gl.GenerateMat(decorData.texture, decorData.textureOffset * 2f);
		var nm = new Material[] { mar, gl.biggerSwatch };
		mr.materials = nm;
	}

    public bool IsWallpaper() {
        return decorData.type == PlayerBuildingDecor.DecorType.innerWalls;
    }

    public bool IsFlooring() {
        return decorData.type == PlayerBuildingDecor.DecorType.flooring;
    }
    public bool IsPaint() {
        return decorData.type == PlayerBuildingDecor.DecorType.outerWalls;
    }

    public bool IsGivenCategory(DecorativeCategory category) {
        switch (category) {
            case DecorativeCategory.Flooring:
                return IsFlooring();
            case DecorativeCategory.Paint:
                return IsPaint();
            case DecorativeCategory.Wallpaper:
                return IsWallpaper();
            default:
                return false;
        }
    }
}
