// Stand-in for TypeLite's TsIgnore attribute: marks a property left out of the TypeScript export.
namespace TypeLite
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public sealed class TsIgnoreAttribute : System.Attribute
    {
    }
}
