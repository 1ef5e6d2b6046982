/*
 * Tests LicenceService: rejecting keys that are not validly signed, reading options from the
 * active licence, and the validity check on expiry. Valid licences are inserted as rows by
 * BaseDeTest.AjouterLicence, so no signed key is needed.
 */
using System;
using System.Linq;
using System.Text;
using PatientManager.Services;
using Xunit;

namespace PatientManager.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void UneCleNonSigneeParLeFournisseurEstRefusee()
        {
            using var context = BaseDeTest.Creer();
            var service = new LicenceService(context);
            // The payload is well formed, so only the signature check can reject this key.
            var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("PATIENTMANAGER|CLIENT|MACHINE|20991231|OPTS=STAT"));
            var signature = Convert.ToBase64String(new byte[256]);

            // An empty key, a key that is not base64, and a badly signed key are all refused.
            Assert.False(service.EnregistrerLicence("", "CLIENT", "Cabinet", "cabinet@example.org"));
            Assert.False(service.EnregistrerLicence("@@@.###", "CLIENT", "Cabinet", "cabinet@example.org"));
            Assert.False(service.EnregistrerLicence(payload + "." + signature, "CLIENT", "Cabinet", "cabinet@example.org"));

            // The one licence row comes from the seed data. Refused keys add none, and that row
            // does not make VerifierLicence pass.
            Assert.Equal(1, context.Licences.Count());
            Assert.False(service.VerifierLicence());
        }

        [Fact]
        public void LesOptionsSeLisentDansLaLicenceActive()
        {
            using var context = BaseDeTest.Creer();
            var service = new LicenceService(context);
            // With no active licence every option is absent.
            Assert.False(service.HasOption("STAT"));

            var licence = BaseDeTest.AjouterLicence(context, null);
            // A null options string also yields no options.
            Assert.False(service.HasOption("STAT"));

            // Options are trimmed, separated by ';' or ',' and compared case-insensitively, so "
            // stat " matches STAT and GYNECO matches "gyneco".
            licence.OptionsCsv = " stat ; GYNECO,CARDIO ";
            context.SaveChanges();
            Assert.True(service.HasOption("STAT"));
            Assert.True(service.HasOption("gyneco"));
            Assert.True(service.HasOption("CARDIO"));
            Assert.False(service.HasOption("PEDIATRE"));
        }

        [Fact]
        public void LaLicenceActiveNonExpireeEstValideEtControlee()
        {
            using var context = BaseDeTest.Creer();
            var service = new LicenceService(context);
            Assert.False(service.VerifierLicence());

            var licence = BaseDeTest.AjouterLicence(context, "STAT");
            var avant = DateTime.Now;
            Assert.True(service.VerifierLicence());
            // A successful check stamps DernierControle with the current time on the same tracked
            // licence.
            Assert.True(licence.DernierControle >= avant);
            Assert.Equal("cabinet@example.org", service.GetEmailDeLaLicence());

            // A past expiry date invalidates the licence even though EstActive is still true.
            licence.DateExpiration = DateTime.Now.AddDays(-1);
            context.SaveChanges();
            Assert.False(service.VerifierLicence());
        }
    }
}
