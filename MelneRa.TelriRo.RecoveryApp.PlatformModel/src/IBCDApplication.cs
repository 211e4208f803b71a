/*
 * Contract for one boot application entry that observers can subscribe to for change
 * notifications.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDApplication : IObservable<IBCDApplication>
	{
		// Properties
		BCDApplicationImageType ImageType { get; }
		BCDApplicationType ApplicationType { get; }
		string Device { get; }
		string Path { get; }
		/// <summary>
		/// Keyed by a uint code and kept in ascending key order by SortedList; each value pairs a
		/// string with an element format.
		/// </summary>
		SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties { get; }
		List<IBCDInherited> Inherits { get; }

		// Methods
		IBCDApplication Clone();
	}
}
