/*
 * Observable image store rooted at a path and holding profiles. RerootPath receives both the old
 * and the new root.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageStore : IObservable<IImageStore>
	{
		// Properties
		string RootPath { get; }
		List<IImageProfile> Profiles { get; }

		// Methods
		void RerootPath(string oldRoot, string newRoot);
	}
}
