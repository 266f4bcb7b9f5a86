using System;
using System.IO;
using System.Threading.Tasks;
using IxviVex;
using IxviVex.Configuration;
using IxviVex.Register;
using LicenseServerStandIn;
using Xunit;

namespace OneClickMerge.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public async Task RegisterAndTrial_AreRefusedWithAnErrorAndNoToken()
        {
            var server = new LicenseServer();
            server.Start();
            try
            {
                // A new GUID is passed on each call, so the two requests do not share that value.
                var registered = await Registrations.RegisterSerialNumber("ann@example.com", "SN-0001", Guid.NewGuid().ToString());
                var trial = await Registrations.StartTrial("ann@example.com", Guid.NewGuid().ToString());

                foreach (var r in new[] { registered, trial })
                {
                    Assert.False(string.IsNullOrWhiteSpace(r.error));
                    Assert.Null(r.token);
                    Assert.False(r.isActive);
                }
                // Each call must reach the server exactly once, as a POST to its own path, in call
                // order.
                Assert.Equal(new[] { "POST /register", "POST /trial" }, server.Received);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public async Task Register_WithNoServer_GivesAnErrorAndNoToken()
        {
            // No server is started in this test, so the request cannot connect and the error text
            // must say so.
            var r = await Registrations.RegisterSerialNumber("ann@example.com", "SN-0001", "p");

            Assert.Contains("could not be reached", r.error);
            Assert.Null(r.token);
        }

        [Fact]
        public void LoadToken_GivesNullWhenNothingSavedOrTokenDoesNotDecrypt()
        {
            // A unique product name keeps this test's token file apart from any real or earlier
            // one.
            string product = "ocm-test-" + Guid.NewGuid().ToString("N");
            string file = ActLibrary.getAppDataFileName(product + ".token");
            try
            {
                Assert.Null(Token.LoadToken(product));
                // Bytes that were not produced as a token are still saved to the file, but loading
                // them yields null instead of throwing.
                Token.SaveToken(product, Convert.ToBase64String(new byte[512]));
                Assert.True(File.Exists(file));
                Assert.Null(Token.LoadToken(product));
            }
            finally { File.Delete(file); }
        }
    }
}
