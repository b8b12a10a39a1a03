using System;
using System.Net;
using System.Net.Sockets;
using System.IO;  
using CAPICOM;

class Listener {
  private const int port = 4242;

  static void Main(string[] args) {
    Socket socket = new Socket(AddressFamily.InterNetwork,
       SocketType.Stream, ProtocolType.Tcp);
    socket.Bind(new IPEndPoint(IPAddress.Any, port));
    // Backlog of 5 pending connections; the loop below serves clients one at a time.
    socket.Listen(5);
    Console.WriteLine("Listening on port {0}...", port);
    
    Socket handler;
    while ( (handler = socket.Accept()) != null ) {
      // Passing true lets the stream own handler, so closing the stream also closes the accepted
      // socket.
      Stream networkStream = new NetworkStream(
        handler, FileAccess.Read, true
      );
      TextReader networkReader = new StreamReader(networkStream);
      
      // Blocks until the sender closes its side, so each connection carries one whole message.
      string message = networkReader.ReadToEnd();
      
      networkReader.Close();
      networkStream.Close();
      
      // An exception while handling one message is reported, and the loop goes on to accept the
      // next connection.
      try {
        _handleMessage(message);
      } catch (Exception e) {
        Console.WriteLine();
        Console.WriteLine("Could not read a message: {0}", e.Message);
      }
    }
  }
  
  private static void _handleMessage(string ciphertext) {
    EnvelopedData env = new EnvelopedData();
    // Decrypt puts the inner signed message into env.Content, which is then verified with false,
    // meaning the content is not detached.
    env.Decrypt(ciphertext);
    
    SignedData signed = new SignedData();
    signed.Verify(env.Content, false, CAPICOM_SIGNED_DATA_VERIFY_FLAG.CAPICOM_VERIFY_SIGNATURE_AND_CERTIFICATE);
        
    Console.WriteLine();
    Console.WriteLine();
    Console.WriteLine("NEW ENCRYPTED MESSAGE:");
    Console.WriteLine(signed.Content);
        
    Console.WriteLine();
    Console.WriteLine("Here are the signers and the validity of the signatures:");
    Console.WriteLine(" valid?   subject name");
    // Counts signers whose certificate fails IsValid; for example, two signers with one bad
    // certificate give 1 and print the warning.
    int numFailed = 0;
    foreach (Signer signer in signed.Signers) {
      Certificate cert = signer.Certificate;
          
      bool valid = cert.IsValid().Result;
      Console.WriteLine("  {0}    {1}", valid, cert.SubjectName);
      if (!valid) numFailed++;
    }
    if (numFailed != 0) {
      Console.WriteLine("WARNING: At least one signature was invalid!!!");
    }
  }
}
