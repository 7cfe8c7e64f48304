/*
 * Covers two background jobs: the periodic new-mail check that raises a notice, and the update
 * check that fetches and verifies an installer. In the mail test, a first check records what is
 * already there and a new mail is then sent over SMTP. The last-check time is backdated and the
 * due checks run until the notice target is set. The update test points UpdateService at a local
 * URL through an environment variable, publishes manifests with Offer, and restores the variable
 * afterwards.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using MailKit.Net.Smtp;
using PelneVel.Models;
using PelneVel.Services;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class BackgroundTests
{
    [Fact]
    public async Task MailArrivingWhileTheProgramRunsRaisesTheNotice()
    {
        var alice = Alice();
        // With a one-minute interval, the backdated last-check time below makes the account due.
        alice.CheckIntervalMinutes = 1;
        await ResetAsync(alice);
        await AppendAsync(alice, "INBOX", Mail("bob@localhost", "Already here"));
        RunForm(async form =>
        {
            await CallAsync(form, "CheckNewMailAsync", alice); // the first check only learns what is there
            Assert.Null(Field<Form1.FolderRef?>(form, "_notifyTargetFolder"));

            using (var smtp = new SmtpClient())
            {
                // Bob sends to alice through the local SMTP server, so the mail arrives while the
                // form is running.
                await smtp.ConnectAsync("localhost", 1465, MailKit.Security.SecureSocketOptions.SslOnConnect);
                await smtp.AuthenticateAsync("bob@localhost", "bob123");
                var mail = Mail("bob@localhost", "Fresh");
                await smtp.SendAsync(mail);
            }
            // The interval has passed since the last look.
            Field<Dictionary<string, DateTime>>(form, "_lastMailCheck")[alice.Id] = DateTime.UtcNow.AddMinutes(-2);
            Call(form, "RunDueChecks");
            await Until(() => Field<Form1.FolderRef?>(form, "_notifyTargetFolder") != null);
            // The notice points at alice's All Mail folder.
            Assert.Equal((alice.Id, MailFolderKind.AllMail), (Field<Form1.FolderRef>(form, "_notifyTargetFolder").Account.Id, Field<Form1.FolderRef>(form, "_notifyTargetFolder").Kind));
            await Until(() => MailCache.Load(alice.Id, MailFolderKind.AllMail).Messages.Any(m => m.Subject == "Fresh"));
        }, alice);
    }

    private const string UpdateDir = "/tmp/pelnevel-update";

    /// <summary>
    /// Writes the installer and a JSON manifest naming it into UpdateDir. The hash defaults to the
    /// installer's SHA-256 as uppercase hex with the dashes removed; bytes 01 0A become "010A".
    /// </summary>
    private static UpdateService.UpdateInfo Offer(string version, byte[] installer, string? sha = null)
    {
        File.WriteAllBytes(Path.Combine(UpdateDir, "PelneVel-setup.exe"), installer);
        sha ??= BitConverter.ToString(SHA256.Create().ComputeHash(installer)).Replace("-", "");
        File.WriteAllText(Path.Combine(UpdateDir, "update.json"),
            $"{{\"Version\":\"{version}\",\"Notes\":\"\",\"NotesEn\":\"\",\"Url\":\"PelneVel-setup.exe\",\"Sha256\":\"{sha}\"}}");
        return new UpdateService.UpdateInfo { Version = version, Url = "PelneVel-setup.exe", Sha256 = sha };
    }

    [Fact]
    public async Task TheUpdateCheckFetchesAndVerifiesANewerVersionOnly()
    {
        // Saved here and put back in finally, so later tests see the original setting.
        string old = Environment.GetEnvironmentVariable("PELNEVEL_UPDATE_URL");
        try
        {
            Environment.SetEnvironmentVariable("PELNEVEL_UPDATE_URL", "http://127.0.0.1:8765/update.json");
            var installer = new byte[] { 1, 2, 3, 4 };
            Offer("9.0.0", installer);
            var info = await UpdateService.CheckAsync();
            Assert.Equal("9.0.0", info!.Version);
            Assert.Equal(installer, File.ReadAllBytes(await UpdateService.DownloadAsync(info)));

            // Offering exactly the running version yields no update.
            Offer(UpdateService.CurrentVersion.ToString(3), installer);
            Assert.Null(await UpdateService.CheckAsync());

            // A stated hash that does not match the downloaded bytes must make DownloadAsync throw
            // with the mismatch message.
            var tampered = Offer("9.0.0", installer, sha: new string('0', 64));
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => UpdateService.DownloadAsync(tampered));
            Assert.Equal(Loc.T("upd.hashMismatch"), error.Message);

            Environment.SetEnvironmentVariable("PELNEVEL_UPDATE_URL", "http://127.0.0.1:9/update.json");
            // When the manifest cannot be fetched, the HTTP error reaches the caller.
            await Assert.ThrowsAsync<HttpRequestException>(() => UpdateService.CheckAsync());
        }
        finally { Environment.SetEnvironmentVariable("PELNEVEL_UPDATE_URL", old); }
    }
}
