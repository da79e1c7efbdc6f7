/*
 * Base classes for validation rules. Subclasses implement the typed IsValid, and the untyped
 * interface method casts its argument to T first, so an object of another type throws
 * InvalidCastException.
 */
namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public abstract class BaseValidationRule<T> : IValidationRule<T> where T : class
    {
        public abstract bool IsValid(T entity);

        bool IValidationRule.IsValid(object validatableObject)
        {
            return IsValid((T)validatableObject);
        }
    }

    public abstract class BaseValidationRuleWithParam<TValidable, TParam> : BaseValidationRule<TValidable>, IValidationRuleWithParam<TValidable, TParam>
        where TValidable : class
    {
        /// <summary>
        /// BusinessValidator sets this on the rule instance when the rule is registered, before
        /// IsValid can run.
        /// </summary>
        public TParam RuleParameter { get; set; }
    }
}
