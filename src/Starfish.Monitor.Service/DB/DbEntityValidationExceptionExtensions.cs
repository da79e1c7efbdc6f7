/*
 * Formats a DbEntityValidationException as one string. The string holds the exception's own text
 * and a 'Validation errors:' header. After that, each failing entity's type name appears in
 * brackets, followed by its errors as tab-indented 'Property - message' lines.
 */
using System;
using System.Data.Entity.Validation;
using System.Linq;

namespace Starfish.Monitor.Service.DB
{
    internal static class DbEntityValidationExceptionExtensions
    {
        public static string ValidationErrorsToString(this DbEntityValidationException e)
        {
            // Both Aggregate calls start from an empty string and put a newline before every item.
            // So an entity with one error yields '\n[User]\n\t - Email - Required', and the whole
            // list starts with a newline.
            var errors = e.EntityValidationErrors
                .Select(dbEntityValidationResult =>
                {
                    var entityName = $"[{dbEntityValidationResult.Entry.Entity.GetType().Name}]";

                    var validationErrors = dbEntityValidationResult.ValidationErrors
                        .Select(error => error.PropertyName + " - " + error.ErrorMessage)
                        .Aggregate(string.Empty,
                            (current, validationErrorMessage) =>
                                current + Environment.NewLine + "\t - " + validationErrorMessage);

                    return entityName + validationErrors;
                })
                .Aggregate(string.Empty,
                    (current, next) => current + Environment.NewLine + next);

            return $"{e}{Environment.NewLine}Validation errors:{Environment.NewLine}{errors}";
        }
    }
}
