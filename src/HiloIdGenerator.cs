/*
 * A static table shared by every instance holds each key's current block, so ids keep flowing
 * across scopes. A HiloGenerator built on this scope's SysDbContext is asked for a value only when
 * a key has no block or has used it up.
 */
using Moonlit.DependencyInjection;
using Sysato.Utility;

namespace Sysato.Module.Sys.Api
{
    /// <summary>
    /// Hands out ids per key in blocks of 10: each HiloGenerator value v reserves v to v + 9.
    /// </summary>
    public class HiloIdGenerator : IIdGenerator, IScopedDependency
    {
        private static readonly Dictionary<string, (long Next, long Last)> Blocks = new();
        private readonly SysDbContext _dbContext;

        public HiloIdGenerator(SysDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public long GetNext(string key)
        {
            lock (Blocks)
            {
                // Example: a value of 100 serves calls 100 through 109. The eleventh call finds
                // Next 110 past Last 109 and fetches a new value.
                if (!Blocks.TryGetValue(key, out var block) || block.Next > block.Last)
                {
                    var value = new HiloGenerator(_dbContext, key).GetNewValue();
                    block = (value, value + 9);
                }

                Blocks[key] = (block.Next + 1, block.Last);
                return block.Next;
            }
        }
    }
}
