namespace MiraLor.Utils;

public static class UnixTimeConverter
{
    /// <summary>
    /// Converts Unix seconds to a UTC DateTime.
    /// </summary>
    public static DateTime FromUnixTimestamp(long unixTimestamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(unixTimestamp).UtcDateTime;
    }
}
