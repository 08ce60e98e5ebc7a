using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class ActivationServiceTests
    {
        [Fact]
        public void LicenceGateRefusesEveryCodeItCannotCheckWithItsServer()
        {
            Assert.False(ActivationService.ValidateAndActivate("   ").ok);

            var tooShort = ActivationService.ValidateAndActivate("ABC-DE");
            Assert.False(tooShort.ok);
            Assert.Contains("Code invalide", tooShort.error);
            // O and 0 are left out of the alphabet, so a code holding one is malformed.
            Assert.False(ActivationService.ValidateAndActivate("ABCD-E0").ok);

            // Well formed, but the activation server cannot be reached from here.
            var wellFormed = ActivationService.ValidateAndActivate("abcd-ef");
            Assert.False(wellFormed.ok);
            Assert.Contains("serveur", wellFormed.error);

            Assert.False(ActivationService.IsActivated());
            Assert.Equal("", ActivationService.GetActivatedCode());
        }
    }
}
