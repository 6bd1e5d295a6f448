/*
 * Compares LanNumber strings as System.Version values, so components compare numerically and
 * "1.10" is greater than "1.9". IsGreaterThen returns false when the left LanNumber is null or
 * empty, before any parsing, while IsEqual parses both sides directly. The string overloads
 * compare against a raw version string instead of a second FirmwareVersion.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public static class FirmwareVersionExtensions
	{
		public static bool IsGreaterThen(this FirmwareVersion version1, FirmwareVersion version2)
		{
			if (string.IsNullOrEmpty(version1.LanNumber))
			{
				return false;
			}
			Version client = new Version(version1.LanNumber);
			Version newest = new Version(version2.LanNumber);
			return client.CompareTo(newest) > 0;
		}

		public static bool IsGreaterThen(this FirmwareVersion version1, string version2)
		{
			if (string.IsNullOrEmpty(version1.LanNumber))
			{
				return false;
			}
			Version client = new Version(version1.LanNumber);
			Version server = new Version(version2);
			return client.CompareTo(server) > 0;
		}

		public static bool IsEqual(this FirmwareVersion version1, FirmwareVersion version2)
		{
			Version client = new Version(version1.LanNumber);
			Version newest = new Version(version2.LanNumber);
			return client.CompareTo(newest) == 0;
		}

		public static bool IsEqual(this FirmwareVersion version1, string version2)
		{
			Version client = new Version(version1.LanNumber);
			Version server = new Version(version2);
			return client.CompareTo(server) == 0;
		}
	}
}
