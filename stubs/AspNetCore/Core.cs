// Stand-in for the outside Sysato.AspNetCore namespace (its non-web-attribute part): the signed-in
// user, JWT issuing, the captcha check, login results, id inputs, notices, id lookups on queries
// and the validation filter.
using System.IdentityModel.Tokens.Jwt;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Moonlit;
using Moonlit.DependencyInjection;

namespace Sysato.AspNetCore
{
    public class CurrentUser
    {
        public long Id { get; set; }

        public string UserName { get; set; }

        public string Role { get; set; }
    }

    public interface ICurrentUserProvider
    {
        /// <summary>The signed-in user from the token, null when there is none.</summary>
        CurrentUser GetCurrentUser();
    }

    public class HttpContextCurrentUserProvider : ICurrentUserProvider, IScopedDependency
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public HttpContextCurrentUserProvider(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public CurrentUser GetCurrentUser()
        {
            var principal = _httpContextAccessor.HttpContext?.User;
            var id = principal?.FindFirst(JwtHelper.UserIdClaim)?.Value;
            if (principal?.Identity?.IsAuthenticated != true || id == null)
            {
                return null;
            }

            return new CurrentUser
            {
                Id = Convert.ToInt64(id),
                UserName = principal.FindFirst(JwtHelper.UserNameClaim)?.Value,
                Role = principal.FindFirst(JwtHelper.RoleClaim)?.Value
            };
        }
    }

    public class TokenResult
    {
        public string AccessToken { get; set; }
    }

    /// <summary>Issues HMAC-signed tokens with the key of the "Jwt:Key" setting.</summary>
    public class JwtHelper : IScopedDependency
    {
        public const string UserIdClaim = "uid";
        public const string UserNameClaim = "uname";
        public const string RoleClaim = "role";

        private readonly IConfiguration _configuration;

        public JwtHelper(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public static TokenValidationParameters CreateValidationParameters(IConfiguration configuration) => new()
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]!))
        };

        public TokenResult GenerateToken(string userId, string userName, string role)
        {
            var credentials = new SigningCredentials(CreateValidationParameters(_configuration).IssuerSigningKey, SecurityAlgorithms.HmacSha256);
            var token = new JwtSecurityToken(
                claims: new[] { new Claim(UserIdClaim, userId), new Claim(UserNameClaim, userName ?? ""), new Claim(RoleClaim, role ?? "") },
                expires: DateTime.UtcNow.AddHours(12),
                signingCredentials: credentials);
            return new TokenResult { AccessToken = new JwtSecurityTokenHandler().WriteToken(token) };
        }
    }

    public interface ICaptchaVerifyService
    {
        Task<bool> ValidateCaptcha(string key, string value, bool remove);
    }

    /// <summary>
    /// Plain stand-in for the captcha services of sign-in: every name gets one that accepts a
    /// non-empty value and refuses an empty one.
    /// </summary>
    public class CaptchaVerifyServiceFactory : IScopedDependency
    {
        public ICaptchaVerifyService Get(string name) => new NonEmptyCaptchaVerifyService();

        private class NonEmptyCaptchaVerifyService : ICaptchaVerifyService
        {
            public Task<bool> ValidateCaptcha(string key, string value, bool remove) => Task.FromResult(!string.IsNullOrEmpty(value));
        }
    }

    public class LoginResult
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public string Role { get; set; }

        public string Extra { get; set; }

        public string UserType { get; set; }

        public static LoginResult Success(long userId, string userName, string role, string extra, string userType) =>
            new() { UserId = userId, UserName = userName, Role = role, Extra = extra, UserType = userType };
    }

    public class IdsInput<T>
    {
        public List<T> Ids { get; set; } = new();
    }

    public enum SysatoNoticeType
    {
        PageUpdate
    }

    public class SysNoticeMessage
    {
        public SysatoNoticeType NoticeType { get; set; }
    }

    public static class QueryableIdExtensions
    {
        /// <summary>The entity whose Id is id, or null.</summary>
        public static T ById<T>(this IQueryable<T> query, long? id)
        {
            var x = Expression.Parameter(typeof(T), "x");
            var body = Expression.Equal(Expression.Convert(Expression.Property(x, "Id"), typeof(long?)), Expression.Constant(id, typeof(long?)));
            return query.FirstOrDefault(Expression.Lambda<Func<T, bool>>(body, x));
        }

        /// <summary>The entities whose Id is one of ids.</summary>
        public static IQueryable<T> ByIds<T>(this IQueryable<T> query, IEnumerable<long> ids)
        {
            var x = Expression.Parameter(typeof(T), "x");
            var body = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { typeof(long) },
                Expression.Constant(ids.ToList()), Expression.Property(x, "Id"));
            return query.Where(Expression.Lambda<Func<T, bool>>(body, x));
        }
    }

    /// <summary>
    /// Answers 400 with the messages where a bound model fails its validation attributes, before the
    /// action runs, and 400 with its message for a MoonlitValidationException.
    /// </summary>
    public class MoonlitValidationFilter : IActionFilter, IExceptionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            if (!context.ModelState.IsValid)
            {
                var messages = context.ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage);
                context.Result = new BadRequestObjectResult(new { message = string.Join(";", messages) });
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }

        public void OnException(ExceptionContext context)
        {
            if (context.Exception is MoonlitValidationException e)
            {
                context.Result = new BadRequestObjectResult(new { message = e.Message });
                context.ExceptionHandled = true;
            }
        }
    }
}
