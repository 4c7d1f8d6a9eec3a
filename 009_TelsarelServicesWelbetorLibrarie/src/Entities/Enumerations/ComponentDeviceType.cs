namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Several names deliberately share one value; converting a shared value to a string gives only
    /// one of the names, so never rely on ToString for these.
    /// </summary>
    public enum ComponentDeviceType
    {
        Unknown = 0,
        iPP320CAN = 1,
        iCM122RBA = 2,
        iMP352RBA = 3,
        iMP627RBA = 4,
        iMP657RBA = 5,
        iPP320RBA = 6,
        iPP350RBA = 7,
        iSC250RBA = 8,
        iSC350RBA = 9,
        iSC480RBA = 10,
        iWL250RBA = 11,
        iWL252RBA = 12,
        iWL258RBA = 13,
        iUP250RBA = 14,
        iUC285RBA = 15,
        L3000RBA = 16,
        /// <summary>
        /// Values are not in declaration order: 24 follows 16 here.
        /// </summary>
        L3600RBA = 24,
        L5000RBA = 17,
        L7000RBA = 18,
        L8000RBA = 19,
        /// <summary>
        ///  A.k.a. Link2500
        ///  This what the Hardware sends to RBA at boot up.
        ///  Link 2500 is the name by which it was known when it starts to ship worldwide
        ///  The term Link 2500 is being used interchangeably with it's counterpart L2500
        /// </summary>
        Link2500 = 20,
        /// <summary>
        /// Alias of Link2500, same value 20.
        /// </summary>
        LK2500iRBA = Link2500, // To stay consistent with other models with 'RBA' term
        /// <summary>
        ///  A.k.a. M5000
        ///  This what the Hardware sends to RBA at boot up.
        ///  Move 5000 is the name by which it was known when it starts to ship worldwide
        ///  The term Move 5000 is being used interchangeably with it's counterpart M5000
        /// </summary>
        Move5000 = 21,
        /// <summary>
        /// Alias of Move5000, same value 21.
        /// </summary>
        M5000RBA = Move5000, // To stay consistent with other models with 'RBA' term
        /// <summary>
        /// 22 and 23 come after the aliases; 24 is taken by L3600RBA above.
        /// </summary>
        Mx915P2PE = 22,
        Mx925P2PE = 23,
        /// <summary>
        ///  A.K.A SELF 2000
        /// </summary>
        Self2000 = 25,
        /// <summary>
        ///  A.K.A S2000
        /// </summary>
        S2000 = Self2000,
        /// <summary>
        ///  A.K.A SELF 2000 LE
        /// </summary>
        Self2000LE = 25,
        /// <summary>
        ///  A.K.A S2000 LE
        /// </summary>
        S2000LE = Self2000LE,
        /// <summary>
        ///  A.K.A SELF 3000
        /// </summary>
        Self3000 = 26,
        /// <summary>
        ///  A.K.A S3000
        /// </summary>
        S3000 = Self3000,
        /// <summary>
        ///  A.K.A SELF 4000
        /// </summary>
        Self4000 = 27,
        /// <summary>
        ///  A.K.A S4000
        /// </summary>
        S4000 = Self4000,
        /// <summary>
        ///  A.K.A SELF 4000 LE
        /// </summary>
        Self4000LE = 27,
        /// <summary>
        ///  A.K.A S4000 LE
        /// </summary>
        S4000LE = Self4000LE,
        /// <summary>
        ///  A.K.A SELF 5000
        /// </summary>
        Self5000 = 28,
        /// <summary>
        ///  A.K.A S5000
        /// </summary>
        S5000 = Self5000,
        /// <summary>
        ///  A.K.A SELF 5000 LE
        /// </summary>
        Self5000LE = 28,
        /// <summary>
        ///  A.K.A S5000 LE
        /// </summary>
        S5000LE = Self5000LE,
        /// <summary>
        ///  A.K.A SELF 7000/8000
        /// </summary>
        Self70008000 = 29,
        /// <summary>
        ///  A.K.A S7000/8000
        /// </summary>
        S70008000 = Self70008000
    }
}
