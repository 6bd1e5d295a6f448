/*
 * Holds the firmware versions listed for one product and picks the newest one and its download
 * URL. NewestVersion, ServerFirmwareVersion and GetDownloadUrl all branch on SoftwarePartNumber.
 * For one fixed part number they compare the dotted LanNumber strings. For every other part number
 * they use the integer BleNumber. The URL joins FolderPath, cut from the constructor's url, with
 * the part number and the chosen version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public class FirmwareInfos
	{
		public FirmwareInfos(string url)
		{
			Versions = new List<FirmwareVersion>();
			// Keeps everything before the last '/', so "a/b/list.xml" gives "a/b". A url with no
			// '/' makes Substring throw.
			FolderPath = url.Substring(0, url.LastIndexOf('/'));
		}

		public string ProductName { get; set; }

		public string SoftwarePartNumber { get; set; }

		public List<FirmwareVersion> Versions { get; }

		public string FolderPath { get; }

		public FirmwareVersion NewestVersion
		{ 
			get
			{
				if( Versions!=null && Versions.Count>0)
				{					
					if (this.SoftwarePartNumber.Equals("780701937")){
						FirmwareVersion ToReturn = null;
							// Keeps the first item unless a later one's LanNumber compares
							// greater, so of two equal versions the earlier one stays.
							foreach ( var item in Versions){
						  	if ( ToReturn == null){
						    ToReturn = item;
						  	}else if( item.IsGreaterThen( ToReturn)){
						     ToReturn = item;
						   }
						}
						return ToReturn;
					}else{
						// OrderBy is a stable sort, so among equal BleNumbers the one added last
						// is returned.
						return Versions.OrderBy(x => x.BleNumber).Last();
					}
				}
				return null;
			}
		}

		public string ServerFirmwareVersion
		{
			get
			{
				if (Versions!=null && Versions.Count>0)
				{
					if (this.SoftwarePartNumber.Equals("780701937")){
						FirmwareVersion ToReturn = null;
							foreach ( var item in Versions){
						  	if ( ToReturn == null){
						    ToReturn = item;
						  	}else if( item.IsGreaterThen( ToReturn)){
						     ToReturn = item;
						   }
						}
						return ToReturn.LanNumber;
					}else{
						return Versions.Max(x => x.BleNumber).ToString();
					}
				}
				return "-1";
			}
		}

		public int ServerReleaseVersion
		{
			get
			{
				if (Versions != null && Versions.Count > 0)
				{					
					return Versions.Max(x => x.ReleaseVersion);
				}
				return -1;
			}
		}

		public string GetDownloadUrl(FirmwareVersion version = null)
		{
			if (version == null) 
			{
				version = NewestVersion;
			}
			
			string ToReturn = "";
			if (this.SoftwarePartNumber.Equals("780701937")){
				ToReturn = GetFileBasePath(version) + "_" + version.LanNumber + ".zip";
			}else{
				ToReturn = $"{GetFileBasePath(version)}_{version.BleNumber}_eeprom.zip";
			}

			return ToReturn;
		}

		private string GetFileBasePath(FirmwareVersion version)
		{
			
			if(version == null)
				return null;

			return Path.Combine(FolderPath, SoftwarePartNumber ?? "");
		}

		public void AddVersion(FirmwareVersion version)
		{
			Versions.Add(version);
		}
	}
}
