/*
 * Adds SQL access and user updates to UserService: each command opens a new connection, runs one
 * parameterized non-query and disposes both at once; updates go to the user database.
 */
using Microsoft.Data.SqlClient;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService
{
    /// <summary>
    /// Runs SQL against the SQL Server of the setting "sqlConnectionString".
    /// </summary>
    private async Task ExecuteSqlCommandAsync(string sql, CancellationToken cancellationToken, params SqlParameter[] parameters)
    {
        // The connection string is read from the current global snapshot on every call, so a
        // committed change applies to the next command.
        await using var connection = new SqlConnection(_globalAppSettings.GetSnapshot().Get<string>("sqlConnectionString"));
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = new SqlCommand(sql, connection);
        // Values travel as parameters, separate from the SQL text.
        command.Parameters.AddRange(parameters);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    private Task UpdateAsync(ServerUser user, CancellationToken cancellationToken) => _userDatabase.SaveAsync(user, cancellationToken);
}
