namespace SignSoapMessage
{
    /// <summary>
    /// SHA1 is 0, so an unset value selects SHA-1 rather than SHA-256.
    /// </summary>
    enum SignAlgorithm
    {
        SHA1,
        SHA256
    }
}
