// Stand-in for I2 Localization's Localize component (namespace I2.Loc), written for this project
// from its callers in src/, which only hold a reference to one.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
    }
}
