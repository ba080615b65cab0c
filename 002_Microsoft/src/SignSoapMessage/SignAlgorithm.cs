namespace SignSoapMessage
{
    /// <summary>
    /// Hash choice for signing; the declaration order fixes the values at 0 and 1.
    /// </summary>
    enum SignAlgorithm
    {
        SHA1,
        SHA256
    }
}
