/// <summary>
/// Chemist level 12; its computed sell price clamps to 150000 BadBlue.
/// </summary>
public class DEItem_Chemist_12 : DEItem_Chemist_11
{
    public override int level { get { return 12; } }
}
