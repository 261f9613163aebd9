// Does a COM client's part. Usage: <host> <port> <userName> <password> <from> <to> <file>...
using System;
using EdiEmailer;

IEsmtpEmailSender sender = new EsmtpEmailSender();
sender.ConnectToServer(args[0], int.Parse(args[1]), args[2], args[3], args[4], args[5]);
for (int i = 6; i < args.Length; i++) {
  Console.WriteLine(args[i] + ": " + sender.SendFile(args[i]));
}
