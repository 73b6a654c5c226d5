// Stand-in for Unity's Input System package (IInputInteraction, TapInteraction), written for this
// project from its callers in src/. The host passes an interaction when it raises an action phase;
// the stand-in does not time presses itself.
namespace UnityEngine.InputSystem
{
    public interface IInputInteraction
    {
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    public class TapInteraction : IInputInteraction
    {
    }
}
