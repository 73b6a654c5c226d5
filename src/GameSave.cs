/*
 * Holds saved progress as four key-to-value tables (string, float, int, bool), plus a nested
 * Blackboard with four parallel tables for values not yet saved. AddBlackboardToSaveData copies
 * every blackboard entry into the matching main table, overwriting any existing key, and then
 * replaces the blackboard with an empty one. ClearBlackboard drops the pending values without
 * copying them. Both constructors start with an empty blackboard.
 */
using System.Collections.Generic;

[System.Serializable]
public class GameSave
{
	public Blackboard blackboard;

	public string gameSaveVersion = "0";
	public Dictionary<string, string> SavedStringDictionary = new Dictionary<string, string>();
	public Dictionary<string, float> SavedFloatDictionary = new Dictionary<string, float>();
	public Dictionary<string, int> SavedIntDictionary = new Dictionary<string, int>();
	public Dictionary<string, bool> SavedBoolDictionary = new Dictionary<string, bool>();

	public GameSave()
	{
		blackboard = new Blackboard();

		// A save built this way starts with exactly one entry, under the key "_", in each of the
		// four tables.
		SavedStringDictionary.Add("_", "_");
		SavedBoolDictionary.Add("_", false);
		SavedFloatDictionary.Add("_", 0);
		SavedIntDictionary.Add("_", 0);
	}

	/// <summary>
	/// The given dictionaries are stored as they are, so later merges change the caller's
	/// dictionaries too. A null table here makes the next merge throw once the blackboard holds a
	/// value of that type.
	/// </summary>
	public GameSave(string gameSaveVersion, Dictionary<string, string> SavedStringDictionary, Dictionary<string, float> SavedFloatDictionary, Dictionary<string, int> SavedIntDictionary, Dictionary<string, bool> SavedBoolDictionary) 
	{
		blackboard = new Blackboard();

		this.gameSaveVersion = gameSaveVersion;
		this.SavedStringDictionary = SavedStringDictionary;
		this.SavedFloatDictionary = SavedFloatDictionary;
		this.SavedIntDictionary = SavedIntDictionary;
		this.SavedBoolDictionary = SavedBoolDictionary;
	}

	public void ClearBlackboard()
	{
		blackboard = new Blackboard();
	}

	public void AddBlackboardToSaveData()
	{
		// The blackboard value always wins: a save holding "Coins" = 3 and a blackboard holding
		// "Coins" = 5 ends with 5.
		foreach (KeyValuePair<string,int> element in blackboard.SavedIntDictionary)
		{
			if (SavedIntDictionary.ContainsKey(element.Key))
			{
				SavedIntDictionary[element.Key] = element.Value;
			}

			else
			{
				SavedIntDictionary.Add(element.Key, element.Value);
			}
		}

		foreach (KeyValuePair<string, bool> element in blackboard.SavedBoolDictionary)
		{
			if (SavedBoolDictionary.ContainsKey(element.Key))
			{
				SavedBoolDictionary[element.Key] = element.Value;
			}

			else
			{
				SavedBoolDictionary.Add(element.Key, element.Value);
			}
		}

		foreach (KeyValuePair<string, float> element in blackboard.SavedFloatDictionary)
		{
			if (SavedFloatDictionary.ContainsKey(element.Key))
			{
				SavedFloatDictionary[element.Key] = element.Value;
			}

			else
			{
				SavedFloatDictionary.Add(element.Key, element.Value);
			}
		}

		foreach (KeyValuePair<string, string> element in blackboard.SavedStringDictionary)
		{
			if (SavedStringDictionary.ContainsKey(element.Key))
			{
				SavedStringDictionary[element.Key] = element.Value;
			}

			else
			{
				SavedStringDictionary.Add(element.Key, element.Value);
			}
		}

		// Because the blackboard is emptied here, a second call without new writes changes
		// nothing.
		blackboard = new Blackboard();
	}

	public class Blackboard
	{
		public Dictionary<string, string> SavedStringDictionary = new Dictionary<string, string>();
		public Dictionary<string, float> SavedFloatDictionary = new Dictionary<string, float>();
		public Dictionary<string, int> SavedIntDictionary = new Dictionary<string, int>();
		public Dictionary<string, bool> SavedBoolDictionary = new Dictionary<string, bool>();

		public Blackboard()
		{
		}
	}
}
