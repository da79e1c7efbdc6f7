/*
 * Attribute that tags DateTime properties with a DateTimeKind. Its static Apply uses reflection to
 * stamp that kind onto the matching property values of any given object.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Starfish.Monitor.Service.DB.Infrastructure
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DateTimeKindAttribute : Attribute
    {
        public DateTimeKind Kind { get; }

        public DateTimeKindAttribute(DateTimeKind kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// Only public DateTime and DateTime? properties that carry the attribute are changed, and
        /// null values are skipped. SpecifyKind changes the kind without converting the clock
        /// value, so 10:00 Unspecified becomes 10:00 Utc.
        /// </summary>
        public static void Apply(object entity)
        {
            var properties = entity.GetType()
                .GetProperties()
                .Where(x => x.PropertyType == typeof(DateTime) || x.PropertyType == typeof(DateTime?));

            foreach (var dateTimeProperty in properties)
            {
                var attribute = dateTimeProperty.GetCustomAttribute<DateTimeKindAttribute>();

                if (attribute != null)
                {
                    // The cast to DateTime? works for both property types, since a boxed DateTime
                    // unboxes to a nullable.
                    var actualValue = (DateTime?) dateTimeProperty.GetValue(entity);
                    if (actualValue != null)
                    {
                        dateTimeProperty.SetValue(entity,
                            DateTime.SpecifyKind((DateTime) actualValue, attribute.Kind));
                    }
                }
            }
        }
    }
}
