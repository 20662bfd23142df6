// Stand-in for the outside Sysato.EntityFramework and
// Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.Configurations namespaces: the module context
// base, its options builder (MySQL, snake-case names, domain types) and the CAP message table.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Moonlit.DependencyInjection;
using Moonlit.Domain;

namespace Sysato.EntityFramework
{
    /// <summary>One part of a context's configuration: options, model, or both.</summary>
    public class SysatoDbContextOption
    {
        public Action<DbContextOptionsBuilder> Options { get; init; }

        public Action<ModelBuilder> Model { get; init; }
    }

    public class SysatoDbContext : DbContext
    {
        private static readonly Dictionary<Type, List<Action<ModelBuilder>>> ModelActions = new();

        public SysatoDbContext(DbContextOptions options) : base(options)
        {
        }

        internal static void SetModelActions(Type contextType, List<Action<ModelBuilder>> actions)
        {
            lock (ModelActions)
            {
                ModelActions[contextType] = actions;
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            List<Action<ModelBuilder>> actions;
            lock (ModelActions)
            {
                ModelActions.TryGetValue(GetType(), out actions);
            }

            actions?.ForEach(a => a(modelBuilder));
            base.OnModelCreating(modelBuilder);
        }
    }

    public class SysatoDbContextOptionsBuilder<T> : ITransientDependency where T : SysatoDbContext
    {
        private readonly IConfiguration _configuration;

        public SysatoDbContextOptionsBuilder(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>Builds the context's options; snakeCase names tables and columns in snake case.</summary>
        public DbContextOptions<T> CreateOptions(bool snakeCase, params SysatoDbContextOption[] options)
        {
            var builder = new DbContextOptionsBuilder<T>();
            if (snakeCase)
            {
                builder.UseSnakeCaseNamingConvention();
            }

            foreach (var option in options)
            {
                option.Options?.Invoke(builder);
            }

            SysatoDbContext.SetModelActions(typeof(T), options.Where(o => o.Model != null).Select(o => o.Model).ToList());
            return builder.Options;
        }

        /// <summary>An int property named RowVersion, where an entity has one, is its concurrency token.</summary>
        public SysatoDbContextOption IntRowVersion() => new()
        {
            Model = m =>
            {
                foreach (var entity in m.Model.GetEntityTypes().Where(e => e.ClrType.GetProperty("RowVersion")?.PropertyType == typeof(int)))
                {
                    m.Entity(entity.ClrType).Property("RowVersion").IsConcurrencyToken();
                }
            }
        };

        /// <summary>Maps each aggregate root class of the assembly; ids are set by the application.</summary>
        public SysatoDbContextOption Domain(Assembly assembly) => new()
        {
            Model = m =>
            {
                foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IAggregateRoot).IsAssignableFrom(t)))
                {
                    m.Entity(type).Property("Id").ValueGeneratedNever();
                }
            }
        };

        /// <summary>MySQL/MariaDB over the connection string of that name.</summary>
        public SysatoDbContextOption UseMysql(string connectionName) => new()
        {
            Options = b => b.UseMySql(_configuration.GetConnectionString(connectionName), new MariaDbServerVersion(new Version(10, 11)))
        };
    }
}

namespace Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.Configurations
{
    /// <summary>A stored integration message.</summary>
    public class CapMessage
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Content { get; set; }

        public DateTime CreatedAt { get; set; }
    }

    public static class CapMessageModelBuilderExtensions
    {
        public static ModelBuilder ApplyCapMessage(this ModelBuilder modelBuilder, string table)
        {
            modelBuilder.Entity<CapMessage>().ToTable(table);
            return modelBuilder;
        }
    }
}
