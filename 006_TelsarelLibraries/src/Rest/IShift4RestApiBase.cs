/*
 * Contract for a JSON REST client: one GET call, three body-carrying calls that return T, a DELETE
 * with no result, and a query-string builder. Each request takes a Guid access token and optional
 * name/value header pairs, and returnObjectName picks one property out of the response before it
 * is deserialized.
 */
using System;
using System.Collections.Generic;

namespace Telsarel.Libraries.Rest {
    public interface IShift4RestApiBase {
        bool UseCamelCasePropertyNamesInBody { get; set; }

        bool UseIsoDateFormat { get; set; }

        void Delete(string uri, Guid accessToken, List<Tuple<string, string>> customHeaderList = null);
        T Get<T>(string uri, Guid accessToken, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);
        string GetQueryString(Dictionary<string, string> queryParams);
        T Patch<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);
        T Post<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);
        T Put<T>(string uri, Guid accessToken, object source, string returnObjectName, List<Tuple<string, string>> customHeaderList = null);
    }
}
