/*
 * Exercises a range of library helpers, most of them over the 25 Row records: query building and
 * paging, collections and trees, caching and retry, and string, JSON, certificate-name and date
 * extensions. Each test stands alone, and the static Rows list is only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telsarel.Libraries.Caching;
using Telsarel.Libraries.Certificates;
using Telsarel.Libraries.Collections;
using Telsarel.Libraries.Databases.Filtering;
using Telsarel.Libraries.Dates;
using Telsarel.Libraries.Reliability;
using Telsarel.Libraries.Utilities;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class DataHelperTests
    {
        public class Row { public int Id { get; set; } public string Name { get; set; } public int ParentId { get; set; } }

        /// <summary>
        /// ParentId uses integer division: ids 1 to 4 get 0, 5 to 9 get 1, 10 to 14 get 2, and 25
        /// alone gets 5.
        /// </summary>
        private static readonly List<Row> Rows = Enumerable.Range(1, 25).Select(i => new Row { Id = i, Name = "row" + i, ParentId = i / 5 }).ToList();

        /// <summary>
        /// Page 2 of 10 rows sorted by Id desc holds 15 down to 6. Page -1 and size 0 are
        /// normalized, order "a" sorts ascending, and Name sorts as strings, so row10 and row11
        /// follow row1. Page 3 of 50-row pages lies past the 25 rows, yet the result still starts
        /// at ids 1, 2, 3, ascending when no order is given.
        /// </summary>
        [Theory]
        [InlineData("2", "10", "Id", "desc", new[] { 15, 14, 13 })]
        [InlineData("-1", "0", "Name", "a", new[] { 1, 10, 11 })]
        [InlineData("3", "50", "Id", null, new[] { 1, 2, 3 })]
        public void GetPage_sorts_normalizes_and_takes_one_page(string page, string size, string column, string order, int[] firstIds)
        {
            var result = Rows.AsQueryable().GetPage(new PagingParameters(column, order, page, size)).Select(r => r.Id).ToArray();
            Assert.Equal(firstIds, result.Take(3));
        }

        [Fact]
        public void GetPage_refuses_missing_or_injected_sort_columns()
        {
            Assert.Throws<ArgumentException>(() => new PagingParameters(" ", "asc", "1", "10"));
            // ToList sits inside the lambda, so a throw counts whether it comes from GetPage or
            // from enumeration; a column with ";" and an unknown column are both refused.
            Assert.Throws<ArgumentException>(() => Rows.GetPage(new PagingParameters("Id; drop", "asc", 1, 10)).ToList());
            Assert.Throws<ArgumentException>(() => Rows.GetPage(new PagingParameters("Nope", "asc", 1, 10)).ToList());
        }

        [Fact]
        public void Query_predicates_become_a_parameterized_dynamic_linq_where_clause()
        {
            var predicates = JsonConvert.DeserializeObject<List<Predicate>>(
                "[{\"PropertyName\":\"Id\",\"Operator\":\"gte\",\"Value\":\"10\",\"TypeHint\":\"integer\"}," +
                "{\"Operator\":\"or\",\"Value\":[{\"PropertyName\":\"Name\",\"Operator\":\"like\",\"Value\":\"1%=\"},{\"PropertyName\":\"ParentId\",\"Operator\":\"eq\",\"Value\":4}]}]");
            var parameters = new List<object>();
            // Values are collected into parameters, passed by ref, with placeholders numbered @0,
            // @1, @2 in order.
            var (where, values) = Query.ToEntityFrameworkWhereClause(predicates, ref parameters);

            Assert.Equal("Id >= @0 AND (Name.Contains(@1) OR ParentId = @2)", where);
            // The integer hint turns "10" into int 10, the like value "1%=" reaches Contains as
            // "1", and the JSON number 4 deserialized into object arrives as a long, hence 4L.
            Assert.Equal(new object[] { 10, "1", 4L }, values);
            // Trace: Id >= 10 and (name contains 1 or ParentId is 4). Ids 10 to 19 match by name,
            // 20 to 24 by parent 4, and 25 fails both.
            Assert.Equal(new[] { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 }, Rows.AsQueryable().Where(where, values).Select(r => r.Id).ToArray());
        }

        /// <summary>
        /// Refused cases: an unknown operator, a missing operator, a property name carrying code, a
        /// non-integer under the integer hint, a blank value, and an "and" group. ThrowsAny accepts
        /// any exception type.
        /// </summary>
        [Theory]
        [InlineData("[{\"PropertyName\":\"Id\",\"Operator\":\"nope\",\"Value\":\"1\"}]")]
        [InlineData("[{\"PropertyName\":\"Id\",\"Value\":\"1\"}]")]
        [InlineData("[{\"PropertyName\":\"Id) || true || (Id\",\"Operator\":\"eq\",\"Value\":\"1\"}]")]
        [InlineData("[{\"PropertyName\":\"Id\",\"Operator\":\"eq\",\"Value\":\"x\",\"TypeHint\":\"integer\"}]")]
        [InlineData("[{\"PropertyName\":\"Id\",\"Operator\":\"eq\",\"Value\":\" \"}]")]
        [InlineData("[{\"Operator\":\"and\",\"Value\":[{\"PropertyName\":\"Id\",\"Operator\":\"eq\",\"Value\":1}]}]")]
        public void Query_refuses_bad_predicates(string json)
        {
            var parameters = new List<object>();
            Assert.ThrowsAny<Exception>(() => Query.ToEntityFrameworkWhereClause(JsonConvert.DeserializeObject<List<Predicate>>(json), ref parameters));
        }

        [Fact]
        public void Concurrent_collections_take_parallel_writers()
        {
            var list = new ConcurrentList<int>();
            var set = new ConcurrentHashSet<int>();
            // All 1000 parallel adds land in the list, and the set keeps the 100 distinct values
            // of i % 100.
            Parallel.For(0, 1000, i => { list.Add(i); set.Add(i % 100); });
            Assert.Equal(1000, list.Count);
            Assert.Equal(100, set.Count);
            Assert.True(list.Remove(5));
            // 5 was added only once, so after Remove it is no longer found.
            Assert.Equal(-1, list.IndexOf(5));
        }

        [Fact]
        public void Trees_are_built_from_parent_keys_and_searched_as_a_forest()
        {
            var nodes = Rows.Take(12).ToDictionary(r => r.Id, r => new TreeNode<Row>(r));
            // No node among the first 12 has id 0, so ids 1 to 4 come back as roots.
            TreeNode<Row>.BuildTree(nodes, r => r.ParentId, out var roots);
            var forest = new Forest<Row>(roots);

            Assert.Equal(new[] { 1, 2, 3, 4 }, roots.Select(r => r.Payload.Id));
            Assert.Equal(new[] { 5, 6, 7, 8, 9 }, nodes[1].GetChildren().Select(n => n.Payload.Id));
            // The selector returns the node to keep or null; the ids are sorted because the search
            // order is not asserted here.
            Assert.Equal(new[] { 10, 11, 12 }, forest.FindNodes(n => n.Payload.Id >= 10 ? n : null).Select(n => n.Payload.Id).OrderBy(i => i));
            // includeSelf lets root 1 match, and it comes before its child 5.
            Assert.Equal(new[] { 1, 5 }, forest.FindNodes(n => n.Payload.Id % 5 == 0 || n.Payload.Id == 1 ? n : null, includeSelf: true).Select(n => n.Payload.Id).Take(2));
            // Node 12 has no children among the 12 nodes, so it is a leaf under node 2.
            Assert.Contains(nodes[12], nodes[2].GetLeaves());
        }

        [Fact]
        public void MethodCache_returns_copies_per_method_and_arguments()
        {
            var cache = new MethodCache();
            var key = new (string, dynamic)[] { ("id", Guid.NewGuid()) };
            // The entry added with 0 is never returned, while the one added with 60 is.
            cache.AddToCache(typeof(Row), "Get", key, new Row { Id = 1 }, 60);
            cache.AddToCache(typeof(Row), "NotCached", key, new Row { Id = 2 }, 0);

            var cached = (Row)cache.GetFromCache(typeof(Row), "Get", key);
            Assert.Equal(1, cached.Id);
            // Changing the returned object leaves the cached Id at 1, so each read gets its own
            // copy.
            cached.Id = 9;
            Assert.Equal(1, ((Row)cache.GetFromCache(typeof(Row), "Get", key)).Id);
            Assert.Null(cache.GetFromCache(typeof(Row), "NotCached", key));
            // Arguments with another GUID miss the cache.
            Assert.Null(cache.GetFromCache(typeof(Row), "Get", new (string, dynamic)[] { ("id", Guid.NewGuid()) }));
        }

        [Fact]
        public void MethodExecution_retries_until_success_and_stops_on_non_retryable_errors()
        {
            var tries = 0;
            // The call fails twice with TimeoutException and succeeds on the third of 3 allowed
            // attempts.
            Assert.Equal("ok", MethodExecution.ExecuteWithThrottledRetry(() => ++tries < 3 ? throw new TimeoutException() : "ok", 3, 1));
            Assert.Equal(3, tries);

            var aggregate = Assert.Throws<AggregateException>(() => MethodExecution.ExecuteWithThrottledRetry(() => throw new TimeoutException(), 2, 1));
            // The AggregateException holds one inner exception per failed attempt.
            Assert.Equal(2, aggregate.InnerExceptions.Count);

            tries = 0;
            // NonRetryableException stops after a single try, and its inner
            // InvalidOperationException is what surfaces.
            Assert.Throws<InvalidOperationException>(() => MethodExecution.ExecuteWithThrottledRetry(() => { tries++; throw new NonRetryableException("stop", new InvalidOperationException()); }, 3, 1));
            Assert.Equal(1, tries);
            // The Try variant returns false and hands the AggregateException out through error.
            Assert.False(MethodExecution.TryExecuteWithThrottledRetry(() => throw new TimeoutException(), out var error, 1, 1));
            Assert.IsType<AggregateException>(error);
        }

        /// <summary>
        /// Pfx and P12 keep their own extension. Crt uses .crt for the public key and .key for the
        /// private one. Pem adds a -pub or -pri suffix unless both keys are included.
        /// </summary>
        [Theory]
        [InlineData(CertificateFormat.Pfx, KeyVisibility.PrivateKeyOnly, "server.pfx")]
        [InlineData(CertificateFormat.P12, KeyVisibility.Both, "server.p12")]
        [InlineData(CertificateFormat.Crt, KeyVisibility.PublicKeyOnly, "server.crt")]
        [InlineData(CertificateFormat.Crt, KeyVisibility.PrivateKeyOnly, "server.key")]
        [InlineData(CertificateFormat.Pem, KeyVisibility.Both, "server.pem")]
        [InlineData(CertificateFormat.Pem, KeyVisibility.PublicKeyOnly, "server-pub.pem")]
        [InlineData(CertificateFormat.Pem, KeyVisibility.PrivateKeyOnly, "server-pri.pem")]
        public void Certificate_file_names_follow_format_and_key_visibility(CertificateFormat format, KeyVisibility visibility, string expected)
        {
            Assert.Equal(expected, BaseCertificate.GetCertificateFilename("server", format, visibility));
        }

        [Fact]
        public void String_json_and_date_extensions()
        {
            // The script element and its content are removed and the p element stays; the output
            // is still URL-encoded, as the "a b" case shows.
            Assert.Equal("<p>hi</p>", System.Web.HttpUtility.UrlDecode("%3Cp%3Ehi%3Cscript%3Ealert(1)%3C%2Fscript%3E%3C%2Fp%3E".SanitizeUrlEncodedHTMLString()));
            Assert.Equal("a%20b", "a b".SanitizeUrlEncodedHTMLString());
            // Text between "[" and "]" is passed to the callback as a key and replaced, brackets
            // included, by what it returns.
            Assert.Equal("x=1 y=2", "x=[a] y=[b]".AdvancedFindReplace("[", "]", k => k == "a" ? "1" : "2"));
            // Pairs split on ";" with spaces around "=" trimmed; a second "=" in a pair makes
            // extraction fail.
            Assert.True("k1=v1; k2 = v2;".TryExtractKeyValuePairs(out var pairs));
            Assert.Equal("v2", pairs[1].Value);
            Assert.False("k1=v1=x".TryExtractKeyValuePairs(out _));
            // Digits are read in pairs from the right, so "12345" gives 1, 23, 45; a non-digit
            // throws ArgumentException.
            Assert.Equal(new byte[] { 1, 23, 45 }, "12345".ToBinaryByteArray());
            Assert.Throws<ArgumentException>(() => "12a4".ToBinaryByteArray());
            Assert.True("abc123".TryValidateStringWithRegex("^[a-z0-9]+$"));
            // Keys are sorted at every depth, including inside objects within arrays, ignoring
            // case: B comes before c and x before Y, where ordinal order would put Y first.
            Assert.Equal("{\"a\":{\"B\":1,\"c\":[{\"x\":1,\"Y\":2}]},\"z\":0}", "{\"z\":0,\"a\":{\"c\":[{\"Y\":2,\"x\":1}],\"B\":1}}".NormalizeJson());
            Assert.True("{\"Id\":4}".TryDeserializeFromJson(out Row row) && row.Id == 4);
            Assert.False("{".TryDeserializeFromJson(out Row _));
            // A time two minutes back counts as elapsed for 1.0, and the current time does not for
            // 60.
            Assert.True(DateTime.UtcNow.SubtractMinutes(2).HasElapsed(1.0));
            Assert.False(DateTime.UtcNow.HasElapsed(60));
            // Going two months back from the first of a month keeps the day as the first.
            Assert.Equal(new DateTime(2024, 1, 1), new DateTime(2024, 3, 1).SubtractMonths(2));
            // ToPacific uses the Windows id "Pacific Standard Time", which Mono on Linux does not know.
            var pacific = Type.GetType("Mono.Runtime") != null ? "America/Los_Angeles" : DateTimeExtensions.PACIFIC_STANDARD_TIME_NAME;
            // A January instant at 20:00 UTC becomes 12:00, eight hours behind; DateTime equality
            // ignores Kind, so the comparison passes.
            Assert.Equal(new DateTime(2024, 1, 15, 12, 0, 0), new DateTime(2024, 1, 15, 20, 0, 0, DateTimeKind.Utc).ToTimeZone(pacific));
        }
    }
}
