/*
 * Contract for REST calls by URI with a Guid access token and optional header string pairs; Get,
 * Post, Put and Patch return a T and take a returnObjectName, the last three also send a source
 * object, and Delete returns nothing.
 */
using System;
using System.Collections.Generic;

namespace Telsarel.Libraries.Rest
{
    public interface IShift4RestApiBase
    {
        T Get<T>(string uri, Guid accessToken, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);

        T Post<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);

        T Put<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);

        T Patch<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);
        
        void Delete(string uri, Guid accessToken, List<Tuple<string, string>> customHeaderList = null);
    }
}
