/// <summary>
/// Celebrity host level 17; power given works out to 170.
/// </summary>
public class DEItem_CelebrityHost_17 : DEItem_CelebrityHost_16
{
    public override int level { get { return 17; } }
}
