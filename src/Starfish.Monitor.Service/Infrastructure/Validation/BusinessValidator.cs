/*
 * Collects business checks against one object and evaluates them into a ValidationNotification.
 * Each WithRule or Is... call wraps a check in a parameterless closure and stores it with its
 * message in either the error or the warning dictionary, then returns this so calls chain.
 * Validate runs all error checks, stopping at the first failure in FirstInvalid mode, and
 * afterwards every warning check. Each failed check is recorded in one shared notification.
 * AddValidationStep copies another validator's stored checks into this one.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Infrastructure.Validation
{
    public class BusinessValidator<T> where T : class
    {
        /// <summary>
        /// Protected so subclasses can build checks against the same object. Closures from the
        /// WithRule overloads read this field when Validate runs, not when the rule is added.
        /// </summary>
        protected T validationObject;
        /// <summary>
        /// One instance lasts for the validator's lifetime. Validate appends to it and returns it,
        /// so calling Validate twice records each failure twice.
        /// </summary>
        private readonly ValidationNotification _validationNotification = ValidationNotification.Empty();
        /// <summary>
        /// Keyed by the check closure. Each registration creates a new closure, so keys differ, but
        /// copying the same step in twice with AddValidationStep repeats keys and Dictionary.Add
        /// throws ArgumentException.
        /// </summary>
        private readonly Dictionary<Func<bool>, ValidationError> _errorConditions = new Dictionary<Func<bool>, ValidationError>();
        private readonly Dictionary<Func<bool>, ValidationError> _warningConditions = new Dictionary<Func<bool>, ValidationError>();

        /// <summary>
        /// Stays at the enum's default value unless WithMode is called. Only FirstInvalid changes
        /// how Validate behaves.
        /// </summary>
        private ValidationMode _validationMode;

        public BusinessValidator(T validationObject)
        {
            this.validationObject = validationObject;
        }

        public BusinessValidator<T> WithRule(IValidationRule<T> rule, string message, ValidationType validationType = ValidationType.Error)
        {
            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => rule.IsValid(validationObject), new ValidationError(message));
            else
                _warningConditions.Add(() => rule.IsValid(validationObject), new ValidationError(message));

            return this;
        }

        public BusinessValidator<T> WithRule<TParam>(IValidationRuleWithParam<T, TParam> rule, string message, TParam ruleParameter, ValidationType validationType = ValidationType.Error)
        {
            // The parameter is stored on the rule object itself. If one rule instance is
            // registered twice with different parameters, both checks use the last one.
            rule.RuleParameter = ruleParameter;

            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => rule.IsValid(validationObject), new ValidationError(message));
            else
                _warningConditions.Add(() => rule.IsValid(validationObject), new ValidationError(message));

            return this;
        }

        public BusinessValidator<T> WithRule(Func<T, bool> condition, string message, ValidationType validationType = ValidationType.Error)
        {
            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => condition(validationObject), new ValidationError(message));
            else
                _warningConditions.Add(() => condition(validationObject), new ValidationError(message));

            return this;
        }

        /// <summary>
        /// Checks if string is not empty
        /// Message defaults to "[PROPERTY] is empty"
        /// </summary>
        public BusinessValidator<T> IsNotEmpty(Expression<Func<T, string>> expression, ValidationType validationType = ValidationType.Error)
        {
            // The property is read now, at registration, so this check does not see later changes
            // to the object, unlike the WithRule overloads.
            string value = expression.Compile().Invoke(validationObject);

            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => !value.IsEmpty(), new ValidationError(Name.Of(expression) + " is empty"));
            else
                _warningConditions.Add(() => !value.IsEmpty(), new ValidationError(Name.Of(expression) + " is empty"));

            return this;
        }

        public BusinessValidator<T> IsNotEmpty(Expression<Func<T, string>> expression, string message, ValidationType validationType = ValidationType.Error)
        {
            string value = expression.Compile().Invoke(validationObject);

            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => !value.IsEmpty(), new ValidationError(message));
            else
                _warningConditions.Add(() => !value.IsEmpty(), new ValidationError(message));

            return this;
        }

        public BusinessValidator<T> IsNotNull<E>(Expression<Func<T, E?>> expression, string message, ValidationType validationType = ValidationType.Error) where E : struct
        {
            E? value = expression.Compile().Invoke(validationObject);

            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => value != null, new ValidationError(message));
            else
                _warningConditions.Add(() => value != null, new ValidationError(message));

            return this;
        }

        public BusinessValidator<T> IsGreaterOrEqualToZero<E>(Expression<Func<T, E?>> expression, string message, ValidationType validationType = ValidationType.Error)
            where E : struct, IComparable
        {
            // A null value fails the check. Otherwise the value is compared with default(E), which
            // is zero for numeric types: -1 fails, while 0 and 5 pass.
            E? value = expression.Compile().Invoke(validationObject);

            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => value != null && value.Value.CompareTo(default(E)) >= 0, new ValidationError(message));
            else
                _warningConditions.Add(() => value != null && value.Value.CompareTo(default(E)) >= 0, new ValidationError(message));

            return this;
        }

        public BusinessValidator<T> IsGreaterOrEqualToZero<E>(Expression<Func<T, E>> expression, string message, ValidationType validationType = ValidationType.Error)
            where E : struct, IComparable
        {
            // Same as the nullable overload without the null case, and the value is likewise read
            // at registration.
            E value = expression.Compile().Invoke(validationObject);

            if (validationType == ValidationType.Error)
                _errorConditions.Add(() => value.CompareTo(default(E)) >= 0, new ValidationError(message));
            else
                _warningConditions.Add(() => value.CompareTo(default(E)) >= 0, new ValidationError(message));

            return this;
        }

        public BusinessValidator<T> WithMode(ValidationMode validationMode)
        {
            _validationMode = validationMode;
            return this;
        }

        /// <summary>
        /// A null step is ignored. Copied closures still read the step's own object, not this
        /// validator's.
        /// </summary>
        public BusinessValidator<T> AddValidationStep(BusinessValidator<T> validationStep)
        {
            if (validationStep == null)
                return this;

            foreach (KeyValuePair<Func<bool>, ValidationError> condition in validationStep._errorConditions)
            {
                _errorConditions.Add(condition.Key, condition.Value);
            }

            foreach (KeyValuePair<Func<bool>, ValidationError> warning in validationStep._warningConditions)
            {
                _warningConditions.Add(warning.Key, warning.Value);
            }

            return this;
        }

        public ValidationNotification Validate()
        {
            // Error checks run first. The loop breaks right after the failure that
            // ShouldStopValidation flags, so later error checks are neither run nor recorded.
            foreach (KeyValuePair<Func<bool>, ValidationError> condition in _errorConditions)
            {
                bool validationResult = ValidateCondition(condition, ValidationType.Error);
                if (ShouldStopValidation(validationResult))
                    break;
            }

            // Warning checks always run, even after an early stop, so a FirstInvalid result can
            // hold one error and any number of warnings.
            foreach (KeyValuePair<Func<bool>, ValidationError> warning in _warningConditions)
            {
                ValidateCondition(warning, ValidationType.Warning);
            }

            return _validationNotification;
        }

        private bool ValidateCondition(KeyValuePair<Func<bool>, ValidationError> condition, ValidationType validationType)
        {
            // The check runs here. A closure that throws passes the exception out of Validate,
            // leaving the notification partly filled.
            bool validationResult = condition.Key();

            if (!validationResult)
            {
                if (validationType == ValidationType.Error)
                    _validationNotification.AddError(condition.Value);
                else
                    _validationNotification.AddWarning(condition.Value);
            }

            return validationResult;
        }

        private bool ShouldStopValidation(bool previousValidationResult)
        {
            // Example: with FirstInvalid, a false result returns true and ends the error loop. In
            // any other mode this returns false.
            return previousValidationResult == false && _validationMode == ValidationMode.FirstInvalid;
        }
    }
}
