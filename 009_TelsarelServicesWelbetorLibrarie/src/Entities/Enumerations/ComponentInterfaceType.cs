/*
 * Lists the interface kinds a component can use, each pinned to an explicit, non-sequential number
 * that stored or exchanged values must match exactly.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum ComponentInterfaceType
    {
        Unknown = 0,
        TcpIp = 30,
        TcpIpSsl = 110,
        Utg4Cloud = 109,
        Utg4CloudSsl = 137,
        Http = 111,
        HttpSsl = 112,
        Rest = 154,
        MicrosApi = 114,
        SimphonyApi = 115,
        SerialApiAscii = 116,
        SerialApiBinary = 117,
        FileApi = 120,

        OraclePaymentInterface = 148,

        Opera = 158,

        TweenApi = 121,
    }
}
