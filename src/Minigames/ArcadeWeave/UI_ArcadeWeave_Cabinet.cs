/*
 * Registers the cabinet panel as the static instance and shows the start screen when the panel
 * wakes.
 */
namespace Minigames.ArcadeWeave
{

  public class UI_ArcadeWeave_Cabinet : UI_Panel, IRecordInstance
  {
    public static UI_ArcadeWeave_Cabinet instance;

    public void RecordInstance()
    {
      instance = this;
    }

    private void Awake()
    {
      ArcadeWeaveManager.instance.ShowStartScreen();
    }
  }

}
