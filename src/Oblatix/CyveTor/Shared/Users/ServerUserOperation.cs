namespace Oblatix.CyveTor.Shared.Users;

public enum ServerUserOperation
{
    ReadDetails,
    ChangeOwnPassword,
    EditDetails,
    EditDisplayName,
    DeleteOrRestore,
    Deactivate,
    ChangePassword,
    ChangeUserName,
    UpgradeToWindowsUser,
    ResetPassword,
    ResetPasswordHard,
    CanResetPasswordHard,
}
