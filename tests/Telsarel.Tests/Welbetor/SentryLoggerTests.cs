/*
 * Drives SentryLogger through a real SentrySdk whose BeforeSend hook records events and drops
 * them, so nothing leaves the process. The test builds an extended-info file, reports one
 * exception with a custom tag and that file attached, then sends two messages under a limit of 2
 * per bucket. It checks that only two events pass and that the temp file can be deleted. The
 * Collection attribute keeps it from running in parallel with other tests in the same collection,
 * since the logger's limits are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Sentry;
using Telsarel.Services.Welbetor.Libraries;
using Xunit;

namespace Telsarel.Tests.Welbetor
{
    [Collection("SentryLogger")]
    public class SentryLoggerTests
    {
        [Fact]
        public void W6_reports_carry_tags_and_attachments_and_stop_at_the_rate_limit()
        {
            var sent = new List<(SentryEvent Event, SentryHint Hint)>();
            // The private static refill time is reached through reflection; resetting it to
            // MinValue before and after the test keeps rate-limit state from leaking between
            // tests.
            var refill = typeof(SentryLogger).GetField("_lastTimeMessagesLeftBucketFilled", BindingFlags.NonPublic | BindingFlags.Static);
            var agentFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "w6-" + Guid.NewGuid().ToString("N"))).FullName;
            using (SentrySdk.Init(o =>
            {
                o.Dsn = "https://public@127.0.0.1/1";
                o.SetBeforeSend((e, hint) =>
                {
                    // Only this test's reports: other tests' background threads may report to Sentry meanwhile.
                    if (e.Exception?.Message == "boom" || (e.Message?.Message ?? "").StartsWith("second") || (e.Message?.Message ?? "").StartsWith("dropped"))
                    {
                        lock (sent) { sent.Add((e, hint)); }
                    }
                    // Returning null drops every event, so nothing is sent to the configured
                    // loopback endpoint.
                    return null;
                });
            }))
            {
                // With two messages allowed, the exception and "second" fit and the third report
                // is dropped.
                SentryLogger.MaxMessagesPerBucket = 2;
                refill.SetValue(null, DateTime.MinValue);
                try
                {
                    // The extended-info file holds the given text and a system info section, and
                    // it is attached to the exception report below.
                    var extendedInfo = SentryLogger.CaptureExtendedInfo(agentFolder, agentFolder, "install failed");
                    Assert.Contains("install failed", File.ReadAllText(extendedInfo));
                    Assert.Contains("System Info", File.ReadAllText(extendedInfo));

                    SentryLogger.CaptureException(new InvalidOperationException("boom"), extendedInfo,
                        customTags: new Dictionary<string, string> { { SentryLogger.SentryVerificationIdTag, "ABCD1234" } });
                    SentryLogger.CaptureMessage("second");
                    SentryLogger.CaptureMessage("dropped by the rate limit");

                    // TryCleanTempFile deletes the attachment file once the report has been sent
                    // and returns true.
                    Assert.True(SentryLogger.TryCleanTempFile(extendedInfo, out var deletionException, 1));
                    Assert.False(File.Exists(extendedInfo));
                }
                finally
                {
                    // Restoring the defaults in finally keeps the lowered limit from affecting
                    // other tests.
                    SentryLogger.MaxMessagesPerBucket = SentryLogger.DEFAULT_MAX_MESSAGES_PER_BUCKET;
                    refill.SetValue(null, DateTime.MinValue);
                    Directory.Delete(agentFolder, true);
                }
            }

            Assert.Equal(2, sent.Count);
            var exception = sent[0];
            Assert.Equal("boom", exception.Event.Exception.Message);
            Assert.Equal("ABCD1234", exception.Event.Tags[SentryLogger.SentryVerificationIdTag]);
            // The method-name tag records the calling test method, so renaming the test changes
            // the expected value.
            Assert.Equal(nameof(W6_reports_carry_tags_and_attachments_and_stop_at_the_rate_limit), exception.Event.Tags[SentryLogger.SentryMethodNameTag]);
            // The file from CaptureExtendedInfo arrives as the only attachment.
            Assert.Single(exception.Hint.Attachments);
            Assert.Equal("second", sent[1].Event.Message.Message);
            // CaptureMessage reports at Info level.
            Assert.Equal(SentryLevel.Info, sent[1].Event.Level);
        }
    }
}
