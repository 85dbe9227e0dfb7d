/*
 * Reads the UI move axes once per frame for minigames and zeroes any axis whose magnitude is under
 * 0.5, so small deflections count as no input.
 */
using UnityEngine;
using Rewired;

namespace Minigames
{
public static class MiniGameManager
{
	#region UI Input
	private static Vector2 cachedInput;
	private static float mLastFrame = 0;
	public static Vector2 GetMiniGameMoveInput()
	{
		// Calls made in the same frame return the cached vector. For example, h 0.3 becomes 0, h
		// -0.7 stays -0.7, and exactly 0.5 passes through.
		float frame = Time.frameCount;
		if (frame == mLastFrame)
			return cachedInput;
		mLastFrame = frame;

		// Get Input
		InputController inputCtrl;
		Rewired.Player rewiredPlayer;
		InputController.GetInputObjects(out inputCtrl, out rewiredPlayer);

		float h = inputCtrl.UIHorizontalAxis(rewiredPlayer);
		float v = inputCtrl.UIVerticalAxis(rewiredPlayer);

		float min = 0.5f;

		// Evalutate X Input
		h = (h > 0 && h < min) ? 0f :
			(h < 0 && h > -min) ? 0f :
			h;

		// Evaluate Y Input
		v = (v > 0 && v < min) ? 0f :
			(v < 0 && v > -min) ? 0f :
			v;

		cachedInput = new Vector2(h, v);
		return cachedInput;
	}
	#endregion UI Input

	#region Toggle Check
	static float mLastXTime = 0;
	static float mLastYTime = 0;
    static bool mXWasDown = false;
    static bool mYWasDown = false;

    #endregion Toggle Check
}
}
