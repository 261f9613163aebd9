using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using EdiEmailer;
using SmtpStandIn;
using Xunit;

namespace EdiEmailer.Tests {

public class EsmtpEmailSenderTests : IDisposable {

  private const string User = "edi", Password = "secret", From = "from@example.com", To = "to@example.com";

  private readonly CancellationTokenSource stop = new CancellationTokenSource();
  private readonly string folder = Directory.CreateTempSubdirectory().FullName;
  private readonly int port;

  public EsmtpEmailSenderTests() {
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    port = ((IPEndPoint)probe.LocalEndpoint).Port;
    probe.Stop();
    StandInServer.Start(port, User, Password, folder, stop.Token);
    // The stand-in's certificate is trusted by this test alone; the library's own checks stay on.
    var standIn = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(folder, "localhost.pem")));
#pragma warning disable SYSLIB0014
    ServicePointManager.ServerCertificateValidationCallback = (s, certificate, c, e) => standIn.Equals(certificate);
#pragma warning restore SYSLIB0014
  }

  public void Dispose() {
    stop.Cancel();
  }

  private IEsmtpEmailSender Connect(string password, string to) {
    IEsmtpEmailSender sender = new EsmtpEmailSender();
    sender.ConnectToServer("localhost", port, User, password, From, to);
    return sender;
  }

  private string WriteFile(string name, string content) {
    string path = Path.Combine(folder, name);
    File.WriteAllText(path, content);
    return path;
  }

  [Fact]
  public void SendFileMailsEachFileAsAnAttachment() {
    var files = new[] { ("a.edi", "ISA*00*~GS*IN~"), ("b.edi", "ISA*01*~") };
    IEsmtpEmailSender sender = Connect(Password, To);
    foreach (var (name, content) in files) {
      Assert.Equal("OK", sender.SendFile(WriteFile(name, content)));
    }
    // The folder also holds the .edi inputs and localhost.pem, hence the *.eml filter.
    string[] messages = Array.ConvertAll(Directory.GetFiles(folder, "*.eml"), File.ReadAllText);
    Assert.Equal(2, messages.Length);
    foreach (var (name, content) in files) {
      // Single also proves that exactly one saved message carries this file's subject.
      string message = Assert.Single(messages, m => m.Contains("Subject: EDI Transmission: " + name + "\r\n"));
      Assert.Contains("From: " + From + "\r\n", message);
      Assert.Contains("To: " + To + "\r\n", message);
      Assert.Contains("\r\n\r\nAttachment: " + name + "\r\n", message);
      Assert.Contains("name=" + name + "\r\n", message);
      // The file's ASCII bytes must appear base64-encoded in the message.
      Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes(content)), message);
    }
  }

  [Fact]
  public void SendFileBeforeConnectToServerIsRefused() {
    Assert.StartsWith("Internal error:", new EsmtpEmailSender().SendFile(WriteFile("a.edi", "ISA~")));
  }

  [Fact]
  public void SendFileReportsEachFailureAsAnErrorString() {
    string path = WriteFile("a.edi", "ISA~");
    AssertError("FileNotFoundException", Connect(Password, To).SendFile(Path.Combine(folder, "missing.edi")));
    AssertError("FormatException", Connect(Password, "not an address").SendFile(path));
    AssertError("SmtpException", Connect("wrong", To).SendFile(path));
    // No failure case may leave a saved message behind.
    Assert.Empty(Directory.GetFiles(folder, "*.eml"));
  }

  private static void AssertError(string typeName, string result) {
    Assert.StartsWith("Error sending email: ", result);
    // The exception's type name is expected in parentheses at the end of the error string.
    Assert.EndsWith("(" + typeName + ")", result);
  }
}

}
