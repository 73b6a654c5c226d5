// Stand-in for I2 Localization's parameter managers (namespace I2.Loc), written for this project
// from its callers in src/.
using UnityEngine;

namespace I2.Loc
{
    /// <summary>Gives the value of a `{[NAME]}` parameter, or null when it doesn't know it.</summary>
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    /// <summary>A component that is one of LocalizationManager.ParamManagers while it is enabled.</summary>
    public class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this)) LocalizationManager.ParamManagers.Add(this);
        }

        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public virtual string GetParameterValue(string ParamName) => null;
    }
}
