/*
 * Exercises the server-side security rules: password validation against settings and salted
 * history, lifespan checks, password expiry, and BusinessEntityProvisions reading through a Moq
 * mock of FortressDataAccess. Used builds each history entry with its own salt and algorithm
 * version, so a reuse check has to rehash the candidate for every entry. Provision failures
 * surface as FaultException<ServiceFault>, with a FaultType chosen by the data layer's exception
 * type.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.ServiceModel;
using Moq;
using Telsarel.Communication.Hosting;
using Telsarel.Fortress.Libraries;
using Telsarel.Fortress.Libraries.Common;
using Telsarel.Fortress.Libraries.Contracts;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Xunit;

namespace Telsarel.Tests.Fortress
{
    public class SecurityRulesTests
    {
        /// <summary>
        /// Every rule is on, so each failing password below is built to break one rule first.
        /// History enforcement covers the last two passwords.
        /// </summary>
        private static readonly PasswordSettings Settings = new PasswordSettings
        {
            MinimumNumberOfCharacters = 8, ContainsLetters = true, ContainsNumbers = true, ContainsUppercaseLetters = true,
            ContainsLowercaseLetters = true, ContainsSpecialCharacters = true, DoesNotContainUsername = true, EnforcePasswordHistoryForLastPasswords = 2
        };

        private static readonly User Alice = new User { Id = 7, Username = "alice", SaltAlgorithmVersion = SaltAlgorithmVersion.Sha2WithGuid };

        private static PasswordHistory Used(string password, SaltAlgorithmVersion version, int daysAgo)
        {
            string salt = Guid.NewGuid().ToString();
            return new PasswordHistory { Password = Passwords.ComputeHash(version, password.ToCharArray(), salt.ToCharArray()), Salt = salt, SaltAlgorithmVersion = version, ChangeDateTime = DateTime.UtcNow.AddDays(-daysAgo) };
        }

        [Fact]
        public void F2_passwords_lifespans_and_provisions_as_the_server_runs_them()
        {
            var history = new List<PasswordHistory> { Used("Old#Pass1", SaltAlgorithmVersion.Sha2WithGuid, 1), Used("Older#Pass1", SaltAlgorithmVersion.Original, 2) };
            Assert.True(Passwords.ValidatePassword(Settings, history, Alice, "New#Pass2".ToCharArray()).Result);
            // Older#Pass1 was hashed with the Original version while Alice uses Sha2WithGuid, yet
            // it is still found. The history check therefore uses each entry's own version and
            // salt.
            var reused = Passwords.ValidatePassword(Settings, history, Alice, "Older#Pass1".ToCharArray());
            Assert.False(reused.Result);
            Assert.Equal("The password has been used in the past. This is not allowed.", reused.Message);

            // A Window is alive between StartDate and EndDate. An Expiration whose EndDate passed
            // a minute ago is not.
            Assert.True(new Lifespan { LifeSpanType = LifespanType.Window, StartDate = DateTime.UtcNow.AddHours(-1), EndDate = DateTime.UtcNow.AddDays(1) }.IsAlive());
            Assert.False(new Lifespan { LifeSpanType = LifespanType.Expiration, EndDate = DateTime.UtcNow.AddMinutes(-1) }.IsAlive());

            var imageKey = Guid.NewGuid();
            var data = new Mock<FortressDataAccess>();
            // Provisions first look up the top-level root organization (Id 1) and read its
            // SingleSignOnTheme settings. The JSON in Value supplies the theme fields.
            data.Setup(d => d.retrieveTopLevelRootOrganization()).Returns(new Organization { Id = 1 });
            data.Setup(d => d.retrieveBusinessEntitySettings(1, 1, "SingleSignOnTheme", "Settings")).Returns(new BusinessEntitySettings
            {
                BusinessEntityId = 1, VersionKey = imageKey, Value = "{\"Id\":5,\"ApplicationGroupId\":1,\"PrimaryColor\":\"#112233\",\"PageTitle\":\"Sign in\"}"
            });
            // The entity GUID equals the settings' VersionKey, so BaseImageUrl is BaseImagePath,
            // "/", that key and a trailing "/".
            data.Setup(d => d.retrieveBusinessEntity(1)).Returns(new BusinessEntity { Id = 1, BaseImagePath = "https://images.example/be", GUID = imageKey });

            var theme = new BusinessEntityProvisions(data.Object, 20).retrieveBusinessEntitySingleSignOnGeneralSettingsProvisioned(null, "token", 42, 3, "4tress", "theme");
            // The theme reports the requested entity, 42, while ProvisionedBusinessEntityId names
            // 1, the root whose settings were actually used.
            Assert.Equal(42, theme.BusinessEntityId);
            Assert.Equal(1, theme.ProvisionedBusinessEntityId);
            Assert.Equal(5, theme.Id);
            Assert.Equal("#112233", theme.PrimaryColor);
            Assert.Equal("Sign in", theme.PageTitle);
            Assert.Equal($"https://images.example/be/{imageKey}/", theme.BaseImageUrl);
            Assert.Equal(imageKey.ToString(), theme.VersionKey);
        }

        /// <summary>
        /// Each input breaks the listed rule and no earlier one. "12345678#" also lacks uppercase
        /// and lowercase letters but is reported for missing letters, so the letter check comes
        /// first. "x#1ALiCEx" shows that the username match ignores case.
        /// </summary>
        [Theory]
        [InlineData("Ab#1", "The password must be at least 8 characters long.")]
        [InlineData("12345678#", "The password must contain at least one letter.")]
        [InlineData("Abcdefgh#", "The password must contain at least one number.")]
        [InlineData("abcdefg1#", "The password must contain at least one uppercase letter.")]
        [InlineData("ABCDEFG1#", "The password must contain at least one lowercase letter.")]
        [InlineData("Abcdefg12", "The password must contain at least one special character.")]
        [InlineData("x#1ALiCEx", "The password cannot contain the username.")]
        public void ValidatePassword_names_the_first_rule_broken(string password, string message)
        {
            var result = Passwords.ValidatePassword(Settings, new List<PasswordHistory>(), Alice, password.ToCharArray());
            Assert.False(result.Result);
            Assert.Equal(message, result.Message);
        }

        [Fact]
        public void ValidatePassword_checks_only_the_last_passwords_the_settings_name()
        {
            var history = new List<PasswordHistory> { Used("Oldest#1", SaltAlgorithmVersion.Original, 30), Used("Old#Pass1", SaltAlgorithmVersion.Sha2WithGuid, 1), Used("Older#Pass1", SaltAlgorithmVersion.Original, 2) };
            // Oldest#1 is the third most recent password, outside the two the settings enforce, so
            // reusing it is accepted.
            Assert.True(Passwords.ValidatePassword(Settings, history, Alice, "Oldest#1".ToCharArray()).Result);
        }

        /// <summary>
        /// Validate throws ArgumentException for each of these cases: an Undefined type, an
        /// Expiration with no EndDate or one ending 11 days out, and a Window that starts after it
        /// ends, spans 11 days or has no StartDate.
        /// </summary>
        [Theory]
        [InlineData(LifespanType.Undefined, null, 1)]
        [InlineData(LifespanType.Expiration, null, null)]
        [InlineData(LifespanType.Expiration, null, 11)]
        [InlineData(LifespanType.Window, 2, 1)]
        [InlineData(LifespanType.Window, 0, 11)]
        [InlineData(LifespanType.Window, null, 1)]
        public void Lifespan_validation_rejects_missing_or_too_long_dates(LifespanType type, int? startInDays, int? endInDays)
        {
            var now = DateTime.UtcNow;
            // Offsets are applied with ?? 0 and the null cases cleared afterwards, because a null
            // offset means the date is absent.
            var lifespan = new Lifespan { LifeSpanType = type, StartDate = now.AddDays(startInDays ?? 0), EndDate = now.AddDays(endInDays ?? 0) };
            if (startInDays == null) lifespan.StartDate = null;
            if (endInDays == null) lifespan.EndDate = null;
            Assert.Throws<ArgumentException>(() => lifespan.Validate());
        }

        [Theory]
        [InlineData(100, true)]
        [InlineData(10, false)]
        public void User_password_expires_after_the_organization_setting(int changedDaysAgo, bool expired)
        {
            var data = new Mock<FortressDataAccess>();
            data.Setup(d => d.retrieveBusinessEntitySettings(3, 2, "SecuritySettings", "PasswordSettings")).Returns(new BusinessEntitySettings { Value = "{\"PasswordExpiresAfter\":90}" });
            // The 400-day-old entry alone would mark both cases expired. Expiry therefore goes by
            // the later change against PasswordExpiresAfter of 90: 100 days ago is expired and 10
            // days ago is not.
            data.Setup(d => d.retrievePasswordHistory(7)).Returns(new List<PasswordHistory> { Used("a", SaltAlgorithmVersion.Original, 400), Used("b", SaltAlgorithmVersion.Original, changedDaysAgo) });
            var user = new User { Id = 7, BusinessEntityId = 3 };

            // The method returns true in both cases, so the verdict itself is read from
            // IsPasswordExpired.
            Assert.True(user.SetIsPasswordExpired(data.Object));
            Assert.Equal(expired, user.IsPasswordExpired);
        }

        /// <summary>
        /// AuthenticationException, AccessViolationException and ArgumentNullException each get
        /// their own FaultType, while InvalidOperationException falls to Unhandled.
        /// </summary>
        public static IEnumerable<object[]> Failures => new[]
        {
            new object[] { new AuthenticationException("no"), FaultType.Authentication },
            new object[] { new AccessViolationException("no"), FaultType.Access },
            new object[] { new ArgumentNullException("x"), FaultType.Argument },
            new object[] { new InvalidOperationException("no"), FaultType.Unhandled },
        };

        [Theory]
        [MemberData(nameof(Failures))]
        public void Provisions_turn_data_layer_failures_into_typed_faults(Exception failure, FaultType type)
        {
            var data = new Mock<FortressDataAccess>();
            // The first data call throws, so the fault comes straight from the data layer and
            // keeps its message.
            data.Setup(d => d.retrieveTopLevelRootOrganization()).Throws(failure);
            var provisions = new BusinessEntityProvisions(data.Object, 20);

            var fault = Assert.Throws<FaultException<ServiceFault>>(() => provisions.RetrieveProvisionedBusinessEntitySettings(null, "token", 1, 1, "p", "a", "g", "n"));
            Assert.Equal(type, fault.Detail.Type);
            Assert.Equal(failure.Message, fault.Detail.Message);
        }

        [Theory]
        [InlineData(" ", 1, 1)]
        [InlineData("token", 0, 1)]
        [InlineData("token", 1, 0)]
        public void Provisions_reject_missing_arguments_before_any_data_access(string token, int businessEntityId, int applicationGroupId)
        {
            // A strict mock throws on any call without a setup. These faults therefore show that a
            // blank token or a zero id is refused before FortressDataAccess is touched.
            var data = new Mock<FortressDataAccess>(MockBehavior.Strict);
            var fault = Assert.Throws<FaultException<ServiceFault>>(() => new BusinessEntityProvisions(data.Object, 20).RetrieveProvisionedBusinessEntitySettings(null, token, businessEntityId, applicationGroupId, "p", "a", "g", "n"));
            Assert.Equal(FaultType.Argument, fault.Detail.Type);
        }
    }
}
