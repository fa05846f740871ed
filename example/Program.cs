/*
 * Plays the program that calls Mail: example SUBJECT BODY RECIPIENT... [@FILE...]
 * A recipient is "address" or "address=Display Name"; each @FILE is attached under its file name.
 * The SMTP settings come from this program's App.config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

Mail mail = new Mail();
foreach (string sArg in args.Skip(2).Where(a => !a.StartsWith("@")))
{
    string[] parts = sArg.Split('=', 2);
    if (parts.Length == 1) { mail.addRecipient(parts[0]); } else { mail.addRecipient(parts[0], parts[1]); }
}

List<string> lstFile = args.Skip(2).Where(a => a.StartsWith("@")).Select(a => a.Substring(1)).ToList();
Console.WriteLine(lstFile.Count == 0
    ? mail.SendMail(args[0], args[1])
    : mail.SendMail(args[0], args[1], lstFile.Select(f => Path.GetFileName(f)).ToList(),
        lstFile.Select(f => (Stream)File.OpenRead(f)).ToList()));
