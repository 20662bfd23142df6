// Stand-in for the outside Moonlit, Moonlit.Domain, Moonlit.Data and Moonlit.Utility namespaces:
// the validation exception, entity contracts, the unit of work and string helpers.
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Moonlit.DependencyInjection;

namespace Moonlit
{
    /// <summary>A user-facing validation failure; the web filter answers it with 400 and its message.</summary>
    public class MoonlitValidationException : Exception
    {
        public MoonlitValidationException(string message) : base(message)
        {
        }

        public MoonlitValidationException(string message, object data) : base(message)
        {
            ErrorData = data;
        }

        public object ErrorData { get; }
    }
}

namespace Moonlit.Domain
{
    public interface ICreatedAt
    {
        DateTime CreatedAt { get; set; }
    }

    /// <summary>Marks the classes that Sysato.EntityFramework maps as entities.</summary>
    public interface IAggregateRoot
    {
    }
}

namespace Moonlit.Data
{
    public interface IUnitOfWork
    {
        Task CommitAsync();
    }

    /// <summary>Saves every context of the scope (each module's context is registered as DbContext).</summary>
    public class EfUnitOfWork : IUnitOfWork, IScopedDependency
    {
        private readonly IEnumerable<DbContext> _dbContexts;

        public EfUnitOfWork(IEnumerable<DbContext> dbContexts)
        {
            _dbContexts = dbContexts;
        }

        public async Task CommitAsync()
        {
            foreach (var dbContext in _dbContexts)
            {
                await dbContext.SaveChangesAsync();
            }
        }
    }
}

namespace Moonlit.Utility
{
    public static class StringExtensions
    {
        /// <summary>"User.CreatedAt" gives "user.created_at".</summary>
        public static string ToUnderscoreCase(this string s)
        {
            return s == null ? null : Regex.Replace(s, @"(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
        }

        public static bool EqualsIgnoreCase(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}
