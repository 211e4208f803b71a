/*
 * Exposes the boot manager's current, default and resume applications and its boot sequence, which
 * SetBootSequence replaces from a list of application ids.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDBootManagerApplication
	{
		// Properties
		IBCDApplication Current { get; }
		IBCDApplication Default { get; }
		IBCDApplication Resume { get; }
		IBCDApplication[] BootSequence { get; }

		// Methods
		void SetBootSequence(List<Guid> applicationIds);
	}
}
