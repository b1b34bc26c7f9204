using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Reflection;

namespace TalriTor.API.Services
{
    /// <summary>
    /// The ?search= of the list endpoints: keeps the rows where any stored text column contains the
    /// search text, ignoring case; a null or blank search keeps every row.
    /// </summary>
    public static class SearchFilter
    {
        public static IQueryable<T> ApplyFilter<T>(IQueryable<T> query, string? search)
        {
            if (string.IsNullOrWhiteSpace(search)) return query;

            var row = Expression.Parameter(typeof(T), "row");
            var text = Expression.Constant(search.Trim().ToLower());
            var toLower = typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!;
            var contains = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) })!;
            var anyColumn = typeof(T).GetProperties()
                .Where(p => p.PropertyType == typeof(string) && p.GetCustomAttribute<NotMappedAttribute>() is null)
                .Select(p => (Expression)Expression.Call(Expression.Call(Expression.Property(row, p), toLower), contains, text))
                .Aggregate((Expression)Expression.Constant(false), Expression.OrElse);
            return query.Where(Expression.Lambda<Func<T, bool>>(anyColumn, row));
        }
    }
}
