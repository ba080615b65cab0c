using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Zenbetra.KartyRele.Properties;

namespace Zenbetra.KartyRele
{
    /// <summary>
    /// Lists the devices of EZSEZNAM with their state and sets Helper's jobs going: a card-reader
    /// thread a device, a timer a device that polls its relay, one that handles the cards read,
    /// and one that starts a card reader again once its device is back.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Helper.CheckIfSingleInstanceApplication();

            Helper._Settings = new Classes.Settings { DBConnectionString = Helper.GetParamFromVahaIniFile("ConnectionString") };
            Helper._Devices = Helper.GetListOfDevices();
            Helper._Settings.SmtpSettings = Helper.GetSmtpSettings();
            DevicesList.ItemsSource = Helper._Devices;

            foreach (Classes.Device device in Helper._Devices)
            {
                device.PortRelay = Settings.Default.RelayPort;
                device.PortCardReader = Settings.Default.CardReaderPort;
                Helper._DeviceCheckThreads.Add(StartCardReader(device));
                Helper._TimerCheckStates.Add(StartTimer(Settings.Default.RelayCheckInterval, () => CheckRelayState(device)));
                Helper._TimerReadCards.Add(StartTimer(Settings.Default.CardCheckInterval, () => HandleCard(device)));
            }

            Helper._TimerRestartCard.Interval = TimeSpan.FromMilliseconds(Settings.Default.DeviceReconnectInterval);
            Helper._TimerRestartCard.Tick += (s, e) => RestartCardReaders();
            Helper._TimerRestartCard.Start();
        }

        private static DispatcherTimer StartTimer(int interval, Action tick)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            timer.Tick += (s, e) => tick();
            timer.Start();
            return timer;
        }

        /// <summary>
        /// The reader's loop runs while its device is connected, so a thread started before the
        /// first relay answer ends at once and is started again by _TimerRestartCard.
        /// </summary>
        private static Thread StartCardReader(Classes.Device device)
        {
            Thread thread = new Thread(() => Helper.ReadCard(device, Helper._Settings.DBConnectionString)) { IsBackground = true };
            thread.Start();
            return thread;
        }

        private static void RestartCardReaders()
        {
            for (int i = 0; i < Helper._Devices.Count; i++)
            {
                if (Helper._Devices[i].Connected && !Helper._DeviceCheckThreads[i].IsAlive)
                    Helper._DeviceCheckThreads[i] = StartCardReader(Helper._Devices[i]);
            }
        }

        /// <summary>
        /// The relay's answer ends with 01 while it is switched on (S), else V. An offline device
        /// keeps its state in lower case, as TCPWriteRead leaves it.
        /// </summary>
        private void CheckRelayState(Classes.Device device)
        {
            string answer = Helper.SwitchRelay(device, Settings.Default.RelayCommandState);
            if (answer != null)
                device.RelayState = answer.EndsWith("01") ? "S" : "V";
            Helper.LogRelayStates(new List<Classes.Device> { device });
            device.RelayStatePrevious = device.RelayState;
            CommitQueues();
            DevicesList.Items.Refresh();
        }

        /// <summary>
        /// A card read by the reader thread is logged with whether it is active, and an active
        /// card switches the relay.
        /// </summary>
        private static void HandleCard(Classes.Device device)
        {
            string cardData = device.LastCardData;
            if (string.IsNullOrEmpty(cardData))
                return;
            device.LastCardData = null;
            try
            {
                string cardNumber = Helper.GetCardNumber(cardData);
                bool cardActive = Helper.CheckIfCardIsActive(Helper._Settings.DBConnectionString, cardNumber);
                Helper.LogCardUsage(device, cardNumber, cardActive);
                if (cardActive)
                    Helper.SwitchRelay(device, Settings.Default.RelayCommandSwitch);
            }
            catch (Exception ex)
            {
                Helper.LogToDB(ex);
            }
            CommitQueues();
        }

        private static void CommitQueues()
        {
            Helper.CommitQueuedUpdatesToDB();
            Helper.LogQueueToFile();
        }
    }
}
