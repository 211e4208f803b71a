/*
 * Describes a boot device by its type, the element table it supports and the objects it inherits.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDDevice
	{
		BCDDeviceType DeviceType { get; }
		SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties { get; }
		List<IBCDInherited> Inherits { get; }

		IBCDDevice Clone();
	}
}
