/*
 * Declares the program's user-scoped settings. Each property reads and writes the
 * ApplicationSettingsBase indexer under its own name, and its attribute gives the value used while
 * no user value is stored. MainWindow reads the ports, intervals and relay commands from here.
 */
using System.Configuration;

namespace Zenbetra.KartyRele.Properties
{
    /// <summary>
    /// The program's settings; App.config holds their defaults. Times are in milliseconds.
    /// The relay takes hexadecimal commands on PortRelay and answers with 9 bytes whose last byte
    /// is 01 while it is switched on.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that the card-reader threads and the UI thread
        /// can use it together.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("1000")]
        public int DeviceConnectionTimeout { get { return (int)this[nameof(DeviceConnectionTimeout)]; } set { this[nameof(DeviceConnectionTimeout)] = value; } }

        /// <summary>
        /// Every 5000 ms (5 s), _TimerRestartCard starts a new reader thread for each connected
        /// device whose old thread has ended.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("5000")]
        public int DeviceReconnectInterval { get { return (int)this[nameof(DeviceReconnectInterval)]; } set { this[nameof(DeviceReconnectInterval)] = value; } }

        [UserScopedSetting, DefaultSettingValue(@"C:\Vaha\Vaha.ini")]
        public string VahaIniFile { get { return (string)this[nameof(VahaIniFile)]; } set { this[nameof(VahaIniFile)] = value; } }

        [UserScopedSetting, DefaultSettingValue("Log")]
        public string ErrorLogDir { get { return (string)this[nameof(ErrorLogDir)]; } set { this[nameof(ErrorLogDir)] = value; } }

        [UserScopedSetting, DefaultSettingValue("6722")]
        public int RelayPort { get { return (int)this[nameof(RelayPort)]; } set { this[nameof(RelayPort)] = value; } }

        [UserScopedSetting, DefaultSettingValue("6723")]
        public int CardReaderPort { get { return (int)this[nameof(CardReaderPort)]; } set { this[nameof(CardReaderPort)] = value; } }

        /// <summary>
        /// The 18 hex digits make 9 bytes, the same length as the relay's answer; the two commands
        /// differ only in their second byte, 01 against 02.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("550100000000000000")]
        public string RelayCommandState { get { return (string)this[nameof(RelayCommandState)]; } set { this[nameof(RelayCommandState)] = value; } }

        [UserScopedSetting, DefaultSettingValue("550200000000000000")]
        public string RelayCommandSwitch { get { return (string)this[nameof(RelayCommandSwitch)]; } set { this[nameof(RelayCommandSwitch)] = value; } }

        [UserScopedSetting, DefaultSettingValue("2000")]
        public int RelayCheckInterval { get { return (int)this[nameof(RelayCheckInterval)]; } set { this[nameof(RelayCheckInterval)] = value; } }

        /// <summary>
        /// Each device's card timer ticks every 300 ms, so a card that the reader thread stored
        /// waits at most about that long for HandleCard.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("300")]
        public int CardCheckInterval { get { return (int)this[nameof(CardCheckInterval)]; } set { this[nameof(CardCheckInterval)] = value; } }
    }
}
