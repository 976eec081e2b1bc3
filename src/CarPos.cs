/// <summary>
/// One car in PositionManager's list.
/// </summary>
public class CarPos
{
	public InfoList infoList;
}
