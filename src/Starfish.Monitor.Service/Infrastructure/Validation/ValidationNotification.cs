/*
 * Holds the error and warning messages produced by validation. The constructor is private, so
 * instances come only from Empty or Failure, and both start with non-null lists. AddError,
 * AddWarning and MergeWith append to those lists, and only errors decide success.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public class ValidationError
    {
        /// <summary>
        /// The protected setter lets subclasses change the message after construction.
        /// </summary>
        public string Message { get; protected set; }

        public ValidationError(string message)
        {
            Message = message;
        }
    }

    public class ValidationNotification
    {
        public IList<ValidationError> Errors { get; private set; }
        public IList<ValidationError> Warnings { get; private set; }
        /// <summary>
        /// Warnings never affect success. A notification with zero errors and three warnings is
        /// still a success, though IsFailedOrWithWarning is true.
        /// </summary>
        public bool IsSuccess => Errors.Count == 0;
        public bool IsFailed => !IsSuccess;
        public bool HasWarnings => Warnings.Count > 0;
        public bool IsFailedOrWithWarning => IsFailed || HasWarnings;

        private ValidationNotification()
        {
        }

        public void AddError(string message)
        {
            Errors.Add(new ValidationError(message));
        }

        public void AddError(ValidationError validationError)
        {
            Errors.Add(validationError);
        }

        public void AddWarning(string message)
        {
            Warnings.Add(new ValidationError(message));
        }

        public void AddWarning(ValidationError validationWarning)
        {
            Warnings.Add(validationWarning);
        }

        /// <summary>
        /// Assigns new lists rather than clearing the old ones, so a list obtained earlier from
        /// Errors or Warnings keeps its items.
        /// </summary>
        public void Clean()
        {
            Errors = new List<ValidationError>();
            Warnings = new List<ValidationError>();
        }

        public void ClearWarnings()
        {
            Warnings = new List<ValidationError>();
        }

        /// <summary>
        /// Appends the other notification's items to this one in place and returns this. The other
        /// notification is left unchanged.
        /// </summary>
        public ValidationNotification MergeWith(ValidationNotification other)
        {
            foreach (var error in other.Errors)
            {
                Errors.Add(error);
            }

            foreach (var warning in other.Warnings)
            {
                Warnings.Add(warning);
            }

            return this;
        }

        public static ValidationNotification Empty()
        {
            return new ValidationNotification
            {
                Errors = new List<ValidationError>(),
                Warnings = new List<ValidationError>()
            };
        }

        public static ValidationNotification Failure(string errorMessage)
        {
            return new ValidationNotification
            {
                Errors = new List<ValidationError> { new ValidationError(errorMessage) },
                Warnings = new List<ValidationError>()
            };
        }
    }
}
