/// <summary>
/// Celebrity host level 16, Notorious through level 13's override.
/// </summary>
public class DEItem_CelebrityHost_16 : DEItem_CelebrityHost_15
{
    public override int level { get { return 16; } }
}
