/// <summary>
/// Panel type that only holds a private `SleeperBed` reference.
/// </summary>
public class UI_Sleep : UI_Panel
{
	private SleeperBed bed;
}
