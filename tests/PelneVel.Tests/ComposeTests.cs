/*
 * Tests composing: a new mail with an attachment sent through the main window, the addressing and
 * quoting of reply, reply-all and forward, and the checks that stop sending without valid
 * recipients. Fields are set by their names, and BuildMessage or SendAsync is invoked directly
 * where no server is needed. The end-to-end test reads the recipient's inbox and the sender's Sent
 * folder from the server.
 */
using System.IO;
using MimeKit;
using PelneVel.Forms;
using static PelneVel.Tests.Harness;

namespace PelneVel.Tests;

public class ComposeTests
{
    [Fact]
    public async Task ANewMailReachesTheRecipientWithItsAttachmentAndIsFiledInSent()
    {
        var alice = Alice();
        var bob = Bob();
        await ResetAsync(alice, bob);
        // A fixed name in the temp folder; the received attachment keeps that file name.
        string file = Path.Combine(Path.GetTempPath(), "plan.txt");
        File.WriteAllText(file, "the plan");
        RunForm(async form =>
        {
            OnModal("ComposeForm", dlg =>
            {
                Field<TextBox>(dlg, "_to").Text = "bob@localhost";
                Field<TextBox>(dlg, "_subject").Text = "Plan";
                Field<TextBox>(dlg, "_text").Text = "See the plan.";
                Field<ListBox>(dlg, "_attachments").Items.Add(file);
                Field<Button>(dlg, "_send").PerformClick();
            });
            // Opens the compose dialog, which the handler above fills and sends.
            Field<ToolStripItem>(form, "tsbCompose").PerformClick();
            Assert.Equal(Loc.T("st.emailSent"), Status(form));
            await Task.CompletedTask;
        }, alice);
        var received = await OnlyMessageAsync(bob, "INBOX");
        Assert.Equal(("Plan", "See the plan.", "plan.txt"), (received.Subject, received.TextBody.Trim(), received.Attachments.OfType<MimePart>().Single().FileName));
        Assert.Equal("Plan", (await OnlyMessageAsync(alice, "Sent")).Subject);
    }

    /// <summary>
    /// Builds a message from Carol with one attachment, a message id to reply to, dave in To, and
    /// erin and alice in Cc, with alice's address written with a capital A.
    /// </summary>
    private static MimeMessage Original()
    {
        var m = Mail("Carol <carol@example.com>", "Budget", "Numbers attached.\nBye", "budget.csv");
        m.MessageId = "orig@example.com";
        m.To.Add(MailboxAddress.Parse("dave@example.com"));
        m.Cc.Add(MailboxAddress.Parse("erin@example.com"));
        m.Cc.Add(MailboxAddress.Parse("Alice@localhost"));
        return m;
    }

    [Fact]
    public void RepliesAndForwardsAreAddressedAndQuoted()
    {
        var alice = Alice();
        var accounts = new List<PelneVel.Models.EmailAccount> { alice };
        RunOnUi(() => new ComposeForm(accounts, alice, Original(), ComposeForm.Mode.ReplyAll), async dlg =>
        {
            Assert.Equal("\"Carol\" <carol@example.com>, dave@example.com", Field<TextBox>(dlg, "_to").Text);
            // Alice's own address is left out of Cc despite the different case.
            Assert.Equal("erin@example.com", Field<TextBox>(dlg, "_cc").Text);
            Assert.Equal("Re: Budget", Field<TextBox>(dlg, "_subject").Text);
            // Each quoted line gets a "> " prefix and the lines are joined with CRLF.
            Assert.Contains("> Numbers attached.\r\n> Bye", Field<TextBox>(dlg, "_text").Text);
            var reply = (MimeMessage)Call(dlg, "BuildMessage", alice)!;
            // A reply points at the original message id and carries no attachments.
            Assert.Equal(("orig@example.com", 0), (reply.InReplyTo, reply.Attachments.Count()));
            await Task.CompletedTask;
        });
        RunOnUi(() => new ComposeForm(accounts, alice, Original(), ComposeForm.Mode.Reply), async dlg =>
        {
            Assert.Equal("\"Carol\" <carol@example.com>", Field<TextBox>(dlg, "_to").Text);
            Assert.Equal("", Field<TextBox>(dlg, "_cc").Text);
            await Task.CompletedTask;
        });
        RunOnUi(() => new ComposeForm(accounts, alice, Original(), ComposeForm.Mode.Forward), async dlg =>
        {
            Assert.Equal(("", "Fwd: Budget"), (Field<TextBox>(dlg, "_to").Text, Field<TextBox>(dlg, "_subject").Text));
            Assert.StartsWith(Loc.T("cf.quote.forwarded") + Loc.T("cf.quote.from") + "\"Carol\" <carol@example.com>", Field<TextBox>(dlg, "_text").Text);
            // A forward starts with no recipient, so one is set before building.
            Field<TextBox>(dlg, "_to").Text = "bob@localhost";
            var forward = (MimeMessage)Call(dlg, "BuildMessage", alice)!;
            // Unlike a reply, a forward keeps the original attachment and sets no In-Reply-To.
            Assert.Equal("budget.csv", forward.Attachments.OfType<MimePart>().Single().FileName);
            Assert.Null(forward.InReplyTo);
            await Task.CompletedTask;
        });
    }

    [Fact]
    public void SendingRefusesMissingAndBrokenAddresses()
    {
        var alice = Alice();
        RunOnUi(() => new ComposeForm(new List<PelneVel.Models.EmailAccount> { alice }, alice), async dlg =>
        {
            await CallAsync(dlg, "SendAsync");
            Assert.Equal(Loc.T("cf.st.needRecipient"), Field<Label>(dlg, "_status").Text);
            Field<TextBox>(dlg, "_to").Text = "bob@localhost, \"unterminated";
            await CallAsync(dlg, "SendAsync");
            // The parser's detail text varies, so only the part of the message that comes before
            // the detail is compared.
            Assert.StartsWith(Loc.T("cf.st.addressErr", ""), Field<Label>(dlg, "_status").Text);
        });
    }
}
