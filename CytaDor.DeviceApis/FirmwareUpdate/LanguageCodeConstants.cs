namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Language codes as Windows culture ids.
    /// </summary>
    public static class LanguageCodeConstants
    {
        public const int EnUs = 0x0409;
    }
}
