/*
 * Builds and sends one HTML message from the administrator address to every queued recipient,
 * optionally with stream attachments, using SMTP settings read through ProjSettings. Recipients
 * are queued with addRecipient into two parallel lists. Either SendMail overload then checks the
 * recipients, subject and body. Check failures are joined into one "<br/>"-separated string and
 * thrown, so the catch returns them as the result; otherwise the message is sent and a fixed
 * success text is returned. Any exception raised while sending is also returned as its message
 * rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.IO;
using BaseClass;

/// <summary>
/// Summary description for Mail
/// </summary>
public class Mail : IDisposable
{
    /// <summary>
    /// Recipient addresses, kept index-aligned with _lstUser because each addRecipient call adds
    /// exactly one entry to both lists.
    /// </summary>
    private List<string> _lstEmail = new List<string>();
    private List<string> _lstUser = new List<string>();

    public Mail()
    {
    }

    void IDisposable.Dispose()
    {
    }

    public void addRecipient(string sEmail)
    {
        _lstEmail.Add(sEmail);
        // The empty display name keeps _lstUser the same length as _lstEmail, which SendMail
        // relies on when it reads _lstUser[i].
        _lstUser.Add("");
    }

    public void addRecipient(string sEmail, string sUser)
    {
        _lstEmail.Add(sEmail);
        _lstUser.Add(sUser);
    }

    public string SendMail(string sSubject, string sContents)
    {
        string sReturn = "";

        try
        {
            MailMessage msg = new MailMessage();
            if (_lstEmail.Count == 0)
            {
                // Each message gets a "<br/>" prefix only when earlier text exists, so three
                // failures "a", "b", "c" yield "a<br/>b<br/>c" with no leading break.
                sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<收件人>不得為空";
            }
            else
            {
                for (var i = 0; i < _lstEmail.Count; i++)
                {
                    // An empty address, or one that Validator.CheckEmail rejects, is reported and
                    // skipped, and the loop continues so every bad entry is listed in one result.
                    if (_lstEmail[i] == "")
                    {
                        sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<收件人>不得為空";
                    }
                    else if (!Validator.CheckEmail(_lstEmail[i]))
                    {
                        sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<信箱>(" + _lstEmail[i] + ")格式不正確";
                    }
                    else
                    {
                        msg.To.Add(new MailAddress(_lstEmail[i], _lstUser[i]));
                    }                    
                }
            }

            if (sSubject == "") { sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<主旨>不得為空"; }
            if (sContents == "") { sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<內容>不得為空"; }

            // Throwing hands the joined messages to the catch below, which returns them, so
            // nothing is sent if any check failed.
            if (sReturn != "") { throw new Exception(sReturn); }
            
            msg.From = new MailAddress(ProjSettings.GetAppSetting("Web_SmtpMail", ""), "－系統管理者");
            msg.Subject = sSubject;
            // Turns escaped angle brackets back into markup before the body is sent as HTML, e.g.
            // "&lt;b&gt;Hi&lt;/b&gt;" becomes "<b>Hi</b>".
            msg.Body = sContents.Replace("&lt;", "<").Replace("&gt;", ">");
            msg.IsBodyHtml = true;
            
            using SmtpClient smtp = new SmtpClient();
            smtp.Host = ProjSettings.GetAppSetting("Web_SmtpHost", "");

            // 2014/05/21 fix fail send by gmail
            if (smtp.Host.ToLower().Contains("gmail"))
            {
                // SSL is switched on only when the host name contains "gmail" in any letter case,
                // e.g. "smtp.Gmail.com"; for other hosts the client's default setting stays.
                smtp.EnableSsl = true;
            }

            smtp.Credentials = new NetworkCredential(ProjSettings.GetAppSetting("Web_SmtpUser", ""), ProjSettings.GetAppSetting("Web_SmtpPwd", ""));
            smtp.Send(msg);
            sReturn = "發送成功";
        }
        catch (Exception e)
        {
            // Both check failures and send errors end here, so a caller can tell success only by
            // comparing the result with the success text.
            sReturn = e.Message;
        }

        return sReturn;
    }

    /// <summary>
    /// Works like the two-argument overload, plus attachments; names and streams are paired by
    /// index, so lstStream needs at least lstAttName.Count entries.
    /// </summary>
    public string SendMail(string sSubject, string sContents, List<string> lstAttName, List<Stream> lstStream)
    {
        string sReturn = "";

        try
        {
            MailMessage msg = new MailMessage();
            if (_lstEmail.Count == 0)
            {
                sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<收件人>不得為空";
            }
            else
            {
                for (var i = 0; i < _lstEmail.Count; i++)
                {
                    if (_lstEmail[i] == "")
                    {
                        sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<收件人>不得為空";
                    }
                    else if (!Validator.CheckEmail(_lstEmail[i]))
                    {
                        sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<信箱>(" + _lstEmail[i] + ")格式不正確";
                    }
                    else
                    {
                        msg.To.Add(new MailAddress(_lstEmail[i], _lstUser[i]));
                    }
                }
            }

            if (sSubject == "") { sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<主旨>不得為空"; }
            if (sContents == "") { sReturn += (sReturn == "" ? "" : "<br/>") + "發送信件<內容>不得為空"; }

            if (sReturn != "") { throw new Exception(sReturn); }

            msg.From = new MailAddress(ProjSettings.GetAppSetting("Web_SmtpMail", ""), "－系統管理者");
            msg.Subject = sSubject;
            msg.Body = sContents.Replace("&lt;", "<").Replace("&gt;", ">");
            msg.IsBodyHtml = true;

            for (var i = 0; i < lstAttName.Count; i++)
            {
                ContentType ct = new ContentType();
                // Every attachment is typed as generic binary data, and ct.Name supplies the file
                // name it is sent under.
                ct.MediaType = "application/octet-stream";
                ct.Name = lstAttName[i];
                Attachment attach = new Attachment(lstStream[i], ct);
                msg.Attachments.Add(attach);
            }

            using SmtpClient smtp = new SmtpClient();
            smtp.Host = ProjSettings.GetAppSetting("Web_SmtpHost", "");

            // 2014/05/21 fix fail send by gmail
            if (smtp.Host.ToLower().Contains("gmail"))
            {
                smtp.EnableSsl = true;
            }

            smtp.Credentials = new NetworkCredential(ProjSettings.GetAppSetting("Web_SmtpUser", ""), ProjSettings.GetAppSetting("Web_SmtpPwd", ""));
            smtp.Send(msg);
            sReturn = "發送成功";
        }
        catch (Exception e)
        {
            sReturn = e.Message;
        }

        return sReturn;
    }
}
