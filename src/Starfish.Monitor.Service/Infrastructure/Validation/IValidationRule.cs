/*
 * Validation rule contracts: an untyped check, a typed variant limited to reference types, and a
 * typed variant that also holds a settable parameter.
 */
namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public interface IValidationRule
    {
        bool IsValid(object validationObject);
    }

    public interface IValidationRule<in T> : IValidationRule where T : class
    {
        bool IsValid(T validatableObject);
    }

    public interface IValidationRuleWithParam<in T, TParam> : IValidationRule<T> where T : class
    {
        TParam RuleParameter { get; set; }
    }
}
