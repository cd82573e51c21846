// Stand-in for the two members of Microsoft's EFExtensions library (namespace Microsoft.Data.Extensions)
// that the component calls; that library is not served by a package registry.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;

namespace Microsoft.Data.Extensions
{
    public static class ObjectContextExtensions
    {
        /// <summary> A command on the context's store connection; DbParameters are added as given, other values as @p0, @p1 ... </summary>
        public static DbCommand CreateStoreCommand(this ObjectContext context, string commandText, CommandType commandType, params object[] parameters)
        {
            var command = ((EntityConnection)context.Connection).StoreConnection.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i] as DbParameter;
                if (parameter == null)
                {
                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = parameters[i] ?? DBNull.Value;
                }
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary> Opens the connection if it is closed; disposing the scope closes it again. </summary>
        public static IDisposable CreateConnectionScope(this DbConnection connection)
        {
            return new ConnectionScope(connection);
        }

        private sealed class ConnectionScope : IDisposable
        {
            private readonly DbConnection connection;
            private readonly bool opened;

            public ConnectionScope(DbConnection connection)
            {
                this.connection = connection;
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                    opened = true;
                }
            }

            public void Dispose()
            {
                if (opened)
                {
                    connection.Close();
                }
            }
        }
    }
}
