/*
 * Subclass of TMP_InputField that adds no members or behavior.
 */
using TMPro;
using UnityEngine;

public class ClozeTestInputFieldComponent : TMP_InputField
{
}
