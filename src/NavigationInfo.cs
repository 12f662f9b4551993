/// <summary>
/// Holds one GPS reading: the turn code and the distance to it.
/// </summary>
public class NavigationInfo

{
    public int Turn { get; set; }
    public float Distance { get; set; }
}
