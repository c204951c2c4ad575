// Stand-in for Microsoft.EntityFrameworkCore.SqlServer. SQL Server can't be had on this host, so
// UseSqlServer hands the context on to PostgreSQL through Npgsql.EntityFrameworkCore.PostgreSQL.
// The connection string stays in SQL Server form where the caller builds it; its keys are
// translated to Npgsql's here, both in UseSqlServer and when the string is changed later through
// DatabaseFacade.SetConnectionString.
using System;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Storage.Internal;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        static SqlServerDbContextOptionsExtensions()
        {
            // SQL Server's datetime2 has no time zone: DateTime maps to "timestamp without time zone"
            // and values of any DateTimeKind are written as they are.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            optionsBuilder.UseNpgsql(SqlServerConnectionString.ToNpgsql(connectionString));
            optionsBuilder.ReplaceService<INpgsqlRelationalConnection, SqlServerOnPostgresConnection>();
            return optionsBuilder;
        }

        public static DbContextOptionsBuilder<TContext> UseSqlServer<TContext>(this DbContextOptionsBuilder<TContext> optionsBuilder, string connectionString)
            where TContext : DbContext
        {
            return (DbContextOptionsBuilder<TContext>)UseSqlServer((DbContextOptionsBuilder)optionsBuilder, connectionString);
        }
    }

    /// <summary>
    /// Npgsql's connection, taking connection strings set later in SQL Server form.
    /// </summary>
    public class SqlServerOnPostgresConnection : NpgsqlRelationalConnection
    {
        public SqlServerOnPostgresConnection(RelationalConnectionDependencies dependencies, NpgsqlDataSourceManager dataSourceManager, IDbContextOptions options)
            : base(dependencies, dataSourceManager, options)
        {
        }

        public override string ConnectionString
        {
            get { return base.ConnectionString; }
            set { base.ConnectionString = SqlServerConnectionString.ToNpgsql(value); }
        }
    }

    /// <summary>
    /// Translates SQL Server connection-string keys to Npgsql's; keys Npgsql knows pass unchanged,
    /// keys with no PostgreSQL meaning (Trusted_Connection, Encrypt, ...) are dropped.
    /// </summary>
    public static class SqlServerConnectionString
    {
        public static string ToNpgsql(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return connectionString;
            }

            var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var known = new NpgsqlConnectionStringBuilder();
            var result = new NpgsqlConnectionStringBuilder();

            foreach (string key in source.Keys)
            {
                var value = Convert.ToString(source[key]);
                switch (key.Replace(" ", string.Empty).ToLowerInvariant())
                {
                    case "server":
                    case "datasource":
                    case "address":
                    case "addr":
                    case "networkaddress":
                        SetHostAndPort(result, value);
                        break;
                    case "initialcatalog":
                        result.Database = value;
                        break;
                    case "connecttimeout":
                    case "connectiontimeout":
                        result.Timeout = int.Parse(value);
                        break;
                    case "trustservercertificate":
                        break;
                    default:
                        if (known.ContainsKey(key))
                        {
                            result[key] = value;
                        }
                        break;
                }
            }

            return result.ConnectionString;
        }

        /// <summary>
        /// "tcp:host,port", "host\instance", "(local)", "." and "(localdb)\name" become Host and Port.
        /// </summary>
        private static void SetHostAndPort(NpgsqlConnectionStringBuilder builder, string server)
        {
            var host = server.Trim();
            if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
            {
                host = host.Substring(4);
            }

            var comma = host.IndexOf(',');
            if (comma >= 0)
            {
                builder.Port = int.Parse(host.Substring(comma + 1).Trim());
                host = host.Substring(0, comma).Trim();
            }

            var backslash = host.IndexOf('\\');
            if (backslash >= 0)
            {
                host = host.Substring(0, backslash);
            }

            if (host == "." || host == "(local)" || host.Equals("(localdb)", StringComparison.OrdinalIgnoreCase))
            {
                host = "localhost";
            }

            builder.Host = host;
        }
    }
}
