using Moonlit.Domain;

namespace Sysato.Module.Sys.Domain
{
    /// <summary>
    /// Base of the module's entities: a long id, the creation time, and the type name that operation
    /// logs and the hi-lo counters use.
    /// </summary>
    public abstract class SysAggregateRoot : IAggregateRoot, ICreatedAt
    {
        public long Id { get; set; }

        public DateTime CreatedAt { get; set; }

        public string GetEntityTargetType() => GetType().Name;

        public string GetHiloKey() => GetType().Name;
    }

    public interface ISysAppRepository<T> where T : SysAggregateRoot
    {
        void Add(T entity);

        void Delete(T entity);

        IQueryable<T> GetQuery();
    }
}
