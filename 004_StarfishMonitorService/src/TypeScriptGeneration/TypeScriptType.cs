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
    /// TypeScript types used when exporting C# types.
    /// </summary>
    public enum TypeScriptType
    {
        String,
        Number,
        Date,
        Bool,
        Any,
        StringArray,
        Ignore,
        NoTypeScriptEnum,
        MediaId,
        MediaIdCaption,
        SundayZero,
        LogType,
        HugeEnumOfIds,
    }
}
