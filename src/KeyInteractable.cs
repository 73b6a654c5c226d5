/// <summary>
/// The key to open a Locked Door
/// </summary>
public class KeyInteractable : TextPrompt
{
    
}
