namespace PasswordManagement.Interfaces
{
    public enum Target
    {
        // Sent with the commands that act on the service itself
        None = -1,
        Database,
        VirtualHost
    }
}
