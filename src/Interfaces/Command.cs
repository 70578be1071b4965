/*
 * Members take the numbers 0 to 7 in declaration order, so inserting or reordering one renumbers
 * the rest.
 */
namespace PasswordManagement.Interfaces
{
    public enum Command
    {
        ChangePassword,
        CreateResource,
        CreateUser,
        DeleteResource,
        DeleteUser,
        GetPasswordForUser,
        GetVersion,
        SetErlangHome
    }
}
