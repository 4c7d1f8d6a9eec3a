using System;

namespace Telsarel.Libraries.Mapping
{
    /// <summary>
    /// Both = 3 is Source | Destination, so HasFlag(Source) is true for Both.
    /// The named members after Both say the same from the member's side: outbound ones map
    /// only from this member (Source), inbound ones only into it (Destination).
    /// </summary>
    [Flags]
    public enum MappingDirection
    {
        None = 0,
        Source = 1,
        Destination = 2,
        Both = 3,
        Out = Source,
        ToCounterpart = Source,
        FromEntityToPersistenceOrCounterpart = Source,
        FromCounterpart = Destination,
        FromPersistenceOrExplicitlyToEntity = Destination,
        FromDb = Destination,
        Bidirectional = Both,
        OnlyViaExplicitMapping = None
    }
}
