// Stand-in for the SteamManager component that Steam integrations put in the global namespace,
// written for this project from its callers in src/ (which only hold a field of this type).
using UnityEngine;

/// <summary>Steam is never initialised in the stand-in.</summary>
public class SteamManager : MonoBehaviour
{
}
