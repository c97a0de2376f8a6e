
/// <summary>
/// Abstract structure subtype with no members of its own; its only constructor calls the
/// DEObject_Structure base constructor.
/// </summary>
public abstract class DEObject_Decoration : DEObject_Structure
{

    protected DEObject_Decoration() : base() {
    }

}
