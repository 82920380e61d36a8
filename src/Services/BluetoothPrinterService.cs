/*
 * Picks one paired Bluetooth device as a receipt printer and sends text to it over RFCOMM.
 * InitializePrinterAsync must run first: it checks permission, queries each paired device for
 * RFCOMM service GUIDs, scores each device by name and services, and keeps the best one's address
 * and a list of services to try. PrintReceiptAsync then tries those services in turn, each with a
 * timeout, and writes the text as ASCII. It disposes the client after every attempt, so each print
 * opens a fresh connection.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace solver.mandi.app.ui.Services
{
    public class BluetoothPrinterService
    {
        private BluetoothClient _client;
        private BluetoothAddress _printerAddress;
        /// <summary>
        /// Both values are milliseconds. The connect limit applies to each service tried, and the
        /// write limit covers the write and the flush together.
        /// </summary>
        private const int ConnectTimeoutMs = 8000;
        private const int WriteTimeoutMs = 8000;
        /// <summary>
        /// Filled by InitializePrinterAsync and read by PrintReceiptAsync, with SerialPort always
        /// first.
        /// </summary>
        private readonly List<Guid> _serviceCandidates = new();

        /// <summary>
        /// Initializes the Bluetooth printer by detecting a plausible printer among the user's paired devices.
        /// Returns true if the printer is found, else false.
        /// </summary>
        public async Task<bool> InitializePrinterAsync()
        {
            // 1) Request Bluetooth permissions
            var status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Bluetooth>();
                if (status != PermissionStatus.Granted)
                    return false;
            }

            // 2) BluetoothClient with no default or custom listener needed
            _client?.Dispose();
            _client = new BluetoothClient();
            // Cleared so that services from a previously chosen device are not mixed with the new
            // one.
            _serviceCandidates.Clear();

            // 3) Enumerate paired devices
            var paired = _client.PairedDevices?.ToList() ?? new List<BluetoothDeviceInfo>();
            if (!paired.Any())
                return false;

            BluetoothDeviceInfo bestDevice = null;
            var bestDeviceServices = new List<Guid>();
            // Starting at int.MinValue means the first device always becomes the best, even with
            // score 0. Because the comparison is strict, a tie keeps the earlier device.
            int bestScore = int.MinValue;

            foreach (var device in paired)
            {
                var serviceIds = new List<Guid>();
                try
                {
                    // Devices are queried one after another, so initialization takes longer the
                    // more devices are paired.
                    var discoveredServices = await device.GetRfcommServicesAsync(true);
                    serviceIds = discoveredServices?.Distinct().ToList() ?? new List<Guid>();
                }
                catch (Exception)
                {
                    // Some devices may deny service discovery; keep candidate from name score only.
                }

                // For example, "BT Printer" advertising only SerialPort scores 100 for "print", 25
                // for "bt", 50 for SerialPort and 1 for its service count, giving 176.
                int score = GetPrinterScore(device.DeviceName, serviceIds);
                if (score > bestScore)
                {
                    bestScore = score;
                    bestDevice = device;
                    bestDeviceServices = serviceIds;
                }
            }

            if (bestDevice is null)
                return false;

            // 4) Store the address of the found printer
            _printerAddress = bestDevice.DeviceAddress;
            // The stored list starts with SerialPort, followed by the device's own services.
            _serviceCandidates.AddRange(BuildServiceCandidates(bestDeviceServices));
            return true;
        }

        /// <summary>
        /// Sends the given string to the detected Bluetooth printer.
        /// </summary>
        public async Task<bool> PrintReceiptAsync(string dataToPrint)
        {
            if (_printerAddress == null)
                return false;

            try
            {
                // A client disposed by an earlier print cannot connect again: each print takes a new one.
                _client ??= new BluetoothClient();
                bool connected = false;
                // The first service that connects wins. A failed or timed-out service is skipped
                // silently.
                foreach (var serviceId in BuildServiceCandidates(_serviceCandidates))
                {
                    try
                    {
                        await ConnectWithTimeoutAsync(_client, _printerAddress, serviceId, ConnectTimeoutMs);
                        connected = true;
                        break;
                    }
                    catch (Exception)
                    {
                        // Retry next known RFCOMM service.
                    }
                }

                if (!connected)
                    throw new InvalidOperationException("Unable to connect to the selected Bluetooth device using known RFCOMM services.");

                using (var stream = _client.GetStream())
                {
                    // Characters outside ASCII are replaced with '?' bytes, so the printer only
                    // ever receives 7-bit text.
                    var dataBytes = System.Text.Encoding.ASCII.GetBytes(dataToPrint);

                    // One token is shared by the write and the flush, so both must finish within 8
                    // seconds in total.
                    using var writeTimeout = new System.Threading.CancellationTokenSource(WriteTimeoutMs);
                    await stream.WriteAsync(dataBytes, 0, dataBytes.Length, writeTimeout.Token);
                    await stream.FlushAsync(writeTimeout.Token);
                }

                // The client is also discarded after a successful print, so the next call creates
                // a new one.
                _client?.Dispose();
                _client = null;
                return true;
            }
            catch (Exception)
            {
                // Any failure, including running out of services or a write timeout, ends here and
                // returns false without passing the exception on.
                _client?.Dispose();
                _client = null;
                return false;
            }
        }

        private static int GetPrinterScore(string deviceName, List<Guid> serviceIds)
        {
            int score = 0;
            // Lowercasing makes the name checks case-insensitive. Note that "bt" and "pos" match
            // anywhere inside the name.
            var normalizedName = deviceName?.ToLowerInvariant() ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(normalizedName))
            {
                if (normalizedName.Contains("printer") || normalizedName.Contains("print"))
                    score += 100;
                if (normalizedName.Contains("pos") || normalizedName.Contains("bt") || normalizedName.Contains("thermal"))
                    score += 25;
            }

            if (serviceIds.Contains(BluetoothService.SerialPort))
                score += 50;

            // Prefer devices that advertise at least one valid RFCOMM service.
            score += serviceIds.Count;

            return score;
        }

        private static IEnumerable<Guid> BuildServiceCandidates(IEnumerable<Guid> discoveredServices)
        {
            // SerialPort is tried even when the device did not advertise it, so devices whose
            // service discovery failed still get one attempt.
            var candidates = new List<Guid>
            {
                BluetoothService.SerialPort
            };

            if (discoveredServices != null)
                candidates.AddRange(discoveredServices);

            // Removes duplicates so that SerialPort is not attempted twice when the device also
            // reported it.
            return candidates.Distinct();
        }

        private static async Task ConnectWithTimeoutAsync(BluetoothClient client, BluetoothAddress address, Guid serviceGuid, int timeoutMs)
        {
            var connectTask = client.ConnectAsync(address, serviceGuid);
            var timeoutTask = Task.Delay(timeoutMs);

            var completed = await Task.WhenAny(connectTask, timeoutTask);
            // When the timeout wins, the method throws without waiting for the connect attempt.
            // The caller treats this as a failed service and moves on.
            if (completed == timeoutTask)
                throw new TimeoutException($"Connection timed out for service {serviceGuid}.");

            // Awaiting the completed task rethrows any connect error, so a failed connection is
            // reported like a timeout.
            await connectTask;
        }
    }
}
