/*
 * Holds one league of a mafia war: its id, name text id, icon, required power and a list of prizes
 * keyed by final ranking. ToData writes prizes under prize_0, prize_1, and so on, and FromData
 * reads them back until the first missing index. A Prize stores its currency part as the string
 * from DECurrencyAmount.ToString and parses it back with DECurrencyAmount.FromString.
 */
using System.Collections.Generic;
using Priralin;

public class DEMafiaWarLeague
{
	// a league groups the mafias of a war by power; its prizes go to the mafias at the top of it
	public class Prize
	{
		public int ranking; // the mafia's final position in the league (0 = first)
		public DECurrencyAmount currencyPrize;
		public int distributedAmongTopPlayers;
		public int mafiaReputationGain;

		/// <summary>
		/// True only for a positive gain; zero or a negative value counts as no reputation prize.
		/// </summary>
		public bool isMafiaReputationGain { get { return this.mafiaReputationGain > 0; } }

		public string GetText()
		{
			// The ranking is zero-based, so the text shows ranking + 1: ranking 0 reads as
			// position 1.
			return UIText.Get("mafia_wars_prize_for_position", (this.ranking + 1).ToString());
		}

		public DEObjectData ToData()
		{
			DEObjectData data = new DEObjectData();
			data.SetInt("ranking", this.ranking);
			// With no currencyPrize the key is omitted, and FromData then passes the null default
			// to DECurrencyAmount.FromString.
			if (this.currencyPrize != null)
			{
				data.SetString("currencyPrize", this.currencyPrize.ToString());
			}
			data.SetInt("distributedAmongTopPlayers", this.distributedAmongTopPlayers);
			data.SetInt("mafiaReputationGain", this.mafiaReputationGain);
			return data;
		}

		public static Prize FromData(DEObjectData data)
		{
			if (data == null)
			{
				return null;
			}

			Prize result = new Prize();
			result.ranking = data.GetInt("ranking");
			result.currencyPrize = DECurrencyAmount.FromString(data.GetString("currencyPrize", null));
			result.distributedAmongTopPlayers = data.GetInt("distributedAmongTopPlayers");
			result.mafiaReputationGain = data.GetInt("mafiaReputationGain");
			return result;
		}
	}

	/// <summary>
	/// Used by FromData, which fills the fields itself.
	/// </summary>
	private DEMafiaWarLeague() {}

	public DEMafiaWarLeague(int id, string nameTextId, string iconName, int requiredPower)
	{
		this._id = id;
		this.nameTextId = nameTextId;
		this.iconName = iconName;
		this.requiredPower = requiredPower;
	}

	private int _id;
	public int id{ get{ return this._id; } }
	public string nameTextId;
	public string iconName;
	public int requiredPower;

	public List<Prize> prizes = new List<Prize>();

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("_id",this._id);
		data.SetString("nameTextId",this.nameTextId);
		data.SetString("iconName",this.iconName);
		data.SetInt("requiredPower",this.requiredPower);

		for( int i=0; i < this.prizes.Count; i++ )
		{
			data.SetData("prize_"+i,this.prizes[i].ToData());
		}

		return data;
	}

	public static DEMafiaWarLeague FromData(DEObjectData data)
	{
		if( data == null )
		{
			return null;
		}

		DEMafiaWarLeague result = new DEMafiaWarLeague();
		result._id = data.GetInt("_id");
		result.nameTextId = data.GetString("nameTextId",null);
		result.iconName = data.GetString("iconName",null);
		result.requiredPower = data.GetInt("requiredPower");

		// Prize keys use an underscore (prize_0), unlike the war's league keys (league0). Reading
		// stops at the first missing index.
		for( int i=0; data.ContainsKey("prize_"+i); i++ )
		{
			result.prizes.Add(Prize.FromData(data.GetData("prize_"+i)));
		}

		return result;
	}
}
