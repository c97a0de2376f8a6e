/// <summary>
/// Celebrity host level 18, the highest level in this chain.
/// </summary>
public class DEItem_CelebrityHost_18 : DEItem_CelebrityHost_17
{
    public override int level { get { return 18; } }
}
