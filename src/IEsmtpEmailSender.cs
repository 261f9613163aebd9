using System;
using System.Runtime.InteropServices;

namespace EdiEmailer {

/// <summary>
/// Defines the COM interface for the email logic: provides the behaviors
/// for establishing a connection to an SMTP email server and for
/// sending data files as email attachments.
/// </summary>

[Guid("73F3CF50-C6F8-4A26-AF23-C38353D67776"),
 ComVisible(true),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IEsmtpEmailSender {

  // I/O: Establishes connection to an ESMTP email server and returns.

  void ConnectToServer(
    string host, int port, string userName, string password, string fromEmailAddress,
    string toEmailAddress);

  /// <summary>
  /// Sends the file at the provided path as an email attachment.
  /// </summary>
  /// <returns>"OK" on success, else error description.</returns>
  string SendFile(string path);
}  // end interface

} // end namespace
