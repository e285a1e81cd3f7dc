/*
 * Checks whether the running device or a player id is one of a fixed set of test entries, matching
 * the platform's unique id (and, on Windows, the machine GUID) against a built-in list.
 */
using System.Collections.Generic;
using System.Linq;
using Platforms;
using UnityEngine;
using Utils;

namespace Tools
{
	public static class TestTool
	{
		private static readonly List<Pair<string, bool>> StoredDevices = new()
		{
			new Pair<string, bool>("1518240823", true),
			new Pair<string, bool>("1517940823", true),
			new Pair<string, bool>("2954848866", true),
			new Pair<string, bool>("C02TQB61HV29", true),
			new Pair<string, bool>("43e8e7aa-e922-4dcc-a897-ceac264b6019", true)
		};
		
		public static bool IsTestDevice()
		{
			// Get the device unique identifier
			string deviceId = PlatformDependant.Get().UniqueId;
			// Off Windows machineGuid stays null and never matches, so only deviceId counts; the
			// matching pair's flag is returned, and no match yields false.
			string machineGuid = PlatformTool.IsWindows 
				? PlatformDependant.Get().MachineGuid : null;

			// Retrieve status from StoredDevices, default to false if not found
			return StoredDevices.Where(pair => pair.first.Equals(deviceId) || pair.first.Equals(machineGuid))
				.Select(pair => pair.second).FirstOrDefault();
		}

		public static bool IsTestPlayerId(string playerId)
		{
			// Comparison is exact and case-sensitive; a null playerId throws instead of returning
			// false.
			return playerId.Equals("testplayer2") || playerId.Equals("testplayer3");
		}
	}
}
