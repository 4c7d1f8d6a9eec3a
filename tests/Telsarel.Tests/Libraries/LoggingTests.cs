/*
 * Checks the sanitizing logger's masking of card numbers in messages and its per-property masks
 * and exclusions on logged objects. It also covers the lowering of errors soon after start, the
 * field masker's patterns, GUID masking, and a raw file logger that writes unmasked text. Capture
 * attaches an in-memory appender to the log4net repository of the logging assembly, runs the
 * action and keeps only this class's events. It then resets the configuration so appenders do not
 * carry over between tests.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Telsarel.Libraries.Logging;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class LoggingTests
    {
        public class Card
        {
            /// <summary>
            /// A 4*4 pattern keeps four leading and four trailing characters, and WriteToLog =
            /// false leaves Secret out of the rendered object entirely.
            /// </summary>
            [FieldMask("4*4")] public string Number { get; set; }
            [FieldMask("*")] public string Cvv { get; set; }
            [LogFormatter(WriteToLog = false)] public string Secret { get; set; }
            public Guid Id { get; set; }
        }

        private static LoggingEvent[] Capture(Action<ILog> act)
        {
            var repo = (Hierarchy)log4net.LogManager.GetRepository(typeof(Telsarel.Libraries.Logging.Logger).Assembly);
            var memory = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(repo, memory);
            try
            {
                act(LogManager.GetLogger(typeof(LoggingTests)));
                return memory.GetEvents().Where(e => e.LoggerName == typeof(LoggingTests).FullName).ToArray();
            }
            finally { repo.ResetConfiguration(); }
        }

        [Fact]
        public void Logger_masks_card_numbers_renders_arguments_and_holds_back_alerts_after_start()
        {
            var events = Capture(log =>
            {
                log.Info("paid with 4111111111111111 today");
                log.Info("card {0}", new Card { Number = "4111111111111111", Cvv = "123", Secret = "s", Id = Guid.Empty });
                log.Error("failed");
            });

            // Rendered messages carry a bracketed prefix, so only the tail after "] " is compared.
            Assert.EndsWith("] paid with 4111****************1111 today", events[0].RenderedMessage);
            Assert.EndsWith("] card Card{Number=4111********1111, Cvv=****************, Id=00000000-0000-0000-0000-000000000000}", events[1].RenderedMessage);
            // Within Telsarel:TimeToWaitBeforeRaisingAlerts (300 s) of process start, errors go out as INFO.
            Assert.Equal(Level.Info, events[2].Level);
        }

        [Theory]
        [InlineData("x 4111111111111111", "x 4111****************1111")]
        [InlineData("x 4111111111111", "x 4111****************1111")]
        [InlineData("x 41111111111111111111", "x 41111111111111111111")]
        [InlineData("id 123456789012", "id 123456789012")]
        public void Logger_masks_only_card_length_digit_runs(string message, string expected)
        {
            Assert.EndsWith("] " + expected, Capture(log => log.Warn(message)).Single().RenderedMessage);
        }

        [Theory]
        [InlineData("2*", "4111111111", "41********")]
        [InlineData("*3", "4111111111", "*******111")]
        [InlineData("2*2", "11223344-5566-7788-99aa-bbccddeeff00", "11******-****-****-****-**********00")]
        public void FieldMasker_keeps_the_pattern_ends(string pattern, string value, string expected)
        {
            var masker = new FieldMasker(new FieldMaskAttribute(pattern));
            Assert.Equal(expected, masker.Mask(typeof(Card).GetProperty(nameof(Card.Number)), new Card { Number = value }));
        }

        [Theory]
        [InlineData("")]
        [InlineData("44")]
        [InlineData("a*")]
        [InlineData("1*2*3")]
        public void FieldMasker_refuses_bad_patterns(string pattern)
        {
            Assert.ThrowsAny<ArgumentException>(() => new FieldMasker(new FieldMaskAttribute(pattern)));
        }

        [Fact]
        public void MaskGuid_keeps_only_outer_bytes_and_blanks_bad_input()
        {
            // Only the first and last two bytes of the GUID survive and the rest become zero,
            // while unparsable input becomes the empty GUID.
            Assert.Equal("11220000-0000-0000-0000-00000000ff00", "11223344-5566-7788-99aa-bbccddeeff00".MaskGuid());
            Assert.Equal(Guid.Empty.ToString(), "not a guid".MaskGuid());
        }

        [Fact]
        public void UnsanitizedRawFileLogger_writes_unmasked_lines_to_its_file_until_closed()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            try
            {
                var raw = new UnsanitizedRawFileLogger("raw-" + Guid.NewGuid(), "raw", file);
                raw.Info("card 4111111111111111 list {0}", new[] { 1, 2 });
                // CloseFile releases the file so it can be read and deleted, and a fresh logger
                // name is used for every run.
                raw.CloseFile();
                Assert.Contains("INFO ", File.ReadAllText(file));
                Assert.Contains("card 4111111111111111 list [1, 2]", File.ReadAllText(file));
            }
            finally { File.Delete(file); }
        }
    }
}
