/// <summary>
/// Instances can only come from the static methods, since the constructor is private.
/// </summary>
public class DAO_Group
{
    private DAO_Group(){}

    public static DAO_Group LoadByName(string name)
    {
        return null;
    }

    public static DAO_Group Insert(int leaderId, string name)
    {
        return new DAO_Group();
    }
}
