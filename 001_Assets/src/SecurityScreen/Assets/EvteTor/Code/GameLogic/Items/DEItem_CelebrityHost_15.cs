/// <summary>
/// Celebrity host level 15; extra housing space shown is 30.
/// </summary>
public class DEItem_CelebrityHost_15 : DEItem_CelebrityHost_14
{
    public override int level { get { return 15; } }
}
