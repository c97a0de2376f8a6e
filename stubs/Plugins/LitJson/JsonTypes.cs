// Stands in for LitJson's JsonData, JsonWriter and IJsonWrapper: the repo's own LitJson pieces
// (002_Assets/src/Scripts/Lit, .../LitJson-master) name these types in their declarations; nothing in the game
// builds, reads or writes them, so they carry no members.
namespace LitJson
{
    public interface IJsonWrapper
    {
    }

    public class JsonData : IJsonWrapper
    {
    }

    public class JsonWriter
    {
    }
}
