/*
 * These tests run Listener and sendmsg as dotnet child processes, each with its own HOME. Put
 * fills that HOME's per-user certificate stores with certificates from Make, writing PFX files
 * into the folder that .NET on Unix reads for a CurrentUser X509Store. Send writes the message
 * file, starts sendmsg and pipes menu answers to it. ReadUntil gathers Listener's output up to a
 * marker, so each test reads only what arrived since its last read. The listener test then asserts
 * on the trust verdict that Listener prints for each signer.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// One class, so that the tests on port 4242 run one after another.
public class MessageTests
{
  const string Text = "Meet me at noon,\nby the old gate.\n";

  static string Home()
  {
    return Directory.CreateTempSubdirectory().FullName;
  }

  static X509Certificate2 Make(string name, X509Certificate2 issuer = null)
  {
    RSA key = RSA.Create(2048);
    CertificateRequest request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    // Both periods begin a day back so that they cover the present. A leaf ends after 20 days,
    // inside its issuer's 30, because CertificateRequest.Create throws when a certificate outlives
    // its issuer.
    DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1), to = from.AddDays(issuer == null ? 30 : 20);
    if (issuer == null)
    {
      // Marks the certificate as a CA, so chains built from Alice, Bob or Carol accept it as their
      // issuer.
      request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
      return request.CreateSelfSigned(from, to);
    }
    // The name's ASCII bytes serve as the serial number. Create gives no private key, so
    // CopyWithPrivateKey attaches one, which signing and decrypting need.
    return request.Create(issuer, from, to, System.Text.Encoding.ASCII.GetBytes(name)).CopyWithPrivateKey(key);
  }

  static void Put(string home, string store, X509Certificate2 cert, bool withKey)
  {
    string dir = Path.Combine(home, ".dotnet/corefx/cryptography/x509stores", store);
    Directory.CreateDirectory(dir);
    // Without the key, the certificate is reloaded from its raw bytes, so the exported PFX holds
    // only the public part, as root and addressbook entries should.
    X509Certificate2 stored = withKey ? cert : X509CertificateLoader.LoadCertificate(cert.RawData);
    File.WriteAllBytes(Path.Combine(dir, cert.Thumbprint + ".pfx"), stored.Export(X509ContentType.Pfx));
  }

  static Process Start(string program, string home, params string[] args)
  {
    ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
    start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
    foreach (string arg in args) start.ArgumentList.Add(arg);
    // Makes the child read its X509 stores from this HOME rather than from the test user's own
    // stores.
    start.Environment["HOME"] = home;
    return Process.Start(start);
  }

  static Process Send(string home, string answers)
  {
    string file = Path.Combine(home, "message.txt");
    File.WriteAllText(file, Text);
    Process sendmsg = Start("sendmsg", home, "localhost", file);
    sendmsg.StandardInput.Write(answers);
    return sendmsg;
  }

  static string ReadUntil(Process process, string marker)
  {
    string read = "", line;
    // ReadLine gives null at the end of the stream, which appends an empty line and ends the loop.
    // A killed listener therefore returns everything it printed rather than hanging.
    do read += (line = process.StandardOutput.ReadLine()) + "\n";
    while (line != null && !line.Contains(marker));
    return read;
  }

  [Fact]
  public void SignedEncryptedMessagesReachTheListenerWithTheSignersValidity()
  {
    X509Certificate2 ca = Make("Course CA"), alice = Make("Alice", ca), bob = Make("Bob", ca), carol = Make("Carol", ca);
    string listenerHome = Home(), aliceHome = Home(), malloryHome = Home();
    Put(listenerHome, "root", ca, false);
    Put(listenerHome, "my", bob, true);
    Put(aliceHome, "my", alice, true);
    Put(malloryHome, "my", Make("Mallory"), true);
    foreach (string home in new[] { aliceHome, malloryHome })
    {
      Put(home, "addressbook", bob, false);
      Put(home, "addressbook", carol, false);
    }
    Process listener = Start("Listener", listenerHome);
    Task.Delay(TimeSpan.FromMinutes(1)).ContinueWith(_ => listener.Kill());  // fail rather than wait for a line that never comes
    try
    {
      ReadUntil(listener, "Listening on port 4242...");
      Send(Home(), "").WaitForExit();  // an empty MY store: the listener gets an empty message and keeps listening

      string sent = Send(aliceHome, "2\n1\n1\n2\n0\n").StandardOutput.ReadToEnd();
      Assert.Contains("Sent the message.", sent);
      // Five answers were piped in, and sendmsg showed the menu five times, once per answer.
      Assert.Equal(5, sent.Split("Make a selection:").Length - 1);
      string trusted = ReadUntil(listener, "CN=Alice");
      Assert.Contains("NEW ENCRYPTED MESSAGE:\n" + Text + "\n", trusted);
      // Alice chains to the CA in the listener's root store, so her signature is reported as
      // valid.
      Assert.Contains("  True    CN=Alice", trusted);

      // Mallory is self-signed and absent from the listener's root store, so her signer is
      // reported as invalid. This process is not waited for, because the listener's output is the
      // thing checked.
      Send(malloryHome, "1\n1\n2\n0\n");
      string untrusted = ReadUntil(listener, "WARNING");
      // Only output after the Alice read is counted, so this also shows that the trusted message
      // printed no warning.
      Assert.Equal(1, untrusted.Split("WARNING").Length - 1);  // none for the trusted message
      Assert.Contains("NEW ENCRYPTED MESSAGE:\n" + Text, untrusted);
      Assert.Contains("  False    CN=Mallory\nWARNING: At least one signature was invalid!!!", untrusted);
    }
    finally
    {
      listener.Kill();
      listener.WaitForExit();  // frees port 4242 for the next test
    }
  }

  [Fact]
  public void SendMsgStopsOnAnEmptyMyStore()
  {
    // Holds port 4242 open on loopback in place of Listener, which this test does not start;
    // nothing is accepted or read.
    TcpListener server = new TcpListener(IPAddress.Loopback, 4242);
    server.Start();
    try
    {
      Assert.Contains("No certificates are installed in the MY store.", Send(Home(), "").StandardError.ReadToEnd());
    }
    finally
    {
      server.Stop();
    }
  }

  [Fact]
  public void SendMsgPrintsUsageOnAWrongArgumentCount()
  {
    // Passes one argument where sendmsg expects a server and a filename.
    Process sendmsg = Start("sendmsg", Home(), "localhost");
    Assert.Equal("Usage: sendmsg server filename", sendmsg.StandardOutput.ReadToEnd().Trim());
  }
}
