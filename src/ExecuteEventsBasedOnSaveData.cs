/*
 * Runs a UnityEvent when a value read from SaveDataManager under the key saveDataStringToCheck
 * passes a comparison set in the inspector. CheckConditions picks one of four typed lookups by
 * dataType and hands the result to the matching CompareSavedData overload. That overload returns
 * null when nothing is saved, and otherwise true or false. Depending on whenToCheckData, the check
 * runs once in Start, every frame in Update, or only when CheckConditions is called from
 * elsewhere.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

public class ExecuteEventsBasedOnSaveData : MonoBehaviour
{
    /// <summary>
    /// Chooses both the SaveDataManager lookup and the CompareSavedData overload; each type has its
    /// own field to compare against.
    /// </summary>
    public enum DataType { _bool, _string, _int, _float }
    /// <summary>
    /// Bool and string support only Equal and NotEqual, while int and float support all six ordered
    /// comparisons. IsNull matters only in CheckConditions, when the lookup gives null.
    /// </summary>
    public enum ComparisonType { IsNull, Less, Greater, LessOrEqual, GreaterOrEqual, Equal, NotEqual }
    /// <summary>
    /// With other, neither Start nor Update runs the check, so only an outside call to
    /// CheckConditions does.
    /// </summary>
    public enum WhenToCheckData { start, continuous, other }

    public string saveDataStringToCheck;
    public DataType dataType;
    public bool boolToCompareTo = false;
    public ComparisonType comparisonType = ComparisonType.Equal;
    public string stringToCompareTo;
    public int intToCompareTo;
    public float floatToCompareTo;
    public UnityEvent eventsToExecute;

    public WhenToCheckData whenToCheckData;

    void Start()
    {
        if (whenToCheckData == WhenToCheckData.start)
        {
            CheckConditions();
        }
    }

    private void Update()
    {
        if (whenToCheckData == WhenToCheckData.continuous)
        {
            CheckConditions();
        }
    }

    public void CheckConditions()
    {
        // An empty key returns before any lookup, with no events and no log.
        if (saveDataStringToCheck == "")
        {
            return;
        }

        // Null means no saved value; the switch assigns this for each of the four DataType values.
        bool? savedCondition = false;

        switch (dataType)
        {
            case DataType._bool:
                savedCondition = CompareSavedData(SaveDataManager.Instance.CheckSavedBool(saveDataStringToCheck));
                break;
            case DataType._float:
                savedCondition = CompareSavedData(SaveDataManager.Instance.CheckSavedFloat(saveDataStringToCheck));
                break;
            case DataType._int:
                savedCondition = CompareSavedData(SaveDataManager.Instance.CheckSavedInt(saveDataStringToCheck));
                break;
            case DataType._string:
                savedCondition = CompareSavedData(SaveDataManager.Instance.CheckSavedString(saveDataStringToCheck));
                break;
        }

        // There are three outcomes: true fires and logs, false only logs, and null fires only for
        // IsNull and is silent otherwise.
        if (savedCondition != null)
        {
            if (savedCondition == true)
            {
                Debug.Log(name + ": Conditions met, executing events...", gameObject);

                eventsToExecute.Invoke();
            }
            else
            {
                Debug.Log(name + ": Conditions not met.", gameObject);
            }
        }
        else
        {
            if (comparisonType == ComparisonType.IsNull)
            {
                Debug.Log(name + ": Conditions met, executing events...", gameObject);
                
                eventsToExecute.Invoke();
            }
        }
    }

    /// <summary>
    /// Any comparisonType other than Equal or NotEqual yields false plus an error log on every
    /// check, which with continuous checking means every frame.
    /// </summary>
    private bool? CompareSavedData(bool? savedData)
    {
        if (savedData == null)
        {
            return null;
        }
        if ((comparisonType == ComparisonType.Equal && savedData == boolToCompareTo) ||
            (comparisonType == ComparisonType.NotEqual && savedData != boolToCompareTo))
        {
            return true;
        }
        else
        {
            if (comparisonType != ComparisonType.Equal && comparisonType != ComparisonType.NotEqual)
            {
                Debug.LogError("ExecuteEventsBasedOnSaveData: you can only compare a bool using Equal or Not Equal, it's currently set to " + comparisonType + ", which will always fail.", gameObject);
            }
            return false;
        }
    }

    /// <summary>
    /// Follows the bool overload's rules, using case-sensitive ordinal equality against
    /// stringToCompareTo. An empty saved string counts as a value, not as null.
    /// </summary>
    private bool? CompareSavedData([CanBeNull]string savedData)
    {
        if (savedData == null)
        {
            return null;
        }
        if ((comparisonType == ComparisonType.Equal && savedData == stringToCompareTo) ||
            (comparisonType == ComparisonType.NotEqual && savedData != stringToCompareTo))
        {
            return true;
        }
        else
        {
            if (comparisonType != ComparisonType.Equal && comparisonType != ComparisonType.NotEqual)
            {
                Debug.LogError("ExecuteEventsBasedOnSaveData: you can only compare a string using Equal or Not Equal, it's currently set to " + comparisonType + ", which will always fail.", gameObject);
            }
            return false;
        }
    }

    /// <summary>
    /// Equal and NotEqual use exact float equality with no tolerance, so values differing in the
    /// last bit are unequal. IsNull with a saved value matches no case and gives false.
    /// </summary>
    private bool? CompareSavedData(float? savedData)
    {
        if (savedData == null)
        {
            return null;
        }

        var condition = false;

        switch (comparisonType)
        {
            case ComparisonType.Equal:
                condition = savedData.Equals(floatToCompareTo);
                break;
            case ComparisonType.NotEqual:
                condition = !savedData.Equals(floatToCompareTo);
                break;
            case ComparisonType.Greater:
                condition = savedData > floatToCompareTo;
                break;
            case ComparisonType.GreaterOrEqual:
                condition = savedData >= floatToCompareTo;
                break;
            case ComparisonType.Less:
                condition = savedData < floatToCompareTo;
                break;
            case ComparisonType.LessOrEqual:
                condition = savedData <= floatToCompareTo;
                break;
        }

        return condition;
    }

    /// <summary>
    /// Mirrors the float overload for ints. For example, a saved 5 with intToCompareTo 3 gives true
    /// for Greater and false for LessOrEqual.
    /// </summary>
    private bool? CompareSavedData(int? savedData)
    {
        if (savedData == null)
        {
            return null;
        }

        var condition = false;

        switch (comparisonType)
        {
            case ComparisonType.Equal:
                condition = savedData.Equals(intToCompareTo);
                break;
            case ComparisonType.NotEqual:
                condition = !savedData.Equals(intToCompareTo);
                break;
            case ComparisonType.Greater:
                condition = savedData > intToCompareTo;
                break;
            case ComparisonType.GreaterOrEqual:
                condition = savedData >= intToCompareTo;
                break;
            case ComparisonType.Less:
                condition = savedData < intToCompareTo;
                break;
            case ComparisonType.LessOrEqual:
                condition = savedData <= intToCompareTo;
                break;
        }

        return condition;
    }

    /// <summary>
    /// Writes the text to the Unity console; its single string parameter lets a UnityEvent call it.
    /// </summary>
    public void DebugLog(string s)
    {
        Debug.Log(s);
    }
}
