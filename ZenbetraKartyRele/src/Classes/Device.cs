namespace Zenbetra.KartyRele.Classes
{
    /// <summary>
    /// One relay with its card reader, as EZSEZNAM lists it. RelayState is "S" or "V", in lower
    /// case while the device is offline; "X" stands for a state not known yet.
    /// </summary>
    public class Device
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public int PortRelay { get; set; }
        public int PortCardReader { get; set; }
        public string RelayState { get; set; }
        public string RelayStatePrevious { get; set; }
        public bool Connected { get; set; }
        public string LastCardData { get; set; }
        public string Email { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Signature { get; set; }
    }
}
