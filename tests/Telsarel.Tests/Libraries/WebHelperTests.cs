/*
 * Exercises web helpers against a LoopbackHttpServer: downloading and parsing a product manifest,
 * joining URL path pieces, and string and Uri extension methods for query strings. Failed manifest
 * downloads come back as null rather than as exceptions.
 */
using Telsarel.Libraries.Aws;
using Telsarel.Libraries.Web;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class WebHelperTests
    {
        [Fact]
        public void ProductManifest_is_downloaded_and_parsed_and_failures_give_null()
        {
            const string manifest = "{\"Product\":[{\"Name\":\"Agent\",\"Version\":\"2.1\",\"DownloadLocation\":\"https://x/agent.zip\",\"GeneralAvailability\":true}]}";
            // The server answers 200 with the manifest only for /manifest.json; every other path
            // gets a 500 with an empty body.
            using (var server = new LoopbackHttpServer(r => r.Path == "/manifest.json" ? (200, manifest) : (500, "")))
            {
                var product = ProductManifestParser.GetProductManifest(server.Url + "manifest.json").Product[0];
                Assert.Equal("2.1", product.Version);
                Assert.True(product.GeneralAvailability);

                // A 500 response gives a null manifest and an empty string from the raw content
                // helper, and a blank URL also yields null instead of throwing.
                Assert.Null(ProductManifestParser.GetProductManifest(server.Url + "other"));
                Assert.Equal("", HttpClientHelper.GetContentsAsString(server.Url + "other"));
                Assert.Null(ProductManifestParser.GetProductManifest(" "));
            }
        }

        /// <summary>
        /// Exactly one slash joins the pieces whatever slashes they already carry, an empty piece
        /// adds nothing, and a piece starting with '?' is appended with no slash.
        /// </summary>
        [Theory]
        [InlineData(new[] { "a", "b" }, "a/b")]
        [InlineData(new[] { "a/", "/b" }, "a/b")]
        [InlineData(new[] { "a", "" }, "a")]
        [InlineData(new[] { "https://h/api/", "user-tokens", "?username=bob" }, "https://h/api/user-tokens?username=bob")]
        public void MergeRelativeUrlPaths_joins_with_single_slashes(string[] paths, string expected)
        {
            Assert.Equal(expected, UriHelpers.MergeRelativeUrlPaths(paths));
        }

        [Fact]
        public void Query_string_helpers_add_replace_remove_and_serialize()
        {
            // Adding a key that already exists replaces its value in place, so a stays first with
            // value 2; the space is form-encoded as '+'.
            var uri = "https://h/p?a=1".AddQueryStringParam("b", "x y").AddQueryStringParam("a", "2");
            Assert.Equal("https://h/p?a=2&b=x+y", uri);
            Assert.Equal("https://h/p?b=x+y", uri.RemoveQueryStringParam("a"));
            Assert.Equal("x y", new System.Uri(uri).GetQueryStringParamCollection()["b"]);
            // Properties with null values are left out of the serialized query string.
            Assert.Equal("A=1&B=x+y", new { A = 1, B = "x y", C = (string)null }.SerializeToQueryString());
            // A bare bucket name becomes a virtual-hosted S3 URL in the us-west-2 region.
            Assert.Equal("https://bucket.s3-us-west-2.amazonaws.com/", "bucket".ToUri());
        }
    }
}
