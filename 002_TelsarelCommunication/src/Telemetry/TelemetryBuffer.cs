/*
 * Builds one telemetry record as a flat text frame. Callers assign public properties, and each
 * setter stores the raw value and, for most fields, raises one of the _UsedNNN flags tied to a
 * numbered section. Content then writes a fixed header and, in ascending code order, every section
 * whose internal UsedNNN getter reports true, each section led by the FS character and its
 * three-digit code and made of padded or truncated fields. ToString wraps that body with STX, a
 * "TM2" tag, a five-digit length and an eight-digit sequence number, then ETX, and advances the
 * sequence on each non-empty call. Getters replace missing or negative values with defaults and
 * write those defaults back to the backing fields.
 */
using System;
using System.Text;
using Telsarel.Libraries.Dates;

namespace Telsarel.Communication.Telemetry
{
    /// <summary>
    /// Each instance keeps its own sequence counter, so frame numbers from ToString count up per
    /// instance, not across instances. Reading is not free of side effects: getters write
    /// normalized values back, and unset timestamp properties fix their value on first read, so the
    /// order of reads and serialization affects what a later frame contains.
    /// </summary>
    public class TelemetryBuffer : IDisposable
    {
        #region Variables

        /// <summary>
        /// Set once by Dispose(bool). It is the only field that disposal changes.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Nullable backing fields let a getter tell a value that was never assigned apart from an
        /// assigned one. For numbers, a null or negative value reads back as 0. For timestamps, a
        /// null value reads back as the current converted time. Serial, TelemetryKey, AlertType and
        /// TimeStamp have no section flag because they form the header that Content always writes.
        /// </summary>
        private int? _Serial;
        private int? _TelemetryKey;
        private int? _AlertType;
        private DateTime? _TimeStamp;

        /// <summary>
        /// String backing fields stay null until assigned. Their getters turn null or whitespace
        /// into "" and store it, so Content can call PadRight or PadLeft on every string property
        /// without a null check.
        /// </summary>
        private string _Vendor;

        /// <summary>
        /// MerchantId and Company are both written in section 001 and share the single _Used001
        /// flag.
        /// </summary>
        private int? _MerchantId;
        private string _Company;

        private string _Processor;

        /// <summary>
        /// CardAbbreviation and Invoice make up section 003 and share _Used003.
        /// </summary>
        private string _CardAbbreviation;
        private string _Invoice;

        /// <summary>
        /// These three counters make up section 004 and share _Used004.
        /// </summary>
        private int? _ElapsedSeconds;
        private int? _Count;
        private int? _QueuedSeconds;

        private int? _NetSerial;
        private int? _NetSlot;

        private string _SqlServer;

        private int? _TransBuild;
        private int? _SchemaVersion;

        private int? _ElapsedTicks;

        /// <summary>
        /// The six Alert* fields make up section 009. The five fixed-width ones come first and
        /// AlertMessage closes the section.
        /// </summary>
        private int? _AlertSlot;
        private string _AlertSource;
        private int? _AlertLevel;
        private string _AlertStationName;
        private string _AlertCategory;
        private string _AlertMessage;

        private string _DataCenter;

        private string _MachineName;

        private string _StationName;

        private string _RegistrationName;

        /// <summary>
        /// Section 014 groups the file name with four kilobyte sizes, each written as eight digits.
        /// </summary>
        private string _ZippedName;
        private int? _DataSizeInKB;
        private int? _DataSpaceAvailableInKB;
        private int? _LogSizeInKB;
        private int? _LogSpaceAvailableInKB;

        private string _Notes;

        private string _FirewallAddress;
        private string _IPAddress;

        private string _DatabaseName;
        private int? _DataAvailableInKB;
        private int? _DataMaximumAvailableInKB;

        /// <summary>
        /// The five counters of section 019 are written as eight digits each, 40 characters in all.
        /// </summary>
        private int? _BatchCount;
        private int? _GlobalCount;
        private int? _RemovedVoids;
        private int? _VoidedTransactions;
        private int? _RemovedUserLogs;

        private string _TargetStation;

        private string _UtgFilename;
        private int? _UtgBuild;
        private DateTime? _LastSession;

        private string _SourceStation;
        private DateTime? _StartTimeStamp;

        private int? _PrimaryError;
        private string _LongError;

        /// <summary>
        /// Section 026 pairs these two values.
        /// </summary>
        private string _CardNumberLast4;
        private double? _DollarAmount;

        /// <summary>
        /// Every setter from Transactions0 to TotalSeconds raises _Used027, and Used027 rechecks
        /// all 24 of these fields.
        /// </summary>
        private int? _Transactions0;
        private int? _Transactions1;
        private int? _Transactions2;
        private int? _Transactions3;
        private int? _Transactions4;
        private int? _Transactions5;
        private int? _Transactions6;
        private int? _Transactions7;
        private int? _Transactions8;
        private int? _Transactions9;
        private int? _Transactions10;
        private int? _Transactions11;
        private int? _Transactions12;
        private int? _Transactions13;
        private int? _Transactions14;
        private int? _Transactions15;
        private int? _Transactions16;
        private int? _Transactions17;
        private int? _Transactions18;
        private int? _Transactions19;
        private int? _Transactions20;
        private int? _Transactions21;
        private int? _TotalTransactions;
        private double? _TotalSeconds;

        private int? _ToDoCount;

        private string _EntryMode;

        private string _ApiTID;
        private DateTime? _TerminalRevisionStamp;
        private string _DeviceSerialNumber;

        private int? _Build;
        private string _BuildSuffix;

        private string _WebServiceDesc;
        private string _WebServiceURL;

        private int? _ProxyOperation;
        private string _ProxyIPAddress;
        private string _ProxyNotes;

        private string _ProxyMessage;

        private int? _ConfigKey;
        private string _ConfigType;
        private int? _ConfigSortKey;
        private string _ConfigDetail;

        /// <summary>
        /// One flag per section, named by the three-digit code that Content writes. Setters for
        /// codes 000 through 004 assign the flag true or false on every assignment. Setters from
        /// 005 onward only ever set it to true, so a later assignment of zero or blank leaves that
        /// section marked as used for the rest of the instance's life.
        /// </summary>
        private bool _Used000;
        private bool _Used001;
        private bool _Used002;
        private bool _Used003;
        private bool _Used004;
        private bool _Used005;
        private bool _Used006;
        private bool _Used007;
        private bool _Used008;
        private bool _Used009;
        private bool _Used010;
        private bool _Used011;
        private bool _Used012;
        private bool _Used013;
        private bool _Used014;
        private bool _Used015;
        private bool _Used016;
        private bool _Used017;
        private bool _Used018;
        private bool _Used019;
        private bool _Used020;
        private bool _Used021;
        private bool _Used022;
        private bool _Used024;
        private bool _Used025;
        private bool _Used026;
        private bool _Used027;
        private bool _Used028;
        private bool _Used029;
        private bool _Used030;
        private bool _Used031;
        private bool _Used032;
        private bool _Used033;
        private bool _Used034;
        private bool _Used035;

        /// <summary>
        /// These are the first two characters of every Content and are exposed read-only, so every
        /// frame from this class starts its body with them.
        /// </summary>
        private string _ApiSignature = "T";
        private string _ApiFormat = "0";

        /// <summary>
        /// Starts at 0. ToString raises it before building each frame, so the first frame carries
        /// 00000001.
        /// </summary>
        private int? _Sequence = 0;

        /// <summary>
        /// Frame control characters built from the hex code points 02, 1C and 03. STX opens a
        /// frame, FS comes before each section code, and ETX closes the frame. They are one
        /// character each and count as one character in the length field.
        /// </summary>
        private string STX = char.ConvertFromUtf32(Convert.ToInt32("02", 16));
        private string FS = char.ConvertFromUtf32(Convert.ToInt32("1C", 16));
        private string ETX = char.ConvertFromUtf32(Convert.ToInt32("03", 16));

        #endregion

        #region Dispose

        /// <summary>
        /// Calls the virtual overload with true. No other member in this class calls the overload.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only records that disposal happened. A second call returns at the guard and leaves the
        /// flag as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
        }

        #endregion

        #region Properties

        public string ApiSignature
        {
            get
            {
                return _ApiSignature;
            }
        }

        public string ApiFormat
        {
            get
            {
                return _ApiFormat;
            }
        }

        /// <summary>
        /// Returns the number stamped on the most recent frame, or 0 before the first ToString.
        /// Reading Content does not change it.
        /// </summary>
        public int Sequence
        {
            get
            {
                return _Sequence.Value;
            }
        }

        /// <summary>
        /// Header field written as ten digits. A null or negative value is rewritten to 0 on read:
        /// after Serial = -3, the next read returns 0, and the backing field then also holds 0.
        /// </summary>
        public int Serial
        {
            get
            {
                if (_Serial.HasValue == false || _Serial < 0)
                    _Serial = 0;

                return _Serial.Value;
            }

            set
            {
                _Serial = value;
            }
        }

        /// <summary>
        /// Content pads this value to four characters without cutting it, so the header slot stays
        /// four wide only for values from 0 to 9999.
        /// </summary>
        public int TelemetryKey
        {
            get
            {
                if (_TelemetryKey.HasValue == false || _TelemetryKey < 0)
                    _TelemetryKey = 0;

                return _TelemetryKey.Value;
            }

            set
            {
                _TelemetryKey = value;
            }
        }

        /// <summary>
        /// Like TelemetryKey, this fills a four-character header slot that Content pads but does
        /// not cut. Negative values read back as 0.
        /// </summary>
        public int AlertType
        {
            get
            {
                if (_AlertType.HasValue == false || _AlertType < 0)
                    _AlertType = 0;

                return _AlertType.Value;
            }

            set
            {
                _AlertType = value;
            }
        }

        /// <summary>
        /// The first read with no value assigned stores the ToPacific conversion of the current UTC
        /// time. That instant is then fixed, and every later Content and ToString repeats it until
        /// the setter assigns a new value.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                if (_TimeStamp.HasValue == false)
                    _TimeStamp = DateTime.UtcNow.ToPacific();

                return _TimeStamp.Value;
            }

            set
            {
                _TimeStamp = value;
            }
        }

        /// <summary>
        /// Section 000 carries this string as it is, with no padding or width limit, so its end is
        /// marked only by the next FS or by the end of the body.
        /// </summary>
        public string Vendor
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Vendor))
                    _Vendor = "";

                return _Vendor;
            }

            // A whitespace-only value clears _Used000. Used000 still rechecks _Vendor directly, so
            // the flag and the field agree here either way.
            set
            {
                _Vendor = value;

                if (string.IsNullOrWhiteSpace(_Vendor) == false)
                    _Used000 = true;
                else
                    _Used000 = false;
            }
        }

        /// <summary>
        /// A null or negative id reads back as 0 and is written as ten zero-padded digits in
        /// section 001.
        /// </summary>
        public int MerchantId
        {
            get
            {
                if (_MerchantId.HasValue == false || _MerchantId < 0)
                    _MerchantId = 0;

                return _MerchantId.Value;
            }

            // The MerchantId and Company setters each overwrite the shared flag from their own
            // value alone. For example, MerchantId = 5 sets the flag, then Company = "" clears it.
            // Used001 still returns true because it tests _MerchantId > 0 on its own, so the
            // section is written as 0000000005 followed by 30 spaces.
            set
            {
                _MerchantId = value;

                if (_MerchantId > 0)
                    _Used001 = true;
                else
                    _Used001 = false;
            }
        }

        public string Company
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Company))
                    _Company = "";

                return _Company;
            }

            // Overwrites _Used001 from the company text alone. Used001 reconciles this with
            // MerchantId by rechecking both fields.
            set
            {
                _Company = value;

                if (string.IsNullOrWhiteSpace(_Company) == false)
                    _Used001 = true;
                else
                    _Used001 = false;
            }
        }

        /// <summary>
        /// Section 002 is one 32-character, space-padded field. A longer name keeps only its first
        /// 32 characters.
        /// </summary>
        public string Processor
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Processor))
                    _Processor = "";

                return _Processor;
            }

            set
            {
                _Processor = value;

                if (string.IsNullOrWhiteSpace(_Processor) == false)
                    _Used002 = true;
                else
                    _Used002 = false;
            }
        }

        /// <summary>
        /// Written as exactly two characters. "V" becomes "V " and a longer value keeps its first
        /// two.
        /// </summary>
        public string CardAbbreviation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CardAbbreviation))
                    _CardAbbreviation = "";

                return _CardAbbreviation;
            }

            set
            {
                _CardAbbreviation = value;

                if (string.IsNullOrWhiteSpace(_CardAbbreviation) == false)
                    _Used003 = true;
                else
                    _Used003 = false;
            }
        }

        /// <summary>
        /// The setter overwrites _Used003 from the invoice text alone. Used003 rechecks
        /// CardAbbreviation as well, so clearing the invoice does not drop a section that still has
        /// a card abbreviation.
        /// </summary>
        public string Invoice
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Invoice))
                    _Invoice = "";

                return _Invoice;
            }

            set
            {
                _Invoice = value;

                if (string.IsNullOrWhiteSpace(_Invoice) == false)
                    _Used003 = true;
                else
                    _Used003 = false;
            }
        }

        /// <summary>
        /// The last of the three section 004 setters decides the flag. Used004 rechecks all three
        /// fields, so Count = 0 after ElapsedSeconds = 7 still leaves the section on, written with
        /// zeros for Count.
        /// </summary>
        public int ElapsedSeconds
        {
            get
            {
                if (_ElapsedSeconds.HasValue == false || _ElapsedSeconds < 0)
                    _ElapsedSeconds = 0;

                return _ElapsedSeconds.Value;
            }

            set
            {
                _ElapsedSeconds = value;

                if (_ElapsedSeconds > 0)
                    _Used004 = true;
                else
                    _Used004 = false;
            }
        }

        public int Count
        {
            get
            {
                if (_Count.HasValue == false || _Count < 0)
                    _Count = 0;

                return _Count.Value;
            }

            set
            {
                _Count = value;

                if (_Count > 0)
                    _Used004 = true;
                else
                    _Used004 = false;
            }
        }

        public int QueuedSeconds
        {
            get
            {
                if (_QueuedSeconds.HasValue == false || _QueuedSeconds < 0)
                    _QueuedSeconds = 0;

                return _QueuedSeconds.Value;
            }

            set
            {
                _QueuedSeconds = value;

                if (_QueuedSeconds > 0)
                    _Used004 = true;
                else
                    _Used004 = false;
            }
        }

        /// <summary>
        /// From this setter onward, setters only raise their flag. NetSerial = 9 followed by
        /// NetSerial = 0 leaves _Used005 true, so section 005 is still written, as ten zeros
        /// followed by the four-digit NetSlot.
        /// </summary>
        public int NetSerial
        {
            get
            {
                if (_NetSerial.HasValue == false || _NetSerial < 0)
                    _NetSerial = 0;

                return _NetSerial.Value;
            }

            set
            {
                _NetSerial = value;

                if (_NetSerial > 0)
                    _Used005 = true;
            }
        }

        /// <summary>
        /// Shares section 005 with NetSerial and fills its last four digits.
        /// </summary>
        public int NetSlot
        {
            get
            {
                if (_NetSlot.HasValue == false || _NetSlot < 0)
                    _NetSlot = 0;

                return _NetSlot.Value;
            }

            set
            {
                _NetSlot = value;

                if (_NetSlot > 0)
                    _Used005 = true;
            }
        }

        /// <summary>
        /// Section 006 is one 16-character, space-padded field.
        /// </summary>
        public string SqlServer
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_SqlServer))
                    _SqlServer = "";

                return _SqlServer;
            }

            set
            {
                _SqlServer = value;

                if (string.IsNullOrWhiteSpace(_SqlServer) == false)
                    _Used006 = true;
            }
        }

        /// <summary>
        /// TransBuild (four digits) and SchemaVersion (eight digits) together make section 007, 12
        /// characters.
        /// </summary>
        public int TransBuild
        {
            get
            {
                if (_TransBuild.HasValue == false || _TransBuild < 0)
                    _TransBuild = 0;

                return _TransBuild.Value;
            }

            set
            {
                _TransBuild = value;

                if (_TransBuild > 0)
                    _Used007 = true;
            }
        }

        public int SchemaVersion
        {
            get
            {
                if (_SchemaVersion.HasValue == false || _SchemaVersion < 0)
                    _SchemaVersion = 0;

                return _SchemaVersion.Value;
            }

            set
            {
                _SchemaVersion = value;

                if (_SchemaVersion > 0)
                    _Used007 = true;
            }
        }

        /// <summary>
        /// Section 008 holds this value in nine digits. Content cuts with Substring(0, 9), so a
        /// value of 1234567890 keeps its leading digits and is written as 123456789.
        /// </summary>
        public int ElapsedTicks
        {
            get
            {
                if (_ElapsedTicks.HasValue == false || _ElapsedTicks < 0)
                    _ElapsedTicks = 0;

                return _ElapsedTicks.Value;
            }

            set
            {
                _ElapsedTicks = value;

                if (_ElapsedTicks > 0)
                    _Used008 = true;
            }
        }

        /// <summary>
        /// Four-digit slot at the start of section 009. A positive slot alone is enough to emit the
        /// whole section with the other alert fields blank or zero.
        /// </summary>
        public int AlertSlot
        {
            get
            {
                if (_AlertSlot.HasValue == false || _AlertSlot < 0)
                    _AlertSlot = 0;

                return _AlertSlot.Value;
            }

            set
            {
                _AlertSlot = value;

                if (_AlertSlot > 0)
                    _Used009 = true;
            }
        }

        public string AlertSource
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_AlertSource))
                    _AlertSource = "";

                return _AlertSource;
            }

            set
            {
                _AlertSource = value;

                if (string.IsNullOrWhiteSpace(_AlertSource) == false)
                    _Used009 = true;
            }
        }

        /// <summary>
        /// Written as two digits: level 7 becomes 07. A three-digit level keeps only its first two
        /// digits.
        /// </summary>
        public int AlertLevel
        {
            get
            {
                if (_AlertLevel.HasValue == false || _AlertLevel < 0)
                    _AlertLevel = 0;

                return _AlertLevel.Value;
            }

            set
            {
                _AlertLevel = value;

                if (_AlertLevel > 0)
                    _Used009 = true;
            }
        }

        public string AlertStationName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_AlertStationName))
                    _AlertStationName = "";

                return _AlertStationName;
            }

            set
            {
                _AlertStationName = value;

                if (string.IsNullOrWhiteSpace(_AlertStationName) == false)
                    _Used009 = true;
            }
        }

        public string AlertCategory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_AlertCategory))
                    _AlertCategory = "";

                return _AlertCategory;
            }

            set
            {
                _AlertCategory = value;

                if (string.IsNullOrWhiteSpace(_AlertCategory) == false)
                    _Used009 = true;
            }
        }

        /// <summary>
        /// Unlike the other alert fields, the message has no fixed width. It is appended last in
        /// section 009, so its full length reaches the body.
        /// </summary>
        public string AlertMessage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_AlertMessage))
                    _AlertMessage = "";

                return _AlertMessage;
            }

            set
            {
                _AlertMessage = value;

                if (string.IsNullOrWhiteSpace(_AlertMessage) == false)
                    _Used009 = true;
            }
        }

        /// <summary>
        /// Section 010 is a two-character field padded with spaces.
        /// </summary>
        public string DataCenter
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_DataCenter))
                    _DataCenter = "";

                return _DataCenter;
            }

            set
            {
                _DataCenter = value;

                if (string.IsNullOrWhiteSpace(_DataCenter) == false)
                    _Used010 = true;
            }
        }

        /// <summary>
        /// Section 011 is one 16-character field. StationName and TargetStation below use the same
        /// width in their own sections.
        /// </summary>
        public string MachineName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_MachineName))
                    _MachineName = "";

                return _MachineName;
            }

            set
            {
                _MachineName = value;

                if (string.IsNullOrWhiteSpace(_MachineName) == false)
                    _Used011 = true;
            }
        }

        public string StationName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_StationName))
                    _StationName = "";

                return _StationName;
            }

            set
            {
                _StationName = value;

                if (string.IsNullOrWhiteSpace(_StationName) == false)
                    _Used012 = true;
            }
        }

        /// <summary>
        /// Section 013 is one 45-character, space-padded field.
        /// </summary>
        public string RegistrationName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_RegistrationName))
                    _RegistrationName = "";

                return _RegistrationName;
            }

            set
            {
                _RegistrationName = value;

                if (string.IsNullOrWhiteSpace(_RegistrationName) == false)
                    _Used013 = true;
            }
        }

        /// <summary>
        /// The name fills 64 characters at the start of section 014. Any one of the five fields
        /// being non-blank or positive emits the whole 96-character section.
        /// </summary>
        public string ZippedName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ZippedName))
                    _ZippedName = "";

                return _ZippedName;
            }

            set
            {
                _ZippedName = value;

                if (string.IsNullOrWhiteSpace(_ZippedName) == false)
                    _Used014 = true;
            }
        }

        public int DataSizeInKB
        {
            get
            {
                if (_DataSizeInKB.HasValue == false || _DataSizeInKB < 0)
                    _DataSizeInKB = 0;

                return _DataSizeInKB.Value;
            }

            set
            {
                _DataSizeInKB = value;

                if (_DataSizeInKB > 0)
                    _Used014 = true;
            }
        }

        public int DataSpaceAvailableInKB
        {
            get
            {
                if (_DataSpaceAvailableInKB.HasValue == false || _DataSpaceAvailableInKB < 0)
                    _DataSpaceAvailableInKB = 0;

                return _DataSpaceAvailableInKB.Value;
            }

            set
            {
                _DataSpaceAvailableInKB = value;

                if (_DataSpaceAvailableInKB > 0)
                    _Used014 = true;
            }
        }

        public int LogSizeInKB
        {
            get
            {
                if (_LogSizeInKB.HasValue == false || _LogSizeInKB < 0)
                    _LogSizeInKB = 0;

                return _LogSizeInKB.Value;
            }

            set
            {
                _LogSizeInKB = value;

                if (_LogSizeInKB > 0)
                    _Used014 = true;
            }
        }

        public int LogSpaceAvailableInKB
        {
            get
            {
                if (_LogSpaceAvailableInKB.HasValue == false || _LogSpaceAvailableInKB < 0)
                    _LogSpaceAvailableInKB = 0;

                return _LogSpaceAvailableInKB.Value;
            }

            set
            {
                _LogSpaceAvailableInKB = value;

                if (_LogSpaceAvailableInKB > 0)
                    _Used014 = true;
            }
        }

        /// <summary>
        /// Section 015 appends the notes unpadded, so the section's length follows the text.
        /// </summary>
        public string Notes
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Notes))
                    _Notes = "";

                return _Notes;
            }

            set
            {
                _Notes = value;

                if (string.IsNullOrWhiteSpace(_Notes) == false)
                    _Used015 = true;
            }
        }

        /// <summary>
        /// FirewallAddress and IPAddress each fill 16 space-padded characters in section 016. Any
        /// text longer than 16 characters is cut to its first 16.
        /// </summary>
        public string FirewallAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_FirewallAddress))
                    _FirewallAddress = "";

                return _FirewallAddress;
            }

            set
            {
                _FirewallAddress = value;

                if (string.IsNullOrWhiteSpace(_FirewallAddress) == false)
                    _Used016 = true;
            }
        }

        public string IPAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_IPAddress))
                    _IPAddress = "";

                return _IPAddress;
            }

            set
            {
                _IPAddress = value;

                if (string.IsNullOrWhiteSpace(_IPAddress) == false)
                    _Used016 = true;
            }
        }

        /// <summary>
        /// Section 017 is one 32-character, space-padded field.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_DatabaseName))
                    _DatabaseName = "";

                return _DatabaseName;
            }

            set
            {
                _DatabaseName = value;

                if (string.IsNullOrWhiteSpace(_DatabaseName) == false)
                    _Used017 = true;
            }
        }

        /// <summary>
        /// Section 018 writes this value and DataMaximumAvailableInKB as eight digits each, 16
        /// characters in all.
        /// </summary>
        public int DataAvailableInKB
        {
            get
            {
                if (_DataAvailableInKB.HasValue == false || _DataAvailableInKB < 0)
                    _DataAvailableInKB = 0;

                return _DataAvailableInKB.Value;
            }

            set
            {
                _DataAvailableInKB = value;

                if (_DataAvailableInKB > 0)
                    _Used018 = true;
            }
        }

        public int DataMaximumAvailableInKB
        {
            get
            {
                if (_DataMaximumAvailableInKB.HasValue == false || _DataMaximumAvailableInKB < 0)
                    _DataMaximumAvailableInKB = 0;

                return _DataMaximumAvailableInKB.Value;
            }

            set
            {
                _DataMaximumAvailableInKB = value;

                if (_DataMaximumAvailableInKB > 0)
                    _Used018 = true;
            }
        }

        /// <summary>
        /// First of the five section 019 counters. A value above 99999999 keeps only its leading
        /// eight digits.
        /// </summary>
        public int BatchCount
        {
            get
            {
                if (_BatchCount.HasValue == false || _BatchCount < 0)
                    _BatchCount = 0;

                return _BatchCount.Value;
            }

            set
            {
                _BatchCount = value;

                if (_BatchCount > 0)
                    _Used019 = true;
            }
        }

        public int GlobalCount
        {
            get
            {
                if (_GlobalCount.HasValue == false || _GlobalCount < 0)
                    _GlobalCount = 0;

                return _GlobalCount.Value;
            }

            set
            {
                _GlobalCount = value;

                if (_GlobalCount > 0)
                    _Used019 = true;
            }
        }

        public int RemovedVoids
        {
            get
            {
                if (_RemovedVoids.HasValue == false || _RemovedVoids < 0)
                    _RemovedVoids = 0;

                return _RemovedVoids.Value;
            }

            set
            {
                _RemovedVoids = value;

                if (_RemovedVoids > 0)
                    _Used019 = true;
            }
        }

        public int VoidedTransactions
        {
            get
            {
                if (_VoidedTransactions.HasValue == false || _VoidedTransactions < 0)
                    _VoidedTransactions = 0;

                return _VoidedTransactions.Value;
            }

            set
            {
                _VoidedTransactions = value;

                if (_VoidedTransactions > 0)
                    _Used019 = true;
            }
        }

        public int RemovedUserLogs
        {
            get
            {
                if (_RemovedUserLogs.HasValue == false || _RemovedUserLogs < 0)
                    _RemovedUserLogs = 0;

                return _RemovedUserLogs.Value;
            }

            set
            {
                _RemovedUserLogs = value;

                if (_RemovedUserLogs > 0)
                    _Used019 = true;
            }
        }

        public string TargetStation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_TargetStation))
                    _TargetStation = "";

                return _TargetStation;
            }

            set
            {
                _TargetStation = value;

                if (string.IsNullOrWhiteSpace(_TargetStation) == false)
                    _Used020 = true;
            }
        }

        /// <summary>
        /// Section 021 starts with this name in 32 space-padded characters, followed by the
        /// four-digit UtgBuild and the 14-character LastSession.
        /// </summary>
        public string UtgFilename
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_UtgFilename))
                    _UtgFilename = "";

                return _UtgFilename;
            }

            set
            {
                _UtgFilename = value;

                if (string.IsNullOrWhiteSpace(_UtgFilename) == false)
                    _Used021 = true;
            }
        }

        public int UtgBuild
        {
            get
            {
                if (_UtgBuild.HasValue == false || _UtgBuild < 0)
                    _UtgBuild = 0;

                return _UtgBuild.Value;
            }

            set
            {
                _UtgBuild = value;

                if (_UtgBuild > 0)
                    _Used021 = true;
            }
        }

        /// <summary>
        /// Reading this property while it is unset stores the current converted time. Used021
        /// counts _LastSession.HasValue as use, so that read alone makes section 021 appear in the
        /// next Content. Content itself reads it only after Used021 is already true.
        /// </summary>
        public DateTime LastSession
        {
            get
            {
                if (_LastSession.HasValue == false)
                    _LastSession = DateTime.UtcNow.ToPacific();

                return _LastSession.Value;
            }

            set
            {
                _LastSession = value;

                if (_LastSession.HasValue)
                    _Used021 = true;
            }
        }

        /// <summary>
        /// Section 022 is one 16-character, space-padded field.
        /// </summary>
        public string SourceStation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_SourceStation))
                    _SourceStation = "";

                return _SourceStation;
            }

            set
            {
                _SourceStation = value;

                if (string.IsNullOrWhiteSpace(_SourceStation) == false)
                    _Used022 = true;
            }
        }

        /// <summary>
        /// Section 024 holds only this 14-character timestamp. As with LastSession, a read while
        /// unset fills the field and is enough to switch the section on.
        /// </summary>
        public DateTime StartTimeStamp
        {
            get
            {
                if (_StartTimeStamp.HasValue == false)
                    _StartTimeStamp = DateTime.UtcNow.ToPacific();

                return _StartTimeStamp.Value;
            }

            set
            {
                _StartTimeStamp = value;

                if (_StartTimeStamp.HasValue)
                    _Used024 = true;
            }
        }

        /// <summary>
        /// Section 025 writes this as six digits, so 42 becomes 000042, followed by LongError with
        /// no width limit.
        /// </summary>
        public int PrimaryError
        {
            get
            {
                if (_PrimaryError.HasValue == false || _PrimaryError < 0)
                    _PrimaryError = 0;

                return _PrimaryError.Value;
            }

            set
            {
                _PrimaryError = value;

                if (_PrimaryError > 0)
                    _Used025 = true;
            }
        }

        public string LongError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_LongError))
                    _LongError = "";

                return _LongError;
            }

            set
            {
                _LongError = value;

                if (string.IsNullOrWhiteSpace(_LongError) == false)
                    _Used025 = true;
            }
        }

        /// <summary>
        /// Left-padded with '0' to four characters, so "7" becomes "0007". A longer string keeps
        /// its first four characters: "123456" gives "1234".
        /// </summary>
        public string CardNumberLast4
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CardNumberLast4))
                    _CardNumberLast4 = "";

                return _CardNumberLast4;
            }

            set
            {
                _CardNumberLast4 = value;

                if (string.IsNullOrWhiteSpace(_CardNumberLast4) == false)
                    _Used026 = true;
            }
        }

        /// <summary>
        /// Negative amounts read back as 0. Content writes the amount in hundredths, in the
        /// 14-character slot of section 026.
        /// </summary>
        public double DollarAmount
        {
            get
            {
                if (_DollarAmount.HasValue == false || _DollarAmount < 0)
                    _DollarAmount = 0;

                return _DollarAmount.Value;
            }

            set
            {
                _DollarAmount = value;

                if (_DollarAmount > 0)
                    _Used026 = true;
            }
        }

        /// <summary>
        /// One of the per-slot counters whose setters raise _Used027. A positive value here is
        /// enough for Used027 to emit section 027.
        /// </summary>
        public int Transactions0
        {
            get
            {
                if (_Transactions0.HasValue == false || _Transactions0 < 0)
                    _Transactions0 = 0;

                return _Transactions0.Value;
            }

            set
            {
                _Transactions0 = value;

                if (_Transactions0 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions1
        {
            get
            {
                if (_Transactions1.HasValue == false || _Transactions1 < 0)
                    _Transactions1 = 0;

                return _Transactions1.Value;
            }

            set
            {
                _Transactions1 = value;

                if (_Transactions1 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions2
        {
            get
            {
                if (_Transactions2.HasValue == false || _Transactions2 < 0)
                    _Transactions2 = 0;

                return _Transactions2.Value;
            }

            set
            {
                _Transactions2 = value;

                if (_Transactions2 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions3
        {
            get
            {
                if (_Transactions3.HasValue == false || _Transactions3 < 0)
                    _Transactions3 = 0;

                return _Transactions3.Value;
            }

            set
            {
                _Transactions3 = value;

                if (_Transactions3 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions4
        {
            get
            {
                if (_Transactions4.HasValue == false || _Transactions4 < 0)
                    _Transactions4 = 0;

                return _Transactions4.Value;
            }

            set
            {
                _Transactions4 = value;

                if (_Transactions4 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions5
        {
            get
            {
                if (_Transactions5.HasValue == false || _Transactions5 < 0)
                    _Transactions5 = 0;

                return _Transactions5.Value;
            }

            set
            {
                _Transactions5 = value;

                if (_Transactions5 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions6
        {
            get
            {
                if (_Transactions6.HasValue == false || _Transactions6 < 0)
                    _Transactions6 = 0;

                return _Transactions6.Value;
            }

            set
            {
                _Transactions6 = value;

                if (_Transactions6 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions7
        {
            get
            {
                if (_Transactions7.HasValue == false || _Transactions7 < 0)
                    _Transactions7 = 0;

                return _Transactions7.Value;
            }

            set
            {
                _Transactions7 = value;

                if (_Transactions7 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions8
        {
            get
            {
                if (_Transactions8.HasValue == false || _Transactions8 < 0)
                    _Transactions8 = 0;

                return _Transactions8.Value;
            }

            set
            {
                _Transactions8 = value;

                if (_Transactions8 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions9
        {
            get
            {
                if (_Transactions9.HasValue == false || _Transactions9 < 0)
                    _Transactions9 = 0;

                return _Transactions9.Value;
            }

            set
            {
                _Transactions9 = value;

                if (_Transactions9 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions10
        {
            get
            {
                if (_Transactions10.HasValue == false || _Transactions10 < 0)
                    _Transactions10 = 0;

                return _Transactions10.Value;
            }

            set
            {
                _Transactions10 = value;

                if (_Transactions10 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions11
        {
            get
            {
                if (_Transactions11.HasValue == false || _Transactions11 < 0)
                    _Transactions11 = 0;

                return _Transactions11.Value;
            }

            set
            {
                _Transactions11 = value;

                if (_Transactions11 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions12
        {
            get
            {
                if (_Transactions12.HasValue == false || _Transactions12 < 0)
                    _Transactions12 = 0;

                return _Transactions12.Value;
            }

            set
            {
                _Transactions12 = value;

                if (_Transactions12 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions13
        {
            get
            {
                if (_Transactions13.HasValue == false || _Transactions13 < 0)
                    _Transactions13 = 0;

                return _Transactions13.Value;
            }

            set
            {
                _Transactions13 = value;

                if (_Transactions13 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions14
        {
            get
            {
                if (_Transactions14.HasValue == false || _Transactions14 < 0)
                    _Transactions14 = 0;

                return _Transactions14.Value;
            }

            set
            {
                _Transactions14 = value;

                if (_Transactions14 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions15
        {
            get
            {
                if (_Transactions15.HasValue == false || _Transactions15 < 0)
                    _Transactions15 = 0;

                return _Transactions15.Value;
            }

            set
            {
                _Transactions15 = value;

                if (_Transactions15 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions16
        {
            get
            {
                if (_Transactions16.HasValue == false || _Transactions16 < 0)
                    _Transactions16 = 0;

                return _Transactions16.Value;
            }

            set
            {
                _Transactions16 = value;

                if (_Transactions16 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions17
        {
            get
            {
                if (_Transactions17.HasValue == false || _Transactions17 < 0)
                    _Transactions17 = 0;

                return _Transactions17.Value;
            }

            set
            {
                _Transactions17 = value;

                if (_Transactions17 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions18
        {
            get
            {
                if (_Transactions18.HasValue == false || _Transactions18 < 0)
                    _Transactions18 = 0;

                return _Transactions18.Value;
            }

            set
            {
                _Transactions18 = value;

                if (_Transactions18 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions19
        {
            get
            {
                if (_Transactions19.HasValue == false || _Transactions19 < 0)
                    _Transactions19 = 0;

                return _Transactions19.Value;
            }

            set
            {
                _Transactions19 = value;

                if (_Transactions19 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions20
        {
            get
            {
                if (_Transactions20.HasValue == false || _Transactions20 < 0)
                    _Transactions20 = 0;

                return _Transactions20.Value;
            }

            set
            {
                _Transactions20 = value;

                if (_Transactions20 > 0)
                    _Used027 = true;
            }
        }

        public int Transactions21
        {
            get
            {
                if (_Transactions21.HasValue == false || _Transactions21 < 0)
                    _Transactions21 = 0;

                return _Transactions21.Value;
            }

            set
            {
                _Transactions21 = value;

                if (_Transactions21 > 0)
                    _Used027 = true;
            }
        }

        /// <summary>
        /// Written as the last of the ten-digit counts in section 027, ahead of TotalSeconds.
        /// </summary>
        public int TotalTransactions
        {
            get
            {
                if (_TotalTransactions.HasValue == false || _TotalTransactions < 0)
                    _TotalTransactions = 0;

                return _TotalTransactions.Value;
            }

            set
            {
                _TotalTransactions = value;

                if (_TotalTransactions > 0)
                    _Used027 = true;
            }
        }

        /// <summary>
        /// Content writes this as hundredths, like DollarAmount: 3.25 seconds becomes 325 and is
        /// padded to 00000000000325.
        /// </summary>
        public double TotalSeconds
        {
            get
            {
                if (_TotalSeconds.HasValue == false || _TotalSeconds < 0)
                    _TotalSeconds = 0;

                return _TotalSeconds.Value;
            }

            set
            {
                _TotalSeconds = value;

                if (_TotalSeconds > 0)
                    _Used027 = true;
            }
        }

        /// <summary>
        /// Section 028 is this count in ten digits.
        /// </summary>
        public int ToDoCount
        {
            get
            {
                if (_ToDoCount.HasValue == false || _ToDoCount < 0)
                    _ToDoCount = 0;

                return _ToDoCount.Value;
            }

            set
            {
                _ToDoCount = value;

                if (_ToDoCount > 0)
                    _Used028 = true;
            }
        }

        /// <summary>
        /// Section 029 appends the entry mode as it is, with no padding, so its length follows the
        /// text.
        /// </summary>
        public string EntryMode
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_EntryMode))
                    _EntryMode = "";

                return _EntryMode;
            }

            set
            {
                _EntryMode = value;

                if (string.IsNullOrWhiteSpace(_EntryMode) == false)
                    _Used029 = true;
            }
        }

        /// <summary>
        /// Section 030 opens with this identifier in 32 space-padded characters.
        /// </summary>
        public string ApiTID
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ApiTID))
                    _ApiTID = "";

                return _ApiTID;
            }

            set
            {
                _ApiTID = value;

                if (string.IsNullOrWhiteSpace(_ApiTID) == false)
                    _Used030 = true;
            }
        }

        /// <summary>
        /// Defaults to the current converted time when unset, and assigning it marks section 030.
        /// </summary>
        public DateTime TerminalRevisionStamp
        {
            // Has the same read-side effect as LastSession: a read while unset fills the field,
            // and Used030 then reports the section as used.
            get
            {
                if (_TerminalRevisionStamp.HasValue == false)
                    _TerminalRevisionStamp = DateTime.UtcNow.ToPacific();

                return _TerminalRevisionStamp.Value;
            }

            set
            {
                _TerminalRevisionStamp = value;

                if (_TerminalRevisionStamp.HasValue)
                    _Used030 = true;
            }
        }

        /// <summary>
        /// Appended last in section 030 with no width, so the serial's full length reaches the
        /// body.
        /// </summary>
        public string DeviceSerialNumber
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_DeviceSerialNumber))
                    _DeviceSerialNumber = "";

                return _DeviceSerialNumber;
            }

            set
            {
                _DeviceSerialNumber = value;

                if (string.IsNullOrWhiteSpace(_DeviceSerialNumber) == false)
                    _Used030 = true;
            }
        }

        /// <summary>
        /// Section 031 writes this as four digits followed by one space.
        /// </summary>
        public int Build
        {
            get
            {
                if (_Build.HasValue == false || _Build < 0)
                    _Build = 0;

                return _Build.Value;
            }

            set
            {
                _Build = value;

                if (_Build > 0)
                    _Used031 = true;
            }
        }

        public string BuildSuffix
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_BuildSuffix))
                    _BuildSuffix = "";

                return _BuildSuffix;
            }

            set
            {
                _BuildSuffix = value;

                if (string.IsNullOrWhiteSpace(_BuildSuffix) == false)
                    _Used031 = true;
            }
        }

        /// <summary>
        /// Section 032 writes this description in 15 characters and WebServiceURL in 100, for 115
        /// characters in all.
        /// </summary>
        public string WebServiceDesc
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_WebServiceDesc))
                    _WebServiceDesc = "";

                return _WebServiceDesc;
            }

            set
            {
                _WebServiceDesc = value;

                if (string.IsNullOrWhiteSpace(_WebServiceDesc) == false)
                    _Used032 = true;
            }
        }

        public string WebServiceURL
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_WebServiceURL))
                    _WebServiceURL = "";

                return _WebServiceURL;
            }

            set
            {
                _WebServiceURL = value;

                if (string.IsNullOrWhiteSpace(_WebServiceURL) == false)
                    _Used032 = true;
            }
        }

        /// <summary>
        /// Section 033 is four digits of operation, 16 characters of address and 2048 characters of
        /// notes. Once the section is on, it always adds the full 2068 characters, even when the
        /// notes are empty.
        /// </summary>
        public int ProxyOperation
        {
            get
            {
                if (_ProxyOperation.HasValue == false || _ProxyOperation < 0)
                    _ProxyOperation = 0;

                return _ProxyOperation.Value;
            }

            set
            {
                _ProxyOperation = value;

                if (_ProxyOperation > 0)
                    _Used033 = true;
            }
        }

        public string ProxyIPAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ProxyIPAddress))
                    _ProxyIPAddress = "";

                return _ProxyIPAddress;
            }

            set
            {
                _ProxyIPAddress = value;

                if (string.IsNullOrWhiteSpace(_ProxyIPAddress) == false)
                    _Used033 = true;
            }
        }

        public string ProxyNotes
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ProxyNotes))
                    _ProxyNotes = "";

                return _ProxyNotes;
            }

            set
            {
                _ProxyNotes = value;

                if (string.IsNullOrWhiteSpace(_ProxyNotes) == false)
                    _Used033 = true;
            }
        }

        /// <summary>
        /// Section 034 is this message padded or cut to exactly 2048 characters.
        /// </summary>
        public string ProxyMessage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ProxyMessage))
                    _ProxyMessage = "";

                return _ProxyMessage;
            }

            set
            {
                _ProxyMessage = value;

                if (string.IsNullOrWhiteSpace(_ProxyMessage) == false)
                    _Used034 = true;
            }
        }

        /// <summary>
        /// Section 035 is four digits of key, 16 characters of type, six digits of sort key and
        /// 4096 characters of detail, 4122 characters in all.
        /// </summary>
        public int ConfigKey
        {
            get
            {
                if (_ConfigKey.HasValue == false || _ConfigKey < 0)
                    _ConfigKey = 0;

                return _ConfigKey.Value;
            }

            set
            {
                _ConfigKey = value;

                if (_ConfigKey > 0)
                    _Used035 = true;
            }
        }

        public string ConfigType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ConfigType))
                    _ConfigType = "";

                return _ConfigType;
            }

            set
            {
                _ConfigType = value;

                if (string.IsNullOrWhiteSpace(_ConfigType) == false)
                    _Used035 = true;
            }
        }

        public int ConfigSortKey
        {
            get
            {
                if (_ConfigSortKey.HasValue == false || _ConfigSortKey < 0)
                    _ConfigSortKey = 0;

                return _ConfigSortKey.Value;
            }

            set
            {
                _ConfigSortKey = value;

                if (_ConfigSortKey > 0)
                    _Used035 = true;
            }
        }

        public string ConfigDetail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ConfigDetail))
                    _ConfigDetail = "";

                return _ConfigDetail;
            }

            set
            {
                _ConfigDetail = value;

                if (string.IsNullOrWhiteSpace(_ConfigDetail) == false)
                    _Used035 = true;
            }
        }

        #endregion

        #region Used

        /// <summary>
        /// Each UsedNNN getter ORs the stored flag with a fresh check of its section's backing
        /// fields. A section therefore counts as used whenever any of its fields holds a non-blank
        /// string, a positive number or, for timestamps, any value, even if a later setter cleared
        /// the flag.
        /// </summary>
        internal bool Used000
        {
            get
            {
                return (_Used000 || string.IsNullOrWhiteSpace(_Vendor) == false);
            }
        }

        internal bool Used001
        {
            get
            {
                // Comparisons on nullable ints are lifted, so a field that is still null makes `>
                // 0` false instead of throwing. A never-assigned MerchantId therefore does not
                // switch the section on by itself.
                return (_Used001 || _MerchantId > 0 || string.IsNullOrWhiteSpace(_Company) == false);
            }
        }

        internal bool Used002
        {
            get
            {
                return (_Used002 || string.IsNullOrWhiteSpace(_Processor) == false);
            }
        }

        internal bool Used003
        {
            get
            {
                return (_Used003 || string.IsNullOrWhiteSpace(_CardAbbreviation) == false || string.IsNullOrWhiteSpace(_Invoice) == false);
            }
        }

        internal bool Used004
        {
            get
            {
                // This check keeps section 004 on while any one of its three counters is positive,
                // whichever setter ran last.
                return (_Used004 || _ElapsedSeconds > 0 || _Count > 0 || _QueuedSeconds > 0);
            }
        }

        internal bool Used005
        {
            get
            {
                // Negative values never count as use. A stored -1 fails `> 0` here, yet it reads
                // back as 0 when written.
                return (_Used005 || _NetSerial > 0 || _NetSlot > 0);
            }
        }

        internal bool Used006
        {
            get
            {
                return (_Used006 || string.IsNullOrWhiteSpace(_SqlServer) == false);
            }
        }

        internal bool Used007
        {
            get
            {
                return (_Used007 || _TransBuild > 0 || _SchemaVersion > 0);
            }
        }

        internal bool Used008
        {
            get
            {
                return (_Used008 || _ElapsedTicks > 0);
            }
        }

        internal bool Used009
        {
            get
            {
                // Any one of the six alert fields is enough to emit all of section 009.
                return (_Used009 || _AlertSlot > 0 || string.IsNullOrWhiteSpace(_AlertSource) == false || _AlertLevel > 0 || string.IsNullOrWhiteSpace(_AlertStationName) == false || string.IsNullOrWhiteSpace(_AlertCategory) == false || string.IsNullOrWhiteSpace(_AlertMessage) == false);
            }
        }

        internal bool Used010
        {
            get
            {
                return (_Used010 || string.IsNullOrWhiteSpace(_DataCenter) == false);
            }
        }

        internal bool Used011
        {
            get
            {
                return (_Used011 || string.IsNullOrWhiteSpace(_MachineName) == false);
            }
        }

        internal bool Used012
        {
            get
            {
                return (_Used012 || string.IsNullOrWhiteSpace(_StationName) == false);
            }
        }

        internal bool Used013
        {
            get
            {
                return (_Used013 || string.IsNullOrWhiteSpace(_RegistrationName) == false);
            }
        }

        internal bool Used014
        {
            get
            {
                // The file name or any of the four sizes switches the whole section on.
                return (_Used014 || string.IsNullOrWhiteSpace(_ZippedName) == false || _DataSizeInKB > 0 || _DataSpaceAvailableInKB > 0 || _LogSizeInKB > 0 || _LogSpaceAvailableInKB > 0);
            }
        }

        internal bool Used015
        {
            get
            {
                return (_Used015 || string.IsNullOrWhiteSpace(_Notes) == false);
            }
        }

        internal bool Used016
        {
            get
            {
                return (_Used016 || string.IsNullOrWhiteSpace(_FirewallAddress) == false || string.IsNullOrWhiteSpace(_IPAddress) == false);
            }
        }

        internal bool Used017
        {
            get
            {
                return (_Used017 || string.IsNullOrWhiteSpace(_DatabaseName) == false);
            }
        }

        internal bool Used018
        {
            get
            {
                return (_Used018 || _DataAvailableInKB > 0 || _DataMaximumAvailableInKB > 0);
            }
        }

        internal bool Used019
        {
            get
            {
                // Any positive counter among the five emits the whole section. Counters that were
                // not assigned are written as eight zeros.
                return (_Used019 || _BatchCount > 0 || _GlobalCount > 0 || _RemovedVoids > 0 || _VoidedTransactions > 0 || _RemovedUserLogs > 0);
            }
        }

        internal bool Used020
        {
            get
            {
                return (_Used020 || string.IsNullOrWhiteSpace(_TargetStation) == false);
            }
        }

        internal bool Used021
        {
            get
            {
                // For the timestamp, only HasValue is tested. Any assigned date, including
                // DateTime.MinValue, marks the section, as does a value stored by the LastSession
                // getter.
                return (_Used021 || (string.IsNullOrWhiteSpace(_UtgFilename) == false || _UtgBuild > 0 || _LastSession.HasValue));
            }
        }

        internal bool Used022
        {
            get
            {
                return (_Used022 || string.IsNullOrWhiteSpace(_SourceStation) == false);
            }
        }

        internal bool Used024
        {
            get
            {
                // This section has a single field, so being used means only that StartTimeStamp
                // holds a value.
                return (_Used024 || _StartTimeStamp.HasValue);
            }
        }

        internal bool Used025
        {
            get
            {
                return (_Used025 || _PrimaryError > 0 || string.IsNullOrWhiteSpace(_LongError) == false);
            }
        }

        internal bool Used026
        {
            get
            {
                // A non-blank last-four string or a positive amount is enough. An amount of 0 with
                // no card digits leaves section 026 out.
                return (_Used026 || string.IsNullOrWhiteSpace(_CardNumberLast4) == false || _DollarAmount > 0);
            }
        }

        internal bool Used027
        {
            get
            {
                // Checks all 24 section 027 inputs, Transactions0 through Transactions21 plus the
                // two totals. Any positive one emits the full 234-character section.
                return (_Used027 || _Transactions0 > 0 || _Transactions1 > 0 || _Transactions2 > 0 || _Transactions3 > 0 || _Transactions4 > 0 || _Transactions5 > 0 || _Transactions6 > 0 || _Transactions7 > 0 || _Transactions8 > 0 || _Transactions9 > 0 || _Transactions10 > 0 || _Transactions11 > 0 || _Transactions12 > 0 || _Transactions13 > 0 || _Transactions14 > 0 || _Transactions15 > 0 || _Transactions16 > 0 || _Transactions17 > 0 || _Transactions18 > 0 || _Transactions19 > 0 || _Transactions20 > 0 || _Transactions21 > 0 || _TotalTransactions > 0 || _TotalSeconds > 0);
            }
        }

        internal bool Used028
        {
            get
            {
                return (_Used028 || _ToDoCount > 0);
            }
        }

        internal bool Used029
        {
            get
            {
                return (_Used029 || string.IsNullOrWhiteSpace(_EntryMode) == false);
            }
        }

        internal bool Used030
        {
            get
            {
                // Three inputs, one of them a HasValue test on the revision stamp, so any stored
                // stamp turns on section 030.
                return (_Used030 || string.IsNullOrWhiteSpace(_ApiTID) == false || _TerminalRevisionStamp.HasValue || string.IsNullOrWhiteSpace(_DeviceSerialNumber) == false);
            }
        }

        internal bool Used031
        {
            get
            {
                return (_Used031 || _Build > 0 || string.IsNullOrWhiteSpace(_BuildSuffix) == false);
            }
        }

        internal bool Used032
        {
            get
            {
                return (_Used032 || string.IsNullOrWhiteSpace(_WebServiceDesc) == false || string.IsNullOrWhiteSpace(_WebServiceURL) == false);
            }
        }

        internal bool Used033
        {
            get
            {
                return (_Used033 || _ProxyOperation > 0 || string.IsNullOrWhiteSpace(_ProxyIPAddress) == false || string.IsNullOrWhiteSpace(_ProxyNotes) == false);
            }
        }

        internal bool Used034
        {
            get
            {
                return (_Used034 || string.IsNullOrWhiteSpace(_ProxyMessage) == false);
            }
        }

        internal bool Used035
        {
            get
            {
                // Any positive key or sort key, or any non-blank type or detail, emits the whole
                // 4122-character section.
                return (_Used035 || (_ConfigKey > 0 || string.IsNullOrWhiteSpace(_ConfigType) == false || _ConfigSortKey > 0 || string.IsNullOrWhiteSpace(_ConfigDetail) == false));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the parsed number, or null when TryParse fails. That includes null, empty or
        /// out-of-range text such as "3000000000".
        /// </summary>
        internal int? GetInt(string value)
        {
            int i = 0;

            if (Int32.TryParse(value, out i))
                return i;

            return null;
        }

        /// <summary>
        /// DateTime.TryParse reads the text with the current culture's formats. Failure yields
        /// null, not the DateTime.MinValue the local variable holds.
        /// </summary>
        internal DateTime? GetDateTime(string value)
        {
            DateTime dt = DateTime.MinValue;

            if (DateTime.TryParse(value, out dt))
                return dt;

            return null;
        }

        #endregion

        /// <summary>
        /// Frames Content and advances the sequence. Two calls on unchanged values yield two frames
        /// that differ only in their sequence number, because the header timestamp is fixed on
        /// first read.
        /// </summary>
        public override string ToString()
        {
            // Content is built once, before the sequence moves, so the length written below
            // matches exactly the text appended after it.
            var content = Content;
            var buffer = new StringBuilder();

            // A blank body produces an empty string and leaves the sequence unchanged.
            if (string.IsNullOrWhiteSpace(content) == false)
            {
                _Sequence = _Sequence + 1;

                // Wraps from 99999999 back to 1, so the number always fits the eight-digit slot. 0
                // appears only before the first frame.
                if (_Sequence > 99999999)
                    _Sequence = 1;

                // Example: Serial 42, TelemetryKey 7, AlertType 0, no sections, first call. The
                // frame is STX, then TM2, then 00034, then 00000001, then T0000000004200070000
                // plus the 14-digit timestamp, then ETX: 52 characters in all.
                buffer.Append(STX);
                buffer.Append("TM");
                buffer.Append("2");
                // The length counts the body's characters, including one per FS, but not STX, the
                // tag, the length, the sequence or ETX. A bare 34-character header gives 00034.
                buffer.Append(content.Length.ToString().PadLeft(5, '0'));
                // Uses the property, so the value written is the one just stored in _Sequence,
                // eight digits wide.
                buffer.Append(Sequence.ToString().PadLeft(8, '0'));
                buffer.Append(content);
                buffer.Append(ETX);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Builds the body without touching the sequence. It reads through the public getters, so
        /// every backing field it touches is normalized and written back, and an unset TimeStamp is
        /// fixed on the first call.
        /// </summary>
        public string Content
        {
            get
            {
                var content = new StringBuilder();

                content.Append(ApiSignature);
                content.Append(ApiFormat);

                // The header is always written: ten-digit serial, four-digit key, four-digit alert
                // type and a 14-character timestamp. With the two leading characters it comes to
                // 34 characters.
                content.Append(Serial.ToString().PadLeft(10, '0'));
                content.Append(this.TelemetryKey.ToString().PadLeft(4, '0'));
                content.Append(AlertType.ToString().PadLeft(4, '0'));
                // The custom pattern writes the stored DateTime's own clock digits, with no offset
                // or zone marker.
                content.Append(TimeStamp.ToString("yyyyMMddHHmmss"));

                // Sections follow in ascending code order, each as FS, its three-digit code and
                // its fields. A section whose UsedNNN getter is false adds nothing, not even its
                // FS.
                if (Used000)
                {
                    content.Append(FS);
                    content.Append("000");
                    // Unpadded, so this section has no fixed length.
                    content.Append(Vendor);
                }

                if (Used001)
                {
                    content.Append(FS);
                    content.Append("001");
                    // Numeric fields use PadLeft then Substring, so MerchantId 5 becomes
                    // 0000000005. The getters never return a negative, so no minus sign enters a
                    // zero-padded field.
                    content.Append(MerchantId.ToString().PadLeft(10, '0').Substring(0, 10));
                    // String fields use PadRight then Substring, giving exactly the width: "Shop"
                    // becomes "Shop" plus 26 spaces, and a 35-character name keeps its first 30
                    // characters.
                    content.Append(Company.PadRight(30, ' ').Substring(0, 30));
                }

                if (Used002)
                {
                    content.Append(FS);
                    content.Append("002");
                    content.Append(Processor.PadRight(32, ' ').Substring(0, 32));
                }

                if (Used003)
                {
                    content.Append(FS);
                    content.Append("003");
                    content.Append(CardAbbreviation.PadRight(2, ' ').Substring(0, 2));
                    // Calling ToString on a string returns the same text, so this pads the invoice
                    // with leading zeros: "A17" becomes 0000000A17 and an empty invoice becomes
                    // ten zeros.
                    content.Append(Invoice.ToString().PadLeft(10, '0').Substring(0, 10));
                }

                if (Used004)
                {
                    content.Append(FS);
                    content.Append("004");
                    // Section 004 is 21 characters: 6, 9 and 6 digits. ElapsedSeconds 1234567
                    // keeps its leading six digits, 123456.
                    content.Append(ElapsedSeconds.ToString().PadLeft(6, '0').Substring(0, 6));
                    content.Append(Count.ToString().PadLeft(9, '0').Substring(0, 9));
                    content.Append(QueuedSeconds.ToString().PadLeft(6, '0').Substring(0, 6));
                }

                if (Used005)
                {
                    content.Append(FS);
                    content.Append("005");
                    // Section 005 is 14 characters: ten for NetSerial, four for NetSlot.
                    content.Append(NetSerial.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(NetSlot.ToString().PadLeft(4, '0').Substring(0, 4));
                }

                if (Used006)
                {
                    content.Append(FS);
                    content.Append("006");
                    content.Append(SqlServer.PadRight(16, ' ').Substring(0, 16));
                }

                if (Used007)
                {
                    content.Append(FS);
                    content.Append("007");
                    // Section 007 is 12 characters: four for TransBuild, eight for SchemaVersion.
                    content.Append(TransBuild.ToString().PadLeft(4, '0').Substring(0, 4));
                    content.Append(SchemaVersion.ToString().PadLeft(8, '0').Substring(0, 8));
                }

                if (Used008)
                {
                    content.Append(FS);
                    content.Append("008");
                    content.Append(ElapsedTicks.ToString().PadLeft(9, '0').Substring(0, 9));
                }

                if (Used009)
                {
                    content.Append(FS);
                    content.Append("009");
                    // The fixed part of section 009 is 31 characters (4, 3, 2, 10 and 12) before
                    // the message.
                    content.Append(AlertSlot.ToString().PadLeft(4, '0').Substring(0, 4));
                    content.Append(AlertSource.PadRight(3, ' ').Substring(0, 3));
                    content.Append(AlertLevel.ToString().PadLeft(2, '0').Substring(0, 2));
                    content.Append(AlertStationName.PadRight(10, ' ').Substring(0, 10));
                    content.Append(AlertCategory.PadRight(12, ' ').Substring(0, 12));
                    // AlertMessage ends the section with no width, so only the next FS or the end
                    // of the body marks where it stops.
                    content.Append(AlertMessage);
                }

                if (Used010)
                {
                    content.Append(FS);
                    content.Append("010");
                    // Section 010 is exactly two characters.
                    content.Append(DataCenter.PadRight(2, ' ').Substring(0, 2));
                }

                if (Used011)
                {
                    content.Append(FS);
                    content.Append("011");
                    content.Append(MachineName.PadRight(16, ' ').Substring(0, 16));
                }

                if (Used012)
                {
                    content.Append(FS);
                    content.Append("012");
                    content.Append(StationName.PadRight(16, ' ').Substring(0, 16));
                }

                if (Used013)
                {
                    content.Append(FS);
                    content.Append("013");
                    // Section 013 is exactly 45 characters.
                    content.Append(RegistrationName.PadRight(45, ' ').Substring(0, 45));
                }

                if (Used014)
                {
                    content.Append(FS);
                    content.Append("014");
                    // Section 014 is 96 characters: a 64-character name, then four eight-digit
                    // sizes.
                    content.Append(ZippedName.PadRight(64, ' ').Substring(0, 64));
                    content.Append(DataSizeInKB.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(DataSpaceAvailableInKB.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(LogSizeInKB.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(LogSpaceAvailableInKB.ToString().PadLeft(8, '0').Substring(0, 8));
                }

                if (Used015)
                {
                    content.Append(FS);
                    content.Append("015");
                    // Unpadded notes, so section 015's length follows the text.
                    content.Append(Notes);
                }

                if (Used016)
                {
                    content.Append(FS);
                    content.Append("016");
                    // Section 016 is 32 characters: two 16-character addresses.
                    content.Append(FirewallAddress.PadRight(16, ' ').Substring(0, 16));
                    content.Append(IPAddress.PadRight(16, ' ').Substring(0, 16));
                }

                if (Used017)
                {
                    content.Append(FS);
                    content.Append("017");
                    content.Append(DatabaseName.PadRight(32, ' ').Substring(0, 32));
                }

                if (Used018)
                {
                    content.Append(FS);
                    content.Append("018");
                    // Section 018 is 16 characters: two eight-digit values.
                    content.Append(DataAvailableInKB.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(DataMaximumAvailableInKB.ToString().PadLeft(8, '0').Substring(0, 8));
                }

                if (Used019)
                {
                    content.Append(FS);
                    content.Append("019");
                    // Section 019 is 40 characters: five eight-digit counters in declaration
                    // order.
                    content.Append(BatchCount.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(GlobalCount.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(RemovedVoids.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(VoidedTransactions.ToString().PadLeft(8, '0').Substring(0, 8));
                    content.Append(RemovedUserLogs.ToString().PadLeft(8, '0').Substring(0, 8));
                }

                if (Used020)
                {
                    content.Append(FS);
                    content.Append("020");
                    content.Append(TargetStation.PadRight(16, ' ').Substring(0, 16));
                }

                if (Used021)
                {
                    content.Append(FS);
                    content.Append("021");
                    // Section 021 is 50 characters: a 32-character name, a four-digit build and a
                    // 14-character timestamp.
                    content.Append(UtgFilename.PadRight(32, ' ').Substring(0, 32));
                    content.Append(UtgBuild.ToString().PadLeft(4, '0').Substring(0, 4));
                    // If only UtgFilename or UtgBuild was set, this read stores the current
                    // converted time in _LastSession, and later frames then repeat it.
                    content.Append(LastSession.ToString("yyyyMMddHHmmss"));
                }

                if (Used022)
                {
                    content.Append(FS);
                    content.Append("022");
                    content.Append(SourceStation.PadRight(16, ' ').Substring(0, 16));
                }

                if (Used024)
                {
                    content.Append(FS);
                    content.Append("024");
                    // The timestamp is the whole section. Reading it here fixes a value that was
                    // still unset.
                    content.Append(StartTimeStamp.ToString("yyyyMMddHHmmss"));
                }

                if (Used025)
                {
                    content.Append(FS);
                    content.Append("025");
                    // Six-digit error code, so 42 becomes 000042, followed by LongError with no
                    // width limit.
                    content.Append(PrimaryError.ToString().PadLeft(6, '0').Substring(0, 6));
                    content.Append(LongError);
                }

                if (Used026)
                {
                    content.Append(FS);
                    content.Append("026");
                    content.Append(CardNumberLast4.PadLeft(4, '0').Substring(0, 4));
                    // Hundredths formatted with the default double ToString: 12.5 becomes 1250 and
                    // then 00000000001250.
                    content.Append((DollarAmount * 100).ToString().PadLeft(14, '0').Substring(0, 14));
                }

                if (Used027)
                {
                    content.Append(FS);
                    content.Append("027");
                    // Writes Transactions1 through Transactions21, then TotalTransactions, each in
                    // ten digits, then TotalSeconds in 14: 234 characters in all.
                    content.Append(Transactions1.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions2.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions3.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions4.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions5.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions6.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions7.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions8.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions9.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions10.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions11.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions12.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions13.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions14.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions15.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions16.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions17.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions18.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions19.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions20.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(Transactions21.ToString().PadLeft(10, '0').Substring(0, 10));
                    content.Append(TotalTransactions.ToString().PadLeft(10, '0').Substring(0, 10));
                    // TotalSeconds 3.25 becomes 325 and then 00000000000325.
                    content.Append((TotalSeconds * 100).ToString().PadLeft(14, '0').Substring(0, 14));
                }

                if (Used028)
                {
                    content.Append(FS);
                    content.Append("028");
                    // Section 028 is exactly ten digits.
                    content.Append(ToDoCount.ToString().PadLeft(10, '0').Substring(0, 10));
                }

                if (Used029)
                {
                    content.Append(FS);
                    content.Append("029");
                    // The entry mode is appended as it is, so section 029 has no fixed length.
                    content.Append(EntryMode);
                }

                if (Used030)
                {
                    content.Append(FS);
                    content.Append("030");
                    // Section 030 is a 32-character identifier and a 14-character timestamp,
                    // followed by the device serial with no width.
                    content.Append(ApiTID.PadRight(32, ' ').Substring(0, 32));
                    content.Append(TerminalRevisionStamp.ToString("yyyyMMddHHmmss"));
                    content.Append(DeviceSerialNumber);
                }

                if (Used031)
                {
                    content.Append(FS);
                    content.Append("031");
                    // Four digits of Build and one literal space: five characters.
                    content.Append(Build.ToString().PadLeft(4, '0').Substring(0, 4));
                    content.Append(" ");
                }

                if (Used032)
                {
                    content.Append(FS);
                    content.Append("032");
                    // Section 032 is 115 characters: 15 of description, 100 of URL.
                    content.Append(WebServiceDesc.PadRight(15, ' ').Substring(0, 15));
                    content.Append(WebServiceURL.PadRight(100, ' ').Substring(0, 100));
                }

                if (Used033)
                {
                    content.Append(FS);
                    content.Append("033");
                    content.Append(ProxyOperation.ToString().PadLeft(4, '0').Substring(0, 4));
                    content.Append(ProxyIPAddress.PadRight(16, ' ').Substring(0, 16));
                    // Padding to 2048 means even empty notes add 2048 spaces once the section is
                    // on.
                    content.Append(ProxyNotes.PadRight(2048, ' ').Substring(0, 2048));
                }

                if (Used034)
                {
                    content.Append(FS);
                    content.Append("034");
                    // Section 034 is exactly 2048 characters.
                    content.Append(ProxyMessage.PadRight(2048, ' ').Substring(0, 2048));
                }

                if (Used035)
                {
                    content.Append(FS);
                    content.Append("035");
                    content.Append(ConfigKey.ToString().PadLeft(4, '0').Substring(0, 4));
                    content.Append(this.ConfigType.PadRight(16, ' ').Substring(0, 16));
                    content.Append(ConfigSortKey.ToString().PadLeft(6, '0').Substring(0, 6));
                    // The detail alone fills 4096 characters, so this section makes the body at
                    // least 4160 characters whenever it appears.
                    content.Append(this.ConfigDetail.PadRight(4096, ' ').Substring(0, 4096));
                }

                // The body has no trailing separator. The last section's final field runs to the
                // end of the string.
                return content.ToString();
            }
        }
    }
}
