/*
 * Node in an inheritance chain that lists what it inherits and can clone itself.
 */
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDInherited
	{
		// Properties
		List<IBCDInherited> Inherits { get; }

		// Methods
		IBCDInherited Clone();
	}
}
