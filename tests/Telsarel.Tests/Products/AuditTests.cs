/*
 * Covers two entity helpers: SetAuditColumns, which stamps the updating user and a UTC time on an
 * IAuditedEntity, and ActivityRecord's SHA-1 hash over a file name plus record text. The hash
 * tests also show that a hashed record passes data-annotation validation and that ComputeHash
 * rejects null or empty input.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Products.Libraries.Entities;
using Xunit;

namespace Telsarel.Tests.Products
{
    public class AuditTests
    {
        /// <summary>
        /// Minimal IAuditedEntity so the extension can be tested without a real entity type.
        /// </summary>
        private class Entity : IAuditedEntity { public DateTime LastUpdatedAt { get; set; } public int LastUpdatedBy { get; set; } }

        [Fact]
        public void SetAuditColumns_stamps_user_and_utc_time()
        {
            var entity = new Entity();
            var before = DateTime.UtcNow;
            entity.SetAuditColumns(42);

            Assert.Equal(42, entity.LastUpdatedBy);
            Assert.Equal(DateTimeKind.Utc, entity.LastUpdatedAt.Kind);
            // The stamp must fall between the two UtcNow reads, which shows it is taken at call
            // time.
            Assert.InRange(entity.LastUpdatedAt, before, DateTime.UtcNow);
        }

        [Fact]
        public void ComputeAndSetHash_stores_the_sha1_of_file_name_and_record()
        {
            var record = new ActivityRecord();
            record.ComputeAndSetHash("activity.json", "{\"Id\":1}");

            // The hash is SHA-1 over the UTF-8 bytes of the file name followed directly by the
            // record text, with no separator between them.
            Assert.Equal(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("activity.json{\"Id\":1}")), record.Hash);
            Assert.True(Validator.TryValidateObject(record, new ValidationContext(record), null, true));
            // Hashing again with a different file name overwrites the stored hash.
            record.ComputeAndSetHash("other.json", "{\"Id\":1}");
            Assert.NotEqual(ActivityRecord.ComputeHash("activity.json", "{\"Id\":1}"), record.Hash);
        }

        [Theory]
        [InlineData(null, "{}")]
        [InlineData("", "{}")]
        [InlineData("f.json", null)]
        [InlineData("f.json", "")]
        public void ComputeHash_refuses_missing_input(string fileName, string record)
        {
            // Empty strings are refused with the same ArgumentNullException as nulls.
            Assert.Throws<ArgumentNullException>(() => ActivityRecord.ComputeHash(fileName, record));
        }
    }
}
