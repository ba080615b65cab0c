namespace SignSoapMessage
{
    /// <summary>
    /// Hash choice for signing; the declaration order fixes the values at 0 and 1.
    /// SHA1 is 0, so an unset value selects SHA-1 rather than SHA-256.
    /// </summary>
    enum SignAlgorithm
    {
        SHA1,
        SHA256
    }
}
