// STAND-IN for the relay with its card reader, a device that can't be had here. It listens on
// 127.0.0.1 on the relay port and the card-reader port:
// - relay: each command (9 bytes, 55 01 = read the state, 55 02 = switch on) gets a 9-byte reply,
//   22 <command> 00 00 00 00 00 00 <state>, the state 01 while switched on, else 00;
// - card reader: each 12-byte poll gets a card frame when a card was presented, else 12 zero
//   bytes; a frame is 02 30, the card number as 7 ASCII hex digits, 0D 0A 03.
// Standard input: "card 203A46D" presents a card, "on" and "off" switch the relay by hand.
//
// usage: RelayDevice.exe RELAYPORT CARDREADERPORT
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RelayDevice
{
    class Program
    {
        static volatile bool switchedOn;
        static readonly ConcurrentQueue<byte[]> cards = new ConcurrentQueue<byte[]>();

        static void Main(string[] args)
        {
            Listen(int.Parse(args[0]), Relay);
            Listen(int.Parse(args[1]), CardReader);
            Console.WriteLine("ready");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line == "on" || line == "off")
                    switchedOn = line == "on";
                else if (line.StartsWith("card "))
                {
                    byte[] frame = new byte[12];
                    frame[0] = 0x02;
                    frame[1] = 0x30;
                    Encoding.ASCII.GetBytes(line.Substring(5, 7).ToUpperInvariant()).CopyTo(frame, 2);
                    frame[9] = 0x0D;
                    frame[10] = 0x0A;
                    frame[11] = 0x03;
                    cards.Enqueue(frame);
                }
                Console.WriteLine("ok");
            }
        }

        static void Listen(int port, Action<NetworkStream> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try
                        {
                            using (client)
                            using (NetworkStream stream = client.GetStream())
                                serve(stream);
                        }
                        catch (IOException) { }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Relay(NetworkStream stream)
        {
            byte[] command = new byte[9];
            while (stream.Read(command, 0, command.Length) > 0)
            {
                if (command[0] == 0x55 && command[1] == 0x02)
                    switchedOn = true;
                byte[] reply = new byte[9];
                reply[0] = 0x22;
                reply[1] = command[1];
                reply[8] = (byte)(switchedOn ? 0x01 : 0x00);
                stream.Write(reply, 0, reply.Length);
            }
        }

        static void CardReader(NetworkStream stream)
        {
            byte[] poll = new byte[12];
            while (stream.Read(poll, 0, poll.Length) > 0)
            {
                if (!cards.TryDequeue(out byte[] frame))
                {
                    Thread.Sleep(100);
                    frame = new byte[12];
                }
                stream.Write(frame, 0, frame.Length);
            }
        }
    }
}
