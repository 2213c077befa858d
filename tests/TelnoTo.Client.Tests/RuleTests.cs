/*
 * Checks helpers of the client without rendering: how a profile's database and upload-service
 * names are pulled out of the stored values, and which patterns the regex validation attribute
 * accepts.
 */
using AutoMapper;
using TelnoTo.Client.Models;
using TelnoTo.Client.Services;
using TelnoTo.Client.Validation;
using Xunit;

namespace TelnoTo.Client.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Built directly with a bare HttpClient and an empty mapper configuration, since these
        /// tests only call the name-extraction methods.
        /// </summary>
        private static readonly ProfileService Profiles = new(new HttpClient(), new MapperConfiguration(cfg => { }).CreateMapper());

        /// <summary>
        /// A connection string yields its Database value and a key vault address its secret name;
        /// other input gives the fixed text or comes back whole.
        /// </summary>
        [Theory]
        [InlineData("Server=db.example,1433;Database=Customer01;User Id=reader;Password=x;", "Customer01")]
        [InlineData("https://kv-ab-customer-eu.vault.example/secrets/Customer02Db/0a1b2c", "Customer02Db")]
        [InlineData("plain value", "Not SelreFen KeyVault")]
        [InlineData("Server=db.example;Database=Customer03;", "Server=db.example;Database=Customer03;")]
        public void ExtractDatabaseName_TakesTheNameFromConnectionStringOrKeyVaultAddress(string stabibaseDb, string expected)
        {
            Assert.Equal(expected, Profiles.ExtractDatabaseName(new ProfileModel { StabibaseDb = stabibaseDb }));
        }

        [Theory]
        [InlineData("https://upload.example/services/customer-one", "customer-one")]
        [InlineData("customer-two", "customer-two")]
        public void ExtractUploadServiceName_TakesTheLastPathSegment(string uploadService, string expected)
        {
            Assert.Equal(expected, Profiles.ExtractUploadServiceName(new ProfileModel { UploadService = uploadService }));
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("  ", false)]
        [InlineData("(unclosed", false)]
        [InlineData(@"^(\d+)_(\w+)$", true)]
        public void IsRegex_AcceptsOnlyParsablePatterns(string pattern, bool valid)
        {
            Assert.Equal(valid, new IsRegexAttribute().IsValid(pattern));
        }
    }
}
