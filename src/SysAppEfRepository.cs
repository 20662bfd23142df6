/*
 * Adds sys aggregates through the sys DbContext. Before handing an entity to the base repository,
 * it stamps the creation time and, for hilo entities, assigns an id from the injected generator.
 */
using System;
using Sysato.Domain;
using Sysato.EntityFramework;
using Sysato.Utility;

namespace Sysato.Module.Sys.Api
{
    using Microsoft.EntityFrameworkCore;
    using Domain;
    using Moonlit.DependencyInjection;
    using Moonlit.EntityFrameworkCore;

    public class SysAppEfRepository<T> : EFRepositoryBase<T>, ISysAppRepository<T>, ITransientDependency where T : SysAggregateRoot
    {
        private readonly IIdGenerator _idGenerator;

        public SysAppEfRepository(SysDbContext dbContext,IIdGenerator idGenerator) : base(dbContext)
        {
            _idGenerator = idGenerator;
        }

        public override void Add(T entity)
        {
            if (entity is Moonlit.Domain.ICreatedAt createdAtEntity)
            {
                // DateTime.Now is the server's local time, not UTC.
                createdAtEntity.CreatedAt = DateTime.Now;
            }

            if (entity is IHiloId hiloEntity)
            {
                // The id is set before base.Add; its key string comes from the entity's own
                // GetHiloKey.
                hiloEntity.Id = _idGenerator.GetNext(hiloEntity.GetHiloKey());
            }
            base.Add(entity);
        }
    }
}
