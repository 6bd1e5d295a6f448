// Part of the timer device stand-in (SimulatedTimer.cs): the firmware update service (1530) of a simulated timer and
// its bootloader. A write of "start" (0x01) to the running timer's control point (1531) puts it in bootloader mode:
// it drops the connection and advertises as "TimerUpdate" with its own id (the timer's id with the last byte
// inverted), offering only the update service ("InBootloader": true in the file, which a file may also give from
// the start). There its version characteristic (1534, empty while running) reads its bootloader version "0.8", it
// is told the image size (start, then 12 bytes on the packet characteristic 1532: three sizes, the third the
// application's), takes the init packet (0x02, then the size as 4 bytes) and the image (0x03, then
// packets), notifying on the control point the bytes received every n packets (0x08 n) and the answer to each step
// (0x10, step, 1 for success, 6 for failure). Validate (0x04) checks that the told size came and that the image's
// first line is a version "major.minor.patch"; activate (0x05) writes that version into 0011, leaves bootloader
// mode and drops the connection. The mode and the version are written back to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Plugin.BLE
{
    public partial class SimulatedTimer
    {
        private const string BOOTLOADER_NAME = "TimerUpdate";
        private const string DFU_PREFIX = "15";
        private const string DFU_POSTFIX = "-1212-efde-1523-785feabcd123";
        private const string DFU_SERVICE = "1530";
        private const string CONTROL_POINT = "1531";
        private const string PACKET = "1532";
        private const string DFU_VERSION = "1534";
        private const string BOOTLOADER_VERSION = "0.8";
        private const string VERSION = "0011";

        private readonly Guid _id;
        private readonly List<byte> _image = new List<byte>();
        private byte _operation;
        private int _size;
        private int _packets;
        private int _receiptInterval;

        private bool InBootloader => (bool?)_node["InBootloader"] == true;

        private Guid BootloaderId
        {
            get
            {
                var bytes = _id.ToByteArray();
                bytes[15] ^= 0xFF;
                return new Guid(bytes);
            }
        }

        private IEnumerable<string> ServiceCodes => InBootloader
            ? new[] { DFU_SERVICE }
            : ((JsonArray)_node["Services"]).Select(x => (string)x).Append(DFU_SERVICE);

        /// <summary>
        /// Takes a write to the update service; false for any other characteristic.
        /// </summary>
        private bool WriteDfu(string code, byte[] data)
        {
            if (code == CONTROL_POINT && !InBootloader)
            {
                if (data.FirstOrDefault() == 0x01)
                {
                    SwitchMode(true);
                }
            }
            else if (code == CONTROL_POINT)
            {
                _operation = data[0];
                switch (_operation)
                {
                    case 0x03:
                        _image.Clear();
                        _packets = 0;
                        break;
                    case 0x04:
                        Answer(0x04, _image.Count == _size && NewVersion() != null);
                        break;
                    case 0x05:
                        var version = Read(VERSION).Concat(new byte[3]).ToArray();
                        NewVersion()?.CopyTo(version, 0);
                        Gatt[VERSION] = Convert.ToHexString(version, 0, Math.Max(3, Read(VERSION).Length));
                        SwitchMode(false);
                        break;
                    case 0x08:
                        _receiptInterval = BitConverter.ToUInt16(data, 1);
                        break;
                }
            }
            else if (code == PACKET)
            {
                switch (_operation)
                {
                    case 0x01:
                        _size = data.Length >= 12 ? BitConverter.ToInt32(data, 8) : 0;
                        Answer(0x01, _size > 0);
                        break;
                    case 0x02:
                        Answer(0x02, data.Length >= 4 && BitConverter.ToInt32(data, 0) == _size);
                        break;
                    case 0x03:
                        _image.AddRange(data);
                        _packets++;
                        if (_image.Count >= _size)
                        {
                            Answer(0x03, _image.Count == _size);
                        }
                        else if (_receiptInterval > 0 && _packets % _receiptInterval == 0)
                        {
                            Notify(new byte[] { 0x11 }.Concat(BitConverter.GetBytes(_image.Count)).ToArray());
                        }

                        break;
                }
            }

            return code.StartsWith(DFU_PREFIX);
        }

        /// <summary>
        /// The version bytes of the image's first line, null when it is none.
        /// </summary>
        private byte[] NewVersion()
        {
            var parts = Encoding.ASCII.GetString(_image.ToArray()).Split('\n')[0].Trim().Split('.');
            return parts.Length == 3 && parts.All(x => byte.TryParse(x, out _)) ? parts.Select(byte.Parse).ToArray() : null;
        }

        private void Answer(byte operation, bool success)
        {
            Notify(new byte[] { 0x10, operation, (byte)(success ? 0x01 : 0x06) });
        }

        private void Notify(byte[] value)
        {
            ((SimulatedCharacteristic)Characteristic(CONTROL_POINT)).Notify(value);
        }

        /// <summary>
        /// Drops the connection, then enters or leaves bootloader mode, and writes the file.
        /// </summary>
        private void SwitchMode(bool bootloader)
        {
            _adapter.DisconnectDeviceAsync(this);
            lock (_root)
            {
                if (bootloader)
                {
                    _node["InBootloader"] = true;
                }
                else
                {
                    _node.Remove("InBootloader");
                }

                File.WriteAllText(_file, _root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
