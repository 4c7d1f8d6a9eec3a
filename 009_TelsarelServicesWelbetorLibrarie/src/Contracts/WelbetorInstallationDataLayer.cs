/*
 * Declares a single abstract read of the installation manifest schema for a subclass to supply.
 */
using Telsarel.Services.Welbetor.Libraries.Entities;

namespace Telsarel.Services.Welbetor.Libraries.Contracts
{
	public abstract class WelbetorInstallationDataLayer
	{
		public abstract InstallationManifestSchema GetInstallationManifestSchema();
	}
}
