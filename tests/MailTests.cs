/*
 * Sends through Mail as a calling program does, with the settings from this project's App.config,
 * to a netDumbster SMTP server on 127.0.0.1 port 25. The tests share that port, so they stay in
 * this one class, which xunit runs one test at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;
using netDumbster.smtp;
using Xunit;

/// <summary>
/// Each test builds a Mail, calls SendMail and checks both the string it returns and what the
/// loopback server captured. xunit makes a new class instance for each test, so each test starts
/// its own server and Dispose frees port 25 before the next one. Received parses the captured
/// message with MimeKit so tests can inspect its headers and parts.
/// </summary>
public class MailTests : IDisposable
{
    private readonly SimpleSmtpServer _server =
        Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(25).Build();

    public void Dispose()
    {
        _server.Dispose();
    }

    private MimeMessage Received()
    {
        // Checking for exactly one message first makes an extra or missing message fail here
        // rather than at the index below.
        Assert.Equal(1, _server.ReceivedEmailCount);
        // The server holds the raw SMTP text, so it is turned back into UTF-8 bytes for MimeKit to
        // parse.
        return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(_server.ReceivedEmail[0].Data)));
    }

    private static Mail TwoRecipients()
    {
        Mail mail = new Mail();
        mail.addRecipient("alice@example.com");
        mail.addRecipient("bob@example.com", "Bob Lee");
        return mail;
    }

    [Fact]
    public void SendMail_DeliversHtmlToEveryRecipient()
    {
        // The body goes in HTML-escaped, and the HtmlBody check below expects the decoded markup.
        Assert.Equal("發送成功", TwoRecipients().SendMail("Hello", "&lt;b&gt;Hi&lt;/b&gt;"));

        MimeMessage msg = Received();
        Assert.Equal(new[] { "alice@example.com", "bob@example.com" },
            msg.To.Mailboxes.Select(m => m.Address));
        Assert.Equal("Bob Lee", msg.To.Mailboxes.Last().Name);
        Assert.Equal("admin@example.com", msg.From.Mailboxes.Single().Address);
        Assert.Equal("－系統管理者", msg.From.Mailboxes.Single().Name);
        Assert.Equal("Hello", msg.Subject);
        Assert.Equal("<b>Hi</b>", msg.HtmlBody.TrimEnd());
    }

    [Fact]
    public void SendMail_WithStreams_DeliversEachAttachment()
    {
        var names = new List<string> { "a.txt", "b.bin" };
        var bytes = new List<byte[]> { Encoding.UTF8.GetBytes("first"), new byte[] { 0, 1, 2, 255 } };
        // The streams keep the order of names, so attachment i should carry names[i] and bytes[i],
        // which the loop checks.
        var streams = bytes.Select(b => (Stream)new MemoryStream(b)).ToList();

        Assert.Equal("發送成功", TwoRecipients().SendMail("Files", "body", names, streams));

        List<MimePart> parts = Received().Attachments.OfType<MimePart>().ToList();
        Assert.Equal(names, parts.Select(p => p.FileName));
        for (var i = 0; i < parts.Count; i++)
        {
            var content = new MemoryStream();
            parts[i].Content.DecodeTo(content);
            Assert.Equal(bytes[i], content.ToArray());
        }
    }

    [Fact]
    public void SendMail_BadInput_ReturnsEveryCheckMessageAndSendsNothing()
    {
        Assert.Equal("發送信件<收件人>不得為空", new Mail().SendMail("s", "b"));

        Mail mail = new Mail();
        mail.addRecipient("");
        mail.addRecipient("alice@");
        mail.addRecipient("a b@example.com", "A B");
        mail.addRecipient("bob@example.com");
        Assert.Equal("發送信件<收件人>不得為空<br/>發送信件<信箱>(alice@)格式不正確<br/>發送信件<信箱>(a b@example.com)格式不正確",
            mail.SendMail("s", "b", new List<string> { "a.txt" }, new List<Stream> { new MemoryStream() }));

        Assert.Equal("發送信件<主旨>不得為空<br/>發送信件<內容>不得為空", TwoRecipients().SendMail("", ""));
        // None of the three failed calls reached the server.
        Assert.Equal(0, _server.ReceivedEmailCount);
    }

    [Fact]
    public void SendMail_NoServer_ReturnsTheError()
    {
        // With the listener stopped, the send fails and SendMail returns the error text instead of
        // the success text.
        _server.Stop();

        Assert.Equal("Failure sending mail.", TwoRecipients().SendMail("Hello", "body"));
    }
}
