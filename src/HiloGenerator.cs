/*
 * Hands out numbers for a named key by upserting a counter row in the hilo_generator table through
 * the DbContext's raw connection. Each call opens the connection, runs one MySQL batch that
 * returns the counter, and closes the connection in finally.
 */
using Moonlit.EntityFrameworkCore;

namespace Sysato.Module.Sys.Api
{
    using System;
    using System.Data;
    using Microsoft.EntityFrameworkCore;
    using Moonlit.Data;

    public class HiloGenerator
    {
        private readonly DbContext _dbContext;
        private readonly string _hiloKey;

        public HiloGenerator(DbContext dbContext, string hiloKey)
        {
            _dbContext = dbContext;
            _hiloKey = hiloKey;
        }

        public long GetNewValue()
        {
            // A new key is inserted with value 1 and 1 is returned; an existing key is raised by
            // 10 and the raised value is returned, so 21 becomes 31.
            var sql = "set @value = 1; INSERT INTO hilo_generator (" +
                      "name, value) VALUES(@hiloKey, @value)" +
                      " ON DUPLICATE KEY UPDATE value = @value := value +10; select @value";
            try
            {
                var dbConnection = _dbContext.Database.GetDbConnection();
                using var dbCommand = dbConnection.CreateCommand();
                dbConnection.Open();
                dbCommand.CommandText = sql;
                var keyParameter = dbCommand.CreateParameter();
                keyParameter.ParameterName = "@hiloKey";
                // A null key is sent as an empty string, so every null-keyed caller shares one
                // counter row.
                keyParameter.Value = _hiloKey ?? string.Empty;
                dbCommand.Parameters.Add(keyParameter);
                return Convert.ToInt64(dbCommand.ExecuteScalar());
            }
            finally
            {
                // Checks the state first, because Open above may have thrown before the connection
                // was ever opened.
                if (_dbContext.Database.GetDbConnection().State == ConnectionState.Open)
                {
                    _dbContext.Database.GetDbConnection().Close();
                }
            }
        }
    }
}
