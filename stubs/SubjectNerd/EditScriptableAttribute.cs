// Stand-in for SubjectNerd's inspector attribute (namespace SubjectNerd.Utilities), written for this
// project from its callers in src/. It only marks a ScriptableObject field for inline editing.
using UnityEngine;

namespace SubjectNerd.Utilities
{
    public class EditScriptableAttribute : PropertyAttribute
    {
    }
}
