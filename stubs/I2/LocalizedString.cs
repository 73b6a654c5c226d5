// Stand-in for I2 Localization's LocalizedString (namespace I2.Loc), written for this project from
// its callers in src/.
using System;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// A term that converts to its translation in the current language, with `{[PARAM]}` tokens
    /// filled by the registered parameter managers (null for an unknown term). mTerm reads "" while
    /// unset, as the serialized field would.
    /// </summary>
    [Serializable]
    public struct LocalizedString
    {
        [SerializeField] private string term;

        public string mTerm
        {
            get => term ?? "";
            set => term = value;
        }

        public static implicit operator string(LocalizedString s) => s.ToString();

        public static implicit operator LocalizedString(string term) => new LocalizedString { term = term };

        public override string ToString() => LocalizationManager.GetTranslation(mTerm, applyParameters: true);
    }
}
