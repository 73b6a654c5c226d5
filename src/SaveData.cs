/*
 * Serializable holder of three key-to-value tables for int, float and string save values, each
 * starting empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class SaveData
{
    public Dictionary<string, int> SavedInt = new Dictionary<string, int>();
    public Dictionary<string, float> SavedFloat = new Dictionary<string, float>();
    public Dictionary<string, string> SavedString = new Dictionary<string, string>();

    public SaveData()
    {
    }
}
