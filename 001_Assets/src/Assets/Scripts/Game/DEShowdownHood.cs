/// <summary>
/// Plain data holder pairing a hood id with its title text id.
/// </summary>
public class DEShowdownHood
{
	public DEShowdownHood ()
	{
	}
	
	public int id;
	
	public string titleTextId;
}
