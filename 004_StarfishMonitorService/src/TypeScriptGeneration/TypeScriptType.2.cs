namespace Starfish.Monitor.Service.TypeScriptGeneration
{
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
        StringArray
    }
}
