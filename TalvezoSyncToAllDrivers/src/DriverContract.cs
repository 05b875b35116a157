namespace Talvezo.SyncToAll.Drivers
{
    // The version of the driver contract this build speaks.
    public static class DriverContract
    {
        public const int Major = 1;
    }
}
