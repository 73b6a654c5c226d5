/// <summary>
/// Forwards stop and parameter calls to the BackgroundMusic singleton and does nothing when there
/// is none. A value set through SetParameterOnBackgroundMusic goes to whichever parameter name was
/// selected last.
/// </summary>
public class BackgroundMusicController : TriggerEvents
{
    public void StopBackgroundMusic()
    {
        if (BackgroundMusic.Instance != null)
        {
            BackgroundMusic.Instance.StopBackgroundMusic();
        }
    }

    public void SetSelectedParameterName(string param)
    {
        if (BackgroundMusic.Instance != null)
        {
            BackgroundMusic.Instance.SetSelectedParameterName(param);
        }
    }

    public void SetParameterOnBackgroundMusic(float value)
    {
        if (BackgroundMusic.Instance != null)
        {
            BackgroundMusic.Instance.SetParameter(value);
        }
    }
}
