/*
 * Covers CallContextManager's per-call store of server errors and typed data, and Permission
 * tokens made of a key and a level joined by a single dot. Each error test first initializes the
 * errors container, then sets and reads errors through it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telsarel.Libraries;
using Telsarel.Libraries.Security;
using Telsarel.Libraries.ServerErrors;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class CallContextPermissionTests
    {
        /// <summary>
        /// ToString formats this code as 110.100.7, as the first test checks.
        /// </summary>
        private static readonly ErrorCode Code = new ErrorCode { Component = Components.Welbetor, SubComponent = SubComponents.Agent, Code = 7 };

        [Fact]
        public void Server_errors_set_during_a_call_are_collected_with_their_origin()
        {
            Assert.True(CallContextManager.TryInitializeServerErrorsContainer());
            Assert.True(CallContextManager.TrySetServerError(Code, "disk full", "details"));
            // Set from inside Task.Run and waited on, this error still lands in the same list,
            // after the first one.
            Task.Run(() => CallContextManager.TrySetServerError(Code, "from a task")).Wait();

            var errors = CallContextManager.TryGetServerErrors();
            Assert.Equal(new[] { "disk full", "from a task" }, errors.Select(e => e.Message));
            Assert.Equal("110.100.7", errors[0].ErrorCode.ToString());
            // MemberName is the calling test's name and LineNumber is positive, so the caller's
            // position is recorded with each error.
            Assert.Equal(nameof(Server_errors_set_during_a_call_are_collected_with_their_origin), errors[0].MemberName);
            Assert.True(errors[0].LineNumber > 0);

            Assert.True(CallContextManager.TryClearServerErrors());
            Assert.Empty(CallContextManager.TryGetServerErrors());
        }

        [Fact]
        public void Bad_server_errors_are_refused_and_data_reads_report_type_errors()
        {
            CallContextManager.TryInitializeServerErrorsContainer();
            // A message one character over MESSAGE_MAX_LENGTH and a code with only Component set
            // are both refused; the Empty check shows neither was stored.
            Assert.False(CallContextManager.TrySetServerError(Code, new string('m', CallContextManager.MESSAGE_MAX_LENGTH + 1)));
            Assert.False(CallContextManager.TrySetServerError(new ErrorCode { Component = 1 }, "no code"));
            Assert.Empty(CallContextManager.TryGetServerErrors());

            Assert.True(CallContextManager.TrySetData("Test.Count", 5));
            Assert.Equal(5, CallContextManager.GetData<int>("Test.Count", out var none));
            Assert.Null(none);
            // A missing key returns default 0 with a non-null error instead of throwing.
            Assert.Equal(0, CallContextManager.GetData<int>("Test.Missing", out var error));
            Assert.NotNull(error);
        }

        /// <summary>
        /// "." splits into two empty strings; more than one dot, or a blank token, gives null. Any
        /// token that parses turns back into itself through ToString.
        /// </summary>
        [Theory]
        [InlineData("Refunds.View", "Refunds", "View")]
        [InlineData(".", "", "")]
        [InlineData("a.b.c", null, null)]
        [InlineData(" ", null, null)]
        public void Permission_tokens_split_into_key_and_level(string token, string key, string level)
        {
            var permission = Permission.Deserialize(token);
            Assert.Equal(key, permission?.Key);
            Assert.Equal(level, permission?.Level);
            if (permission != null) { Assert.Equal(token, permission.ToString()); }
        }

        /// <summary>
        /// A whitespace level throws InvalidOperationException. IsValid ignores case, accepting
        /// "refunds" and "grant", and refuses unknown or empty names.
        /// </summary>
        [Fact]
        public void Permissions_are_created_from_known_keys_and_levels()
        {
            var permission = new Permission().CreatePermission(PermissionKeys.Refunds, PermissionLevels.Edit);
            Assert.Equal("Refunds.Edit", permission.AsPermissionKeyLevelToken());
            Assert.Throws<InvalidOperationException>(() => new Permission().CreatePermission(PermissionKeys.Refunds, " "));
            Assert.True(PermissionKeys.IsValid("refunds"));
            Assert.False(PermissionKeys.IsValid("Unknown"));
            Assert.True(PermissionLevels.IsValid("grant"));
            Assert.False(PermissionLevels.IsValid(""));
        }
    }
}
