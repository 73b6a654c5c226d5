// Stand-in for FMOD's core C# types (namespace FMOD), written for this project from its callers in src/.
namespace FMOD
{
    /// <summary>Result code every FMOD call returns.</summary>
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_EVENT_NOTFOUND
    }

    /// <summary>128-bit id of a Studio event (see FMODUnity.RuntimeManager.PathToGUID).</summary>
    public struct GUID
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>Position, velocity and orientation of a 3D event.</summary>
    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}
