using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Connect.Email;
using Dratavo.Connect.Email.DataStructures;
using MimeKit;
using Xunit;

namespace Dratavo.Connect.DataStructures.Tests;

public class EmailTests
{
    /// <summary>A tiny SMTP server on 127.0.0.1 that accepts every message and keeps what it got.</summary>
    private sealed class SmtpResponder : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public SmtpResponder()
        {
            listener.Start();
            Session = Task.Run(ServeAsync);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Task Session { get; }

        public List<string> Recipients { get; } = new List<string>();

        public List<MimeMessage> Messages { get; } = new List<MimeMessage>();

        private async Task ServeAsync()
        {
            using var client = await listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII);
            using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            await writer.WriteLineAsync("220 localhost ready");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "EHLO" || verb == "HELO")
                {
                    await writer.WriteLineAsync("250 localhost");
                }
                else if (verb == "RCPT")
                {
                    Recipients.Add(line.Substring(line.IndexOf('<') + 1).TrimEnd('>'));
                    await writer.WriteLineAsync("250 OK");
                }
                else if (verb == "DATA")
                {
                    await writer.WriteLineAsync("354 go ahead");
                    var data = new StringBuilder();
                    while ((line = await reader.ReadLineAsync()) != ".")
                    {
                        data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    }
                    Messages.Add(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(data.ToString()))));
                    await writer.WriteLineAsync("250 queued");
                }
                else if (verb == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    return;
                }
                else
                {
                    await writer.WriteLineAsync("250 OK");
                }
            }
        }

        public void Dispose() => listener.Stop();
    }

    private static SmtpEmailConfig Config(int port) =>
        new SmtpEmailConfig("127.0.0.1", port, EmailAuthenticationType.None, null, null, null, null, null, false, null);

    [Fact]
    public async Task Message_with_attachment_is_sent_through_the_smtp_server()
    {
        using var smtp = new SmtpResponder();
        var builder = new EmailMessageBuilder();
        builder.AddSender("connect@example.com");
        builder.AddRecipients([" ops@example.com ", "admin@example.com"]);
        builder.SetSubject("Daily report");
        builder.SetTextBody("See the attached report.");
        builder.AddAttachments(new Dictionary<string, Stream> { ["report.csv"] = new MemoryStream(Encoding.UTF8.GetBytes("device,status\r\np1,online\r\n")) });

        await new EmailSender().SendAsync([builder.GetEmailMessage()], Config(smtp.Port));
        await smtp.Session;

        Assert.Equal(["ops@example.com", "admin@example.com"], smtp.Recipients);
        var message = Assert.Single(smtp.Messages);
        Assert.Equal("Daily report", message.Subject);
        Assert.Equal("connect@example.com", message.From.Mailboxes.Single().Address);
        Assert.Equal("See the attached report.", message.TextBody.Trim());
        var attachment = Assert.IsType<MimePart>(Assert.Single(message.Attachments));
        Assert.Equal("report.csv", attachment.FileName);
    }

    [Fact]
    public async Task Invalid_recipient_stops_the_send_and_staged_files_are_removed()
    {
        using var smtp = new SmtpResponder();
        var file = Path.Combine(Path.GetTempPath(), $"staged-{Guid.NewGuid():N}.txt");
        File.WriteAllText(file, "x");
        var message = new EmailMessage(["not an address"], "Subject", "Body", null, "connect@example.com", null, [file]);

        await Assert.ThrowsAsync<ArgumentException>(() => new EmailSender().SendAsync([message], Config(smtp.Port)));

        Assert.Empty(smtp.Messages);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task Batch_of_messages_with_equally_named_attachments_is_sent_in_full()
    {
        using var smtp = new SmtpResponder();
        var messages = new List<EmailMessage>();
        foreach (var recipient in new[] { "ops@example.com", "admin@example.com" })
        {
            var builder = new EmailMessageBuilder();
            builder.AddSender("connect@example.com");
            builder.AddRecipients([recipient]);
            builder.SetSubject("Daily report");
            builder.SetTextBody("See the attached report.");
            builder.AddAttachments(new Dictionary<string, Stream> { ["report.csv"] = new MemoryStream(Encoding.UTF8.GetBytes("device,status\r\np1,online\r\n")) });
            messages.Add(builder.GetEmailMessage());
        }

        await new EmailSender().SendAsync(messages, Config(smtp.Port));
        await smtp.Session;

        Assert.Equal(["ops@example.com", "admin@example.com"], smtp.Recipients);
        Assert.Equal(2, smtp.Messages.Count);
        Assert.All(smtp.Messages, m => Assert.Equal("report.csv", Assert.IsType<MimePart>(Assert.Single(m.Attachments)).FileName));
    }

    [Fact]
    public void Attachments_need_a_file_name_and_content()
    {
        var builder = new EmailMessageBuilder();

        Assert.Throws<ArgumentException>(() => builder.AddAttachments(new Dictionary<string, Stream> { ["a/b.csv"] = new MemoryStream([1]) }));
        Assert.Throws<ArgumentException>(() => builder.AddAttachments(new Dictionary<string, Stream> { ["empty.csv"] = new MemoryStream() }));
    }
}
