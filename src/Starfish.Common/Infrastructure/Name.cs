using System.Linq.Expressions;

namespace Starfish.Common.Infrastructure
{
    public static class Name
    {
        /// <summary>
        /// The name of the member or variable that an expression reads, e.g. "Email" for x => x.Email.
        /// </summary>
        public static string Of(LambdaExpression expression)
        {
            var body = expression.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            return body is MemberExpression member ? member.Member.Name : body.ToString();
        }
    }
}
