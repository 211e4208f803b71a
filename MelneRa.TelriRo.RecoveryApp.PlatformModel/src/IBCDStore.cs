/*
 * Observable boot configuration store tied to a machine and a file path, with calls to list, add
 * and remove applications, find references, and clone.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDStore : IObservable<IBCDStore>
	{
		// Properties
		IMachine Machine { get; }
		string FilePath { get; }
		IBCDBootManagerApplication BootManager { get; }

		// Methods
		IBCDApplication[] GetApplications();
		IBCDApplication[] GetOSLoaders();
		IBCDApplication[] GetOSLoadersOtherThanRecovery();
		void AddApplication(IBCDApplication bcdApplication);
		void RemoveApplication(IBCDApplication bcdApplication);
		/// <summary>
		/// Results are written into the caller's list, and the method returns nothing, so the
		/// caller must create the list.
		/// </summary>
		void FindAllReferencesTo(IBCDApplication application, List<IBCDElement> references);

		IBCDStore Clone();
	}
}
