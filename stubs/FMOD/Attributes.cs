// Stand-in for FMOD for Unity's inspector attributes (namespace FMODUnity), written for this project
// from its callers in src/. They only mark string fields as event or bank paths.
using UnityEngine;

namespace FMODUnity
{
    public class EventRefAttribute : PropertyAttribute
    {
    }

    public class BankRefAttribute : PropertyAttribute
    {
    }
}
