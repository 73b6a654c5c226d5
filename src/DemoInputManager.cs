/// <summary>
/// Subclass of InputManager that adds no members of its own.
/// </summary>
public class DemoInputManager : InputManager
{

}
