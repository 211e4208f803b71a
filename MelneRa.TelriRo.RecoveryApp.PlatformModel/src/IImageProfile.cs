/*
 * Observable named profile within an image store that lists the protected machines it covers.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageProfile : IObservable<IImageProfile>
	{
		// Properties
		IImageStore ImageStore { get; }
		string Name { get; }
		List<IProtectedMachine> ProtectedMachines { get; }
	}
}
