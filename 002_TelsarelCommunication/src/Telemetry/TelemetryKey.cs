/*
 * Maps a fixed set of string telemetry keys to numeric codes through one shared lookup table.
 * Public string constants supply the names, and a static constructor fills the Keys dictionary
 * once, pairing each constant with a Key built from that same string and a number. Name and Value
 * look a string up in that dictionary and return the stored Key's Name or Value. They fall back to
 * an empty string or zero when the string is absent. No setup call is needed, because the runtime
 * runs the static constructor before Keys, Name or Value is first used.
 */
using System;
using System.Collections.Generic;

namespace Telsarel.Communication.Telemetry
{
	/// <summary>
	/// Static class, so it has no instances. All state lives in the Keys dictionary, which every
	/// caller in the process shares.
	/// </summary>
	public static class TelemetryKey
	{
		/// <summary>
		/// Indexed by the constant strings below, each mapping to a Key holding that string and its
		/// code. The field is public and not readonly, so other code can add entries or swap the
		/// whole dictionary, and Name and Value see any such change. The dictionary uses the
		/// default string comparer, which is ordinal and case-sensitive, so "alert" does not find
		/// the "Alert" entry.
		/// </summary>
		public static Dictionary<String, Key> Keys = new Dictionary<String, Key>();

		/// <summary>
		/// The constants are compile-time values. Reading one, such as TelemetryKey.tkAlert, does
		/// not trigger the static constructor; only touching Keys, Name or Value does. Each
		/// constant must appear once in the static constructor, or Name and Value fall back to
		/// their defaults for it.
		/// </summary>
		public const String tkAlert = "Alert";
		public const String tkAuthorization = "Authorization";
		public const String tkSwitchAuth = "SwitchAuth";
		public const String tkSwitchAuthTimeout = "SwitchAuthTimeout";
		public const String tkSwitchAuthFailure = "SwitchAuthFailure";
		public const String tkHeartbeat = "Heartbeat";
		public const String tkFreeSpace = "FreeSpace";
		public const String tkDelayedBatch = "DelayedBatch";
		public const String tkError = "Error";
		public const String tkSQLError = "SQLError";
		public const String tkWarning = "Warning";
		public const String tkDecryptionFailure = "DecryptionFailure";
		public const String tkBackupComplete = "BackupComplete";
		public const String tkDatabaseOffline = "DatabaseOffline";
		public const String tkPostTranFailed = "PostTranFailed";
		public const String tkBatchMismatch = "BatchMismatch";
		public const String tkActivationOffline = "ActivationOffline";
		public const String tkActivationDenied = "ActivationDenied";
		public const String tkPartialAuthNotSupported = "PartialAuthNotSupported";
		public const String tkAuthAmountIsZero = "AuthAmountIsZero";
		public const String tkTimeoutOverflow = "TimeoutOverflow";
		public const String tkModTrailOverflow = "ModTrailOverflow";
		public const String tkExternalAlert = "ExternalAlert";
		/// <summary>
		/// Every string here is the text the dictionary is indexed by, so renaming a constant's
		/// value changes the key that callers must pass.
		/// </summary>
		public const String tkRealHash = "RealHash";
		public const String tkBackupFailed = "BackupFailed";
		public const String tkBackupShrinkNeeded = "BackupShrinkNeeded";
		public const String tkTSPruneComplete = "TSPruneComplete";
		public const String tkApiError = "ApiError";
		public const String tkImportTimeout = "ImportTimeout";
		public const String tkBatchSubmitted = "BatchSubmitted";
		public const String tkReversalFailure = "ReversalFailure";
		public const String tkReversalTimeout = "ReversalTimeout";
		public const String tkSuspendedBatch = "SuspendedBatch";
		public const String tkPruneNewComplete = "PruneNewComplete";
		public const String tkPruneComplete = "PruneComplete";
		public const String tkBuild = "Build";
		public const String tkDownload = "Download";
		public const String tkRejectedMail = "RejectedMail";
		public const String tkServiceUnavailable = "ServiceUnavailable";
		public const String tkFSPruneComplete = "FSPruneComplete";
		public const String tkOldTxPruneComplete = "OldTxPruneComplete";
		public const String tkHubBatchWritten = "HubBatchWritten";
		public const String tkHubBatchImported = "HubBatchImported";
		public const String tkHubTermDownloaded = "HubTermDownloaded";
		public const String tkBinTableDownloaded = "BinTableDownloaded";
		public const String tkUTGConfig = "UTGConfig";
		public const String tkActiveSession = "ActiveSession";
		public const String tkArchiveMoveComplete = "ArchiveMoveComplete";
		public const String tkLiveMoveComplete = "LiveMoveComplete";
		public const String tkLargeTransactionReport = "LargeTransactionReport";
		public const String tkLargeLiabilityReport = "LargeLiabilityReport";
		public const String tkHSAFSAAuthorization = "HSAFSAAuthorization";
		public const String tkBackupDownloadSuccess = "BackupDownloadSuccess";
		public const String tkBackupDownloadFailure = "BackupDownloadFailure";
		public const String tkBackupUsageUpdated = "BackupUsageUpdated";
		public const String tkCircuitTiming = "CircuitTiming";
		public const String tkSwitchCantConnect = "SwitchCantConnect";
		public const String tkSwitchProcessorIsDown = "SwitchProcessorIsDown";
		public const String tkExpressPhantomConnect = "ExpressPhantomConnect";
		public const String tkExpressMalformedRequest = "ExpressMalformedRequest";
		public const String tkConstraintViolation = "ConstraintViolation";
		public const String tkLoopDetected = "LoopDetected";
		public const String tkEMVTerminalDownloaded = "EMVTerminalDownloaded";
		public const String tkActivationAllowed = "ActivationAllowed";
		public const String tkProxy = "Proxy";
		public const String tkIYCCharges = "IYCCharges";
		public const String tkPBillingComplete = "PBillingComplete";
		/// <summary>
		/// The constant name and its string differ here: the entry is stored under "Configuration",
		/// so Name("Config") returns an empty string while Name(tkConfig) finds it.
		/// </summary>
		public const String tkConfig = "Configuration";
		public const String tkEngine = "Engine";
		public const String tkSwitch = "Switch";
		public const String tkInxAgent = "InxAgent";
		public const String tkFreeSpaceMonitor = "FreeSpaceMonitor";
		public const String tkAlliance = "Alliance";
		public const String tkAmericanExpress = "AmericanExpress";
		public const String tkBackupCommando = "BackupCommando";
		public const String tkWormhole = "Wormhole";
		public const String tkBAMS = "BAMS";
		public const String tkProxyCommando = "ProxyCommando";
		public const String tkHiveMind = "HiveMind";
		public const String tkUpdateServer = "UpdateServer";
		public const String tkKeyPageServer = "KeyPageServer";
		public const String tkJDATestAgent = "JDATestAgent";
		public const String tkInstallServer = "InstallServer";
		public const String tkIntercept = "Intercept";
		public const String tkLidCommando = "LidCommando";
		public const String tkLoggingAgent = "LoggingAgent";
		public const String tkNetAgent = "NetAgent";
		public const String tkTranz = "Tranz";
		public const String tkExpress = "Express";
		public const String tkAxSwitch = "AxSwitch";
		public const String tkHercules = "Hercules";
		public const String tkFranchise = "Franchise";
		public const String tkConnectionCommando = "ConnectionCommando";
		public const String tkFCommand = "FCommand";
		public const String tkClusterBomb = "ClusterBomb";
		public const String tkHobbit = "Hobbit";
		public const String tkBatchesAgent = "BatchesAgent";
		public const String tkBankofAmerica = "BankofAmerica";
		public const String tkSawmill = "Sawmill";
		public const String tkSpinner = "Spinner";
		public const String tkDetailServer = "DetailServer";
		public const String tkCloseCommando = "CloseCommando";
		public const String tkPosse = "Posse";
		public const String tkThirteen = "Thirteen";
		public const String tkNetCommando = "NetCommando";
		public const String tkSessionCommando = "SessionCommando";
		public const String tkPBillingAgent = "PBillingAgent";
		public const String tkIYCChargeAgent = "IYCChargeAgent";
		public const String tkCopyCommando = "CopyCommando";
		public const String tkDavid = "David";
		public const String tkDecryptCommando = "DecryptCommando";
		public const String tkHeartland = "Heartland";
		public const String tkKeyPageClient = "KeyPageClient";
		public const String tkSQLServer = "SQLServer";
		/// <summary>
		/// The string contains parentheses and differs from the constant name; lookups must use
		/// this exact text.
		/// </summary>
		public const String tkInternalExpress = "Express(Internal)";
		public const String tkUTG = "UTG";
		public const String tkMoneris2 = "Moneris2";
		public const String tkChasePaymentech = "ChasePaymentech";
		public const String tki4Proxy = "i4Proxy";
		public const String tkGECapital = "GECapital";
		public const String tkReportCommando = "ReportCommando";
		public const String tkOAuthCopyAgent = "OAuthCopyAgent";
		public const String tkPuppeteer = "Puppeteer";
		public const String tkMaestro = "Maestro";
		public const String tkRapidConnect = "RapidConnect";
		public const String tkCapitalOne = "CapitalOne";
		public const String tkRCommand = "RCommand";
		public const String tkECommand = "ECommand";
		public const String tkCradle = "Cradle";
		public const String tkClusterBomb2 = "ClusterBomb2";
		public const String tkSwitch2 = "Switch2";
		public const String tkGlobalPayment = "GlobalPayment";
		public const String tkInternalPayment = "InternalPayment";
		public const String tkInternalSecurity = "InternalSecurity";
		public const String tkInternalSSO = "InternalSSO";
		public const String tkInternalVT4 = "InternalVT4";
		public const String tkInternalUserDas = "InternalUserDas";
		public const String tkInternalVT4Das = "InternalVT4Das";
		/// <summary>
		/// The string begins with a digit and does not match the constant name, so callers should
		/// pass tkFortress rather than retyping the text.
		/// </summary>
		public const String tkFortress = "4tressWeb";
		public const String tkVT4Web = "VT4Web";
		public const String tkExternalAccount = "ExternalAccount";
		public const String tkExternalVT4 = "ExternalVT4";
		public const String tkExternalPayment = "ExternalPayment";
		public const String tkExternalSSO = "ExternalSSO";
		public const String tkMachine = "Machine";
		public const String tkDataCenter = "DataCenter";
		/// <summary>
		/// Like every other constant, this one gets its own dictionary entry, with code 998 in the
		/// static constructor.
		/// </summary>
		public const String tkNotUsed = "NotUsed";
		/// <summary>
		/// This name and its code 999 are the highest in the table; the constructor's final Add
		/// uses them.
		/// </summary>
		public const String tkEndOfList = "EndOfList";

		/// <summary>
		/// Runs once per application domain, before the first use of Keys, Name or Value, and the
		/// runtime serializes that run across threads. Dictionary.Add throws ArgumentException on a
		/// repeated name. If that happened here, the type initializer would fail and every later
		/// use of the class would throw TypeInitializationException. Only names are checked for
		/// repeats; nothing stops two entries sharing a numeric code.
		/// </summary>
		static TelemetryKey()
		{
			// Alert is inserted first but gets 99, outside the 0 to 66 run that follows. Insertion
			// order therefore says nothing about code order.
			Keys.Add(tkAlert, new Key(tkAlert, 99));
			// Integer literals with a leading zero such as 00 and 08 are plain decimal in C#, so
			// this entry stores 0 and the ones below store 1 through 9.
			Keys.Add(tkAuthorization, new Key(tkAuthorization, 00));
			Keys.Add(tkSwitchAuth, new Key(tkSwitchAuth, 01));
			Keys.Add(tkSwitchAuthTimeout, new Key(tkSwitchAuthTimeout, 02));
			Keys.Add(tkSwitchAuthFailure, new Key(tkSwitchAuthFailure, 03));
			Keys.Add(tkHeartbeat, new Key(tkHeartbeat, 04));
			Keys.Add(tkFreeSpace, new Key(tkFreeSpace, 05));
			Keys.Add(tkDelayedBatch, new Key(tkDelayedBatch, 06));
			Keys.Add(tkError, new Key(tkError, 07));
			// 08 is decimal eight; C# has no octal literals, so the leading zero changes nothing.
			Keys.Add(tkSQLError, new Key(tkSQLError, 08));
			Keys.Add(tkWarning, new Key(tkWarning, 09));
			Keys.Add(tkDecryptionFailure, new Key(tkDecryptionFailure, 10));
			Keys.Add(tkBackupComplete, new Key(tkBackupComplete, 11));
			Keys.Add(tkDatabaseOffline, new Key(tkDatabaseOffline, 12));
			Keys.Add(tkPostTranFailed, new Key(tkPostTranFailed, 13));
			Keys.Add(tkBatchMismatch, new Key(tkBatchMismatch, 14));
			Keys.Add(tkActivationOffline, new Key(tkActivationOffline, 15));
			Keys.Add(tkActivationDenied, new Key(tkActivationDenied, 16));
			Keys.Add(tkPartialAuthNotSupported, new Key(tkPartialAuthNotSupported, 17));
			Keys.Add(tkAuthAmountIsZero, new Key(tkAuthAmountIsZero, 18));
			Keys.Add(tkTimeoutOverflow, new Key(tkTimeoutOverflow, 19));
			Keys.Add(tkModTrailOverflow, new Key(tkModTrailOverflow, 20));
			Keys.Add(tkExternalAlert, new Key(tkExternalAlert, 21));
			Keys.Add(tkRealHash, new Key(tkRealHash, 22));
			Keys.Add(tkBackupFailed, new Key(tkBackupFailed, 23));
			Keys.Add(tkBackupShrinkNeeded, new Key(tkBackupShrinkNeeded, 24));
			Keys.Add(tkTSPruneComplete, new Key(tkTSPruneComplete, 25));
			Keys.Add(tkApiError, new Key(tkApiError, 26));
			Keys.Add(tkImportTimeout, new Key(tkImportTimeout, 27));
			Keys.Add(tkBatchSubmitted, new Key(tkBatchSubmitted, 28));
			Keys.Add(tkReversalFailure, new Key(tkReversalFailure, 29));
			Keys.Add(tkReversalTimeout, new Key(tkReversalTimeout, 30));
			Keys.Add(tkSuspendedBatch, new Key(tkSuspendedBatch, 31));
			Keys.Add(tkPruneNewComplete, new Key(tkPruneNewComplete, 32));
			Keys.Add(tkPruneComplete, new Key(tkPruneComplete, 33));
			Keys.Add(tkBuild, new Key(tkBuild, 34));
			Keys.Add(tkDownload, new Key(tkDownload, 35));
			Keys.Add(tkRejectedMail, new Key(tkRejectedMail, 36));
			Keys.Add(tkServiceUnavailable, new Key(tkServiceUnavailable, 37));
			Keys.Add(tkFSPruneComplete, new Key(tkFSPruneComplete, 38));
			Keys.Add(tkOldTxPruneComplete, new Key(tkOldTxPruneComplete, 39));
			Keys.Add(tkHubBatchWritten, new Key(tkHubBatchWritten, 40));
			Keys.Add(tkHubBatchImported, new Key(tkHubBatchImported, 41));
			Keys.Add(tkHubTermDownloaded, new Key(tkHubTermDownloaded, 42));
			Keys.Add(tkBinTableDownloaded, new Key(tkBinTableDownloaded, 43));
			Keys.Add(tkUTGConfig, new Key(tkUTGConfig, 44));
			Keys.Add(tkActiveSession, new Key(tkActiveSession, 45));
			Keys.Add(tkArchiveMoveComplete, new Key(tkArchiveMoveComplete, 46));
			Keys.Add(tkLiveMoveComplete, new Key(tkLiveMoveComplete, 47));
			Keys.Add(tkLargeTransactionReport, new Key(tkLargeTransactionReport, 48));
			Keys.Add(tkLargeLiabilityReport, new Key(tkLargeLiabilityReport, 49));
			Keys.Add(tkHSAFSAAuthorization, new Key(tkHSAFSAAuthorization, 50));
			Keys.Add(tkBackupDownloadSuccess, new Key(tkBackupDownloadSuccess, 51));
			Keys.Add(tkBackupDownloadFailure, new Key(tkBackupDownloadFailure, 52));
			Keys.Add(tkBackupUsageUpdated, new Key(tkBackupUsageUpdated, 53));
			Keys.Add(tkCircuitTiming, new Key(tkCircuitTiming, 54));
			Keys.Add(tkSwitchCantConnect, new Key(tkSwitchCantConnect, 55));
			Keys.Add(tkSwitchProcessorIsDown, new Key(tkSwitchProcessorIsDown, 56));
			Keys.Add(tkExpressPhantomConnect, new Key(tkExpressPhantomConnect, 57));
			Keys.Add(tkExpressMalformedRequest, new Key(tkExpressMalformedRequest, 58));
			Keys.Add(tkConstraintViolation, new Key(tkConstraintViolation, 59));
			Keys.Add(tkLoopDetected, new Key(tkLoopDetected, 60));
			Keys.Add(tkEMVTerminalDownloaded, new Key(tkEMVTerminalDownloaded, 61));
			Keys.Add(tkActivationAllowed, new Key(tkActivationAllowed, 62));
			Keys.Add(tkProxy, new Key(tkProxy, 63));
			Keys.Add(tkIYCCharges, new Key(tkIYCCharges, 64));
			Keys.Add(tkPBillingComplete, new Key(tkPBillingComplete, 65));
			// Ends the event-style block numbered 0 through 66; the next block starts at 101.
			Keys.Add(tkConfig, new Key(tkConfig, 66));
			// Codes from 101 to 165 follow; the names in this block differ in style from the event
			// names above.
			Keys.Add(tkEngine, new Key(tkEngine, 101));
			Keys.Add(tkSwitch, new Key(tkSwitch, 102));
			Keys.Add(tkInxAgent, new Key(tkInxAgent, 103));
			Keys.Add(tkFreeSpaceMonitor, new Key(tkFreeSpaceMonitor, 104));
			Keys.Add(tkAlliance, new Key(tkAlliance, 105));
			Keys.Add(tkAmericanExpress, new Key(tkAmericanExpress, 106));
			Keys.Add(tkBackupCommando, new Key(tkBackupCommando, 107));
			Keys.Add(tkWormhole, new Key(tkWormhole, 108));
			Keys.Add(tkBAMS, new Key(tkBAMS, 109));
			Keys.Add(tkProxyCommando, new Key(tkProxyCommando, 110));
			Keys.Add(tkHiveMind, new Key(tkHiveMind, 111));
			Keys.Add(tkUpdateServer, new Key(tkUpdateServer, 112));
			Keys.Add(tkKeyPageServer, new Key(tkKeyPageServer, 113));
			Keys.Add(tkJDATestAgent, new Key(tkJDATestAgent, 114));
			Keys.Add(tkInstallServer, new Key(tkInstallServer, 115));
			Keys.Add(tkIntercept, new Key(tkIntercept, 116));
			Keys.Add(tkLidCommando, new Key(tkLidCommando, 117));
			Keys.Add(tkLoggingAgent, new Key(tkLoggingAgent, 118));
			Keys.Add(tkNetAgent, new Key(tkNetAgent, 119));
			Keys.Add(tkTranz, new Key(tkTranz, 120));
			Keys.Add(tkExpress, new Key(tkExpress, 121));
			Keys.Add(tkAxSwitch, new Key(tkAxSwitch, 122));
			Keys.Add(tkHercules, new Key(tkHercules, 123));
			Keys.Add(tkFranchise, new Key(tkFranchise, 124));
			Keys.Add(tkConnectionCommando, new Key(tkConnectionCommando, 125));
			Keys.Add(tkFCommand, new Key(tkFCommand, 126));
			Keys.Add(tkClusterBomb, new Key(tkClusterBomb, 127));
			Keys.Add(tkHobbit, new Key(tkHobbit, 128));
			Keys.Add(tkBatchesAgent, new Key(tkBatchesAgent, 129));
			Keys.Add(tkBankofAmerica, new Key(tkBankofAmerica, 130));
			Keys.Add(tkSawmill, new Key(tkSawmill, 131));
			Keys.Add(tkSpinner, new Key(tkSpinner, 132));
			Keys.Add(tkDetailServer, new Key(tkDetailServer, 133));
			Keys.Add(tkCloseCommando, new Key(tkCloseCommando, 134));
			Keys.Add(tkPosse, new Key(tkPosse, 135));
			Keys.Add(tkThirteen, new Key(tkThirteen, 136));
			Keys.Add(tkNetCommando, new Key(tkNetCommando, 137));
			Keys.Add(tkSessionCommando, new Key(tkSessionCommando, 138));
			Keys.Add(tkPBillingAgent, new Key(tkPBillingAgent, 139));
			Keys.Add(tkIYCChargeAgent, new Key(tkIYCChargeAgent, 140));
			Keys.Add(tkCopyCommando, new Key(tkCopyCommando, 141));
			// The code jumps from 141 to 143 here, so 142 has no entry and Value never returns it
			// for a listed name.
			Keys.Add(tkDavid, new Key(tkDavid, 143));
			Keys.Add(tkDecryptCommando, new Key(tkDecryptCommando, 144));
			Keys.Add(tkHeartland, new Key(tkHeartland, 145));
			Keys.Add(tkKeyPageClient, new Key(tkKeyPageClient, 146));
			Keys.Add(tkSQLServer, new Key(tkSQLServer, 147));
			Keys.Add(tkInternalExpress, new Key(tkInternalExpress, 148));
			Keys.Add(tkUTG, new Key(tkUTG, 149));
			Keys.Add(tkMoneris2, new Key(tkMoneris2, 150));
			Keys.Add(tkChasePaymentech, new Key(tkChasePaymentech, 151));
			Keys.Add(tki4Proxy, new Key(tki4Proxy, 152));
			Keys.Add(tkGECapital, new Key(tkGECapital, 153));
			Keys.Add(tkReportCommando, new Key(tkReportCommando, 154));
			Keys.Add(tkOAuthCopyAgent, new Key(tkOAuthCopyAgent, 155));
			Keys.Add(tkPuppeteer, new Key(tkPuppeteer, 156));
			Keys.Add(tkMaestro, new Key(tkMaestro, 157));
			Keys.Add(tkRapidConnect, new Key(tkRapidConnect, 158));
			Keys.Add(tkCapitalOne, new Key(tkCapitalOne, 159));
			Keys.Add(tkRCommand, new Key(tkRCommand, 160));
			Keys.Add(tkECommand, new Key(tkECommand, 161));
			Keys.Add(tkCradle, new Key(tkCradle, 162));
			Keys.Add(tkClusterBomb2, new Key(tkClusterBomb2, 163));
			Keys.Add(tkSwitch2, new Key(tkSwitch2, 164));
			Keys.Add(tkGlobalPayment, new Key(tkGlobalPayment, 165));
			// A separate block from 500 to 505 begins here, for names starting with "Internal".
			Keys.Add(tkInternalPayment, new Key(tkInternalPayment, 500));
			Keys.Add(tkInternalSecurity, new Key(tkInternalSecurity, 501));
			Keys.Add(tkInternalSSO, new Key(tkInternalSSO, 502));
			Keys.Add(tkInternalVT4, new Key(tkInternalVT4, 503));
			Keys.Add(tkInternalUserDas, new Key(tkInternalUserDas, 504));
			Keys.Add(tkInternalVT4Das, new Key(tkInternalVT4Das, 505));
			// The block from 600 to 605 begins here. The stored name is the constant's "4tressWeb"
			// text.
			Keys.Add(tkFortress, new Key(tkFortress, 600));
			Keys.Add(tkVT4Web, new Key(tkVT4Web, 601));
			Keys.Add(tkExternalAccount, new Key(tkExternalAccount, 602));
			Keys.Add(tkExternalVT4, new Key(tkExternalVT4, 603));
			Keys.Add(tkExternalPayment, new Key(tkExternalPayment, 604));
			Keys.Add(tkExternalSSO, new Key(tkExternalSSO, 605));
			// Codes 900 and 901 form their own small block.
			Keys.Add(tkMachine, new Key(tkMachine, 900));
			Keys.Add(tkDataCenter, new Key(tkDataCenter, 901));
			// 998 and 999 close the table. Nothing in this class reads them to stop a loop; they
			// are ordinary entries.
			Keys.Add(tkNotUsed, new Key(tkNotUsed, 998));
			Keys.Add(tkEndOfList, new Key(tkEndOfList, 999));
		}

		/// <summary>
		/// Returns the Name held by the Key stored under the given string, or an empty string when
		/// the string is not a registered key. Example: Name("Heartbeat") returns the Key's Name
		/// for that entry, and Name("heartbeat") returns an empty string because matching is
		/// case-sensitive. A null argument makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public static String Name(String key)
		{
			// The default used when the lookup misses, so callers never get null back from a
			// missing key.
			String name = "";
			// Checks first so a missing key yields the default instead of the KeyNotFoundException
			// the indexer would throw. The check and the read are two lookups, not one atomic
			// step.
			if (Keys.ContainsKey(key))
			{
				// Reads Name from the stored Key, whose definition lies outside this class.
				name = Keys[key].Name;
			}
			return name;
		}

		/// <summary>
		/// Returns the numeric code of the Key stored under the given string, or 0 when the string
		/// is not registered. Because Authorization is also stored with 0, a returned 0 alone does
		/// not show whether the key was found. Example: Value(tkEngine) returns 101 and
		/// Value("Unknown") returns 0. A null argument makes ContainsKey throw
		/// ArgumentNullException.
		/// </summary>
		public static Int32 Value(String key)
		{
			// Fallback code for unregistered strings; it equals the code the constructor gives to
			// Authorization.
			Int32 value = 0;
			// Same guard as in Name. Without it, an unknown key would throw KeyNotFoundException
			// instead of returning 0.
			if (Keys.ContainsKey(key))
			{
				// The Value read here is the number passed to the Key constructor in the static
				// constructor, unless other code has replaced the entry.
				value = Keys[key].Value;
			}
			// Returns either the stored code or the 0 default; no range check is applied to the
			// result.
			return value;
		}
	}
}
