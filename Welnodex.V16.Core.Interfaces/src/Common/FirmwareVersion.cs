/*
 * Parses a firmware number. With a dot, as in "3.12", BleNumber becomes 3 and LanNumber keeps
 * "3.12". Without a dot, the whole string becomes BleNumber and LanNumber stays null.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public class FirmwareVersion
	{
		public FirmwareVersion(string bleNumber, int release, string eeprom)
		{
			if(bleNumber.Contains("."))
			{
				string[] ble =  bleNumber.Split('.');
				BleNumber = Convert.ToInt32(ble[0]);
				LanNumber = bleNumber;
			}
			else
			{
				BleNumber = Convert.ToInt32(bleNumber);
			}
			ReleaseVersion = release;
			EepromVersinon = eeprom;
		}

		public int BleNumber { get; }

		public string LanNumber { get; }

		public int ReleaseVersion { get; }

		public string EepromVersinon { get; }
	}
}
