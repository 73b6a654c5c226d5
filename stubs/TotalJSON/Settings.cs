// Stand-in for Leguar's TotalJSON serialization settings (namespace Leguar.TotalJSON), written for
// this project from its callers in src/.
namespace Leguar.TotalJSON
{
    public class SerializeSettings
    {
        /// <summary>Dictionary keys other than strings are written as their text.</summary>
        public bool AllowNonStringDictionaryKeys { get; set; }
    }

    public class DeserializeSettings
    {
        public bool AllowNonStringDictionaryKeys { get; set; }

        public bool AllowFieldsToBeObjects { get; set; }

        /// <summary>When true (the default), a serialized field missing from the JSON is an error.</summary>
        public bool RequireAllFieldsArePopulated { get; set; } = true;
    }
}
