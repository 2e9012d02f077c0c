using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// What the current user may do with a user. The server keeps the details of CyveTor users only;
/// those of other users come from their sign-in service.
/// </summary>
public class UserAllowedOperationsBuilder
{
    private readonly string _authenticationType;
    private readonly int _currentUserId;
    private readonly bool _isBelowLicenseLimit;

    public UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isBelowLicenseLimit)
    {
        _authenticationType = authenticationType;
        _currentUserId = currentUserId;
        _isBelowLicenseLimit = isBelowLicenseLimit;
    }

    public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
    {
        var operations = new HashSet<ServerUserOperation>();
        if (!user.Deleted)
            operations.Add(ServerUserOperation.ReadDetails);

        if (user.UserId == _currentUserId && user.UserType == "CyveTor")
            operations.Add(ServerUserOperation.ChangeOwnPassword);

        if (user.UserType != "CyveTor" || user.UserId == _currentUserId)
            return operations;

        if (!user.Deleted)
            operations.UnionWith([ServerUserOperation.EditDetails, ServerUserOperation.EditDisplayName, ServerUserOperation.ChangeUserName]);

        // Restoring a deleted user needs room under the licence.
        if (!user.Deleted || _isBelowLicenseLimit)
            operations.Add(ServerUserOperation.DeleteOrRestore);

        if (user.Deleted)
            operations.Add(ServerUserOperation.Deactivate);

        if (!user.Deleted && _authenticationType == "Windows")
            operations.Add(ServerUserOperation.UpgradeToWindowsUser);

        operations.UnionWith([ServerUserOperation.ChangePassword, ServerUserOperation.ResetPassword, ServerUserOperation.ResetPasswordHard]);
        return operations;
    }
}

/// <summary>
/// The operations of each of several users.
/// </summary>
public class UsersAllowedOperationsBuilder
{
    private readonly UserAllowedOperationsBuilder _builder;

    public UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder builder)
    {
        _builder = builder;
    }

    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user) => _builder.Build(user);

    public IReadOnlySet<ServerUserOperation> GetAllowedOperationsToWithRelationAmount(ServerUser user) => _builder.Build(user);
}
