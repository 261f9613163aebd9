// Stand-in for the real ESMTP server (e.g. smtp.gmail.com), so that EdiEmailer can be tried and tested
// here; the SmtpServer package speaks the protocol. Usage: SmtpStandIn <port> <userName> <password> <folder>
// It listens on 127.0.0.1:<port>, offers STARTTLS with a self-signed CN=localhost certificate that it
// writes to <folder>/localhost.pem, requires AUTH as that user, and saves each message as <folder>/*.eml.
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn {

public class StandInServer : MessageStore {

  private readonly string folder;

  private StandInServer(string folder) {
    this.folder = folder;
  }

  public static void Main(string[] args) {
    Start(int.Parse(args[0]), args[1], args[2], args[3], CancellationToken.None).Wait();
  }

  // Starts listening before it returns; the task ends when the token is cancelled.

  public static Task Start(int port, string userName, string password, string folder, CancellationToken token) {
    var request = new CertificateRequest(
        "CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    Directory.CreateDirectory(folder);
    File.WriteAllText(Path.Combine(folder, "localhost.pem"), certificate.ExportCertificatePem());
    var options = new SmtpServerOptionsBuilder()
        .ServerName("localhost")
        .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).Certificate(certificate)
            .AuthenticationRequired())
        .Build();
    var services = new ServiceProvider();
    services.Add(new StandInServer(folder));
    services.Add(new DelegatingUserAuthenticator((user, pass) => user == userName && pass == password));
    return new SmtpServer.SmtpServer(options, services).StartAsync(token);
  }

  public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
      ReadOnlySequence<byte> buffer, CancellationToken token) {
    await File.WriteAllBytesAsync(Path.Combine(folder, Guid.NewGuid() + ".eml"), buffer.ToArray(), token);
    return SmtpResponse.Ok;
  }
}

}
