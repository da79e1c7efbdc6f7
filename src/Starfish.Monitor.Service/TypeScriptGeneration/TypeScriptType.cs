using TypeLite;

namespace Starfish.Monitor.Service.TypeScriptGeneration
{
    /// <summary>
    /// Only properties can carry this marker; the attribute has no AllowMultiple setting, so each
    /// property holds at most one.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class TypeScriptTypeAttribute : System.Attribute
    {
        public TypeScriptType Type { get; set; }
        public TypeScriptTypeAttribute(TypeScriptType type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// Members carry no explicit values, so reordering or inserting them shifts the numbers of
    /// those below. The TypeScript types used when exporting C# types follow the markers.
    /// </summary>
    public enum TypeScriptType
    {
        Ignore,
        NoTypeScriptEnum,
        MediaId,
        MediaIdCaption,
        SundayZero,
        LogType,
        HugeEnumOfIds,
        String,
        Number,
        Date,
        Bool,
        Any,
        StringArray
    }
}
