/*
 * Declares the runtime calls the installer makes on top of the base IRuntimeApi contract. These
 * calls look up installations, business entity summaries and component profiles, and fetch signing
 * keys, an AWS API key and file signatures. They also report task status and agent version back.
 */
using System.Collections.Generic;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Installer
{
  public interface ICoreRuntimeApi : Libraries.Contracts.IRuntimeApi
  {
    // Installations
    Libraries.Entities.Installation GetInstallation(string verificationId);
    /// <summary>
    /// An installation can be looked up by a verification id alone, or by business entity id
    /// together with installation id.
    /// </summary>
    Libraries.Entities.Installation GetInstallation(int businessEntityId, int installationId);

    // Business Entities
    BusinessEntitySummary GetBusinessEntitySummary(int businessEntityId);

    // Profiles
    Libraries.Entities.ComponentProfile GetComponentProfile(int businessEntityId, int profileId);

    // Signing Keys
    Libraries.Entities.SigningKey GetMasterKey();
    List<Libraries.Entities.SigningKey> GetSigningKeys();
    string GetAwsApiKey();
    /// <summary>
    /// Returns a signature string for a file hash the caller has already computed.
    /// </summary>
    string GetFileSignature(string fileHash);

    // Tasks
    Libraries.Entities.Task UpdateTaskStatus(int businessEntityId, System.Guid machinePermanentId, int taskId, TaskStatus taskStatus,
      string resultMessage, string resultDetails);

    // Machines
    Libraries.Entities.Machine UpdateAgentVersion(int businessEntityId, System.Guid machinePermanentId, string agentVersion);
  }
}
