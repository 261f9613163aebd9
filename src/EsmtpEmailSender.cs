using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;

namespace EdiEmailer {
  
/// <summary>
/// This class encapsulates the container-level logic of sending an EDI transmission file via email.
/// It is thus a higher-level class, using the functionality of <see cref="SmtpClient"/>,
/// <see cref="MailMessage"/> et alia to accomplish its ends.
/// </summary>

[Guid("A32F494B-9A01-4108-8B94-7FA37FF89E36"),
 ClassInterface(ClassInterfaceType.None),
 ComVisible(true)]
public class EsmtpEmailSender : IEsmtpEmailSender {

    #region declarations

    /// <summary>
    /// Stays false until ConnectToServer runs, which is the only guard SendFile has against a null
    /// smtpServer.
    /// </summary>
    private bool connected;

    // Server information, including the TO email address used for every email sent.

    private string host, userName, password, fromEmailAddress, toEmailAddress;
    private SmtpClient smtpServer;
    private int port;

    #endregion

    #region IEsmtpEmailSender members

    /// <param name="host">ESMTP server host name (e.g. "smtp.gmail.com")</param>
    /// <param name="port">ESMTP server port (e.g. 587)</param>
    /// <param name="userName">email account</param>
    /// <param name="password">email account password (or Gmail App Password)</param>
    /// <param name="fromEmailAddress">from address for emails</param>
    /// <param name="toEmailAddress">to address for automated pseudo-submission emails</param>
    public void ConnectToServer(
        string host, int port, string userName, string password, string fromEmailAddress,
        string toEmailAddress) {
      this.host = host;
      this.port = port;
      this.userName = userName;
      this.password = password;
      this.fromEmailAddress = fromEmailAddress;
      this.toEmailAddress = toEmailAddress;
      // Nothing is contacted here; the client is only configured, and host or credential faults
      // first appear as errors from SendFile.
      smtpServer = CreateSmtpServer();
      connected = true;
    }


    /// <summary>
    /// Sends the file at the provided path as an email attachment.
    /// </summary>
    /// <returns>"OK" on success.</returns>
    public string SendFile(string path) {

      if (!connected) {
        return "Internal error: you must call ConnectToServer() before calling SendFile().";
      }

      try {
        SendFileAsEmailAttachment(path);
        return "OK";
      } catch (Exception x) {
        // Every failure, including a missing file or a malformed address, is turned into a string
        // because COM callers receive the return value rather than the exception.
        return string.Format("Error sending email: {0} ({1})", x.Message, x.GetType().Name);
      }
    }

    #endregion

    #region private internal members

    // I/R: sends the given data file to the configured address via an email attachment.

    private void SendFileAsEmailAttachment(string path) {
      // Disposing the message releases the attachment's file handle, so the file can be moved or
      // deleted after the send.
      using (MailMessage mail = CreateMailMessage(path)) {
        smtpServer.Send(mail);
      }
    }

    // I/R: Create and return a new, properly configured email server for sending mail messages.

    private SmtpClient CreateSmtpServer() {
      var result = new SmtpClient(host);
      result.Port = port;
      result.Credentials = new NetworkCredential(userName, password);
      // SmtpClient negotiates STARTTLS on the plain port (e.g. 587) when this is set; it does not
      // do implicit TLS, so a server that expects TLS from the first byte is not reached.
      result.EnableSsl = true;
      return result;
    }

    // I/R: Create and return a new MailMessage object for sending a data file as an email
    // attachment to the configured address.

    private MailMessage CreateMailMessage(string path) {
      MailMessage result = new MailMessage {
        From = new MailAddress(fromEmailAddress)
      };
      // The single configured recipient receives every file; this throws if the address is empty
      // or malformed.
      result.To.Add(toEmailAddress);
      SetSubjectAndBody(result, path);
      AddFileAsAttachment(path, result);
      return result;
    }

    // I/O: Sets the mail message subject and body fields.


    private static void SetSubjectAndBody(MailMessage mail, string path) {
      // For "C:\out\batch.edi" this gives "batch.edi", used in both subject and body.
      string attachmentName = Path.GetFileName(path);
      mail.Subject = "EDI Transmission: " + attachmentName;
      mail.Body = "Attachment: " + attachmentName;
    }

    // I/R: Add the given file as an email attachment.

    private static void AddFileAsAttachment(string path, MailMessage mail) {
      mail.Attachments.Add(new Attachment(path));
    }
    #endregion private internal members

  }  // end class

} // end namespace
