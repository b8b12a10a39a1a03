/*
 * Reads a text file, signs it with a certificate the user picks from the current user's MY store,
 * encrypts the signed Base64 text for recipients picked from the AddressBook store, and writes the
 * result to a TCP server. Main connects before reading or prompting, so a failed connection ends
 * the run before any certificate menus appear.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using CAPICOM;

class SendMsg
{
	/// <summary>
	/// TCP port used for both literal IP addresses and resolved host names.
	/// </summary>
	private const int port = 4242;

	static void Main(string[] args)
	{
		if (args.Length != 2)
			Console.WriteLine("Usage: sendmsg server filename");
		else
		{
			TextWriter tw = _connectToServer(args[0]);

			string plaintextMessage = _readTextFile(args[1]);
			string signedCipherMessage = _constructMessage(plaintextMessage);

			tw.Write(signedCipherMessage);
			
			tw.Close();

			Console.WriteLine();
			Console.WriteLine("Sent the message.");
		}
	}
	
	private static string _constructMessage(string plaintextMessage)
	{
		SignedData signedData = new SignedData();
		signedData.Content = plaintextMessage;
		
		Signer signer = new Signer();
		
		Console.WriteLine();
		Console.WriteLine("Select a certificate to use for signing:");
		signer.Certificate = _selectCert("MY", false);
		
		Console.WriteLine();
		Console.Write("Signing the message...");
		// Passing false keeps the signature attached, so the Base64 output carries the plaintext
		// along with the signature.
		string signedCipherMessage = signedData.Sign(signer, false, CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);
		Console.WriteLine("done.");

		EnvelopedData envelopedData = new EnvelopedData();
		envelopedData.Content = signedCipherMessage;
		
		Console.WriteLine();
		Console.WriteLine("Select one or more recipients who may decrypt this message:");
		
		Certificate cert = null;
		// Repeats until the user picks 0 with at least one recipient added; choosing 0 while the
		// list is still empty asks again.
		do
		{
			cert = _selectCert("AddressBook", true);
			
			if (cert != null)
				envelopedData.Recipients.Add(cert);
		}
		while (cert != null || envelopedData.Recipients.Count == 0);
		
		envelopedData.Algorithm.KeyLength = CAPICOM_ENCRYPTION_KEY_LENGTH.CAPICOM_ENCRYPTION_KEY_LENGTH_128_BITS;
		envelopedData.Algorithm.Name = CAPICOM_ENCRYPTION_ALGORITHM.CAPICOM_ENCRYPTION_ALGORITHM_RC2;
		
		string envelopedSignedCipherMessage = envelopedData.Encrypt(CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);

		return envelopedSignedCipherMessage;
	}

	private static Certificate _selectCert(string storeName, bool bMultiple)
	{
		Store store = new Store();
		store.Open(CAPICOM_STORE_LOCATION.CAPICOM_CURRENT_USER_STORE,
			storeName, CAPICOM_STORE_OPEN_MODE.CAPICOM_STORE_OPEN_READ_ONLY);
			
		// An empty store throws here, because its menu could never yield a valid choice.
		if (store.Certificates.Count == 0)
			throw new ApplicationException(String.Format("No certificates are installed in the {0} store.", storeName));

		if (bMultiple)
			Console.WriteLine("0. <select this option when you're done picking certificates>");

		int i = 0;
		foreach (Certificate certificate in store.Certificates)
		{
			i++;
			Console.WriteLine("{0}. {1}", i, certificate.SubjectName);
		}
		
		int selection = 0;
		do
		{
			Console.Write("Make a selection: ");
			// Non-numeric input jumps to the loop condition with the previous value, which is
			// always out of range, so the prompt repeats.
			try
			{
				selection = int.Parse(Console.ReadLine());
			}
			catch (FormatException)
			{
				continue;
			}
			
			if (bMultiple && selection == 0)
				return null;
		}
		while (selection < 1 || selection > i);
		
		// Menu numbers start at 1 and are passed to the Certificates index unchanged.
		return (Certificate)store.Certificates[selection];
	}
	
	private static TextWriter _connectToServer(string hostOrDottedDecimalIPAddress)
	{
		IPAddress ipAddr;
		try
		{
			ipAddr = IPAddress.Parse(hostOrDottedDecimalIPAddress);
		}
		catch (System.FormatException)
		{
			// Input that is not a literal address is treated as a host name, and its first
			// resolved address is used.
			ipAddr = Dns.GetHostByName(hostOrDottedDecimalIPAddress).AddressList[0];
		}

		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		socket.Connect(new IPEndPoint(ipAddr, port));
		// The true argument gives the stream ownership of the socket, so closing the writer in
		// Main also closes the connection.
		return new StreamWriter(new NetworkStream(socket, FileAccess.Write, true));
	}
	
	private static string _readTextFile(string name)
	{
		FileStream file = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read);
		string content = new StreamReader(file).ReadToEnd();
		file.Close();
		
		return content;
	}
}
