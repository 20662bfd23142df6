/*
 * Defines the sys module's EF Core context on MySQL, with entity types taken from the domain
 * assembly, an integer row version and a CAP message table.
 */
using Sysato.EntityFramework;

namespace Sysato.Module.Sys.Api
{
    using System.Reflection;
    using Moonlit.EntityFrameworkCore;
    using Domain;
    using Sysato.Boot.Cap.EntityFrameworkCore.CapMessaging.Configurations;
    using Microsoft.EntityFrameworkCore;

    public class SysDbContext : SysatoDbContext
    {
        public SysDbContext(SysatoDbContextOptionsBuilder<SysDbContext> builder) : base(builder.CreateOptions(true, builder.IntRowVersion(), builder.Domain(typeof(SysUser).Assembly), builder.UseMysql("sys")))
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Maps the CAP message entity to the table cap_message before the base model building
            // runs.
            modelBuilder.ApplyCapMessage("cap_message");
            base.OnModelCreating(modelBuilder);
        }
    }
}
