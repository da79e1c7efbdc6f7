/*
 * Contract that checks an object and reports the outcome as a ValidationNotification.
 */
namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public interface IValidationSpecification<T>
    {
        ValidationNotification IsSatisfiedBy(T validationObject);
    }
}
