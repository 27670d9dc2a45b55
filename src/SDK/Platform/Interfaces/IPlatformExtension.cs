/*
 * What the platform holds for each paired device: the device, a refresh of what the host is shown,
 * and an end.
 */
using System;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
	public interface IPlatformExtension : IDisposable
	{
		SOLNOTECBaseDevice Device { get; }

		void update();
	}
}
