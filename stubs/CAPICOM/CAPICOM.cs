// Stand-in for Microsoft's CAPICOM COM library, which no registry serves and which needs COM: only
// the members that Listener and sendmsg call, doing the work with System.Security.Cryptography.Pkcs
// and the current user's X509Store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CAPICOM
{
  /// <summary>
  /// Imitates a few CAPICOM classes on top of .NET's CMS and X509 classes. Store loads a
  /// current-user certificate store, SignedData signs and checks CMS signatures, and EnvelopedData
  /// encrypts to recipient certificates and decrypts with a key from MY. Sign and Encrypt return
  /// Base64 text, and Verify and Decrypt read Base64 text.
  /// </summary>
  public enum CAPICOM_STORE_LOCATION { CAPICOM_CURRENT_USER_STORE }
  public enum CAPICOM_STORE_OPEN_MODE { CAPICOM_STORE_OPEN_READ_ONLY }
  public enum CAPICOM_ENCODING_TYPE { CAPICOM_ENCODE_BASE64 }
  public enum CAPICOM_SIGNED_DATA_VERIFY_FLAG { CAPICOM_VERIFY_SIGNATURE_AND_CERTIFICATE }
  public enum CAPICOM_ENCRYPTION_ALGORITHM { CAPICOM_ENCRYPTION_ALGORITHM_RC2 }
  public enum CAPICOM_ENCRYPTION_KEY_LENGTH { CAPICOM_ENCRYPTION_KEY_LENGTH_128_BITS = 128 }

  public class Store
  {
    public Certificates Certificates { get; private set; }

    // The current user's store of that name, read-only whatever the mode.
    public void Open(CAPICOM_STORE_LOCATION location, string name, CAPICOM_STORE_OPEN_MODE mode)
    {
      using (X509Store store = new X509Store(name, StoreLocation.CurrentUser))
      {
        store.Open(OpenFlags.ReadOnly);
        Certificates = new Certificates(store.Certificates);
      }
    }
  }

  public class Certificates : IEnumerable
  {
    private readonly List<Certificate> _list = new List<Certificate>();

    internal Certificates(X509Certificate2Collection certificates)
    {
      foreach (X509Certificate2 certificate in certificates)
        _list.Add(new Certificate(certificate));
    }

    public int Count { get { return _list.Count; } }

    // Counts from 1.
    public object this[int index] { get { return _list[index - 1]; } }

    public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
  }

  public class Certificate
  {
    internal readonly X509Certificate2 X509;

    internal Certificate(X509Certificate2 x509) { X509 = x509; }

    public string SubjectName { get { return X509.Subject; } }

    // Chains to a trusted root and lies within its dates; revocation is not looked up.
    public CertificateStatus IsValid()
    {
      using (X509Chain chain = new X509Chain())
      {
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return new CertificateStatus { Result = chain.Build(X509) };
      }
    }
  }

  public class CertificateStatus
  {
    public bool Result { get; internal set; }
  }

  public class Signer
  {
    public Certificate Certificate { get; set; }
  }

  public class SignedData
  {
    public string Content { get; set; }
    public List<Signer> Signers { get; private set; }

    /// <summary>
    /// The encoding argument is ignored and the result is always Base64, unlike CAPICOM, which can
    /// also give binary output.
    /// </summary>
    public string Sign(Signer signer, bool detached, CAPICOM_ENCODING_TYPE encoding)
    {
      SignedCms cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(Content)), detached);
      cms.ComputeSignature(new CmsSigner(signer.Certificate.X509) { IncludeOption = X509IncludeOption.EndCertOnly });
      return Convert.ToBase64String(cms.Encode());
    }

    // Throws when the signature does not hold; whether a signer is trusted is left to IsValid().
    public void Verify(string message, bool detached, CAPICOM_SIGNED_DATA_VERIFY_FLAG flag)
    {
      // The detached and flag arguments are not used here, unlike CAPICOM, where a detached
      // signature is checked against the Content set beforehand.
      SignedCms cms = new SignedCms();
      cms.Decode(Convert.FromBase64String(message));
      cms.CheckSignature(true);
      Content = Encoding.UTF8.GetString(cms.ContentInfo.Content);
      Signers = new List<Signer>();
      foreach (SignerInfo info in cms.SignerInfos)
        Signers.Add(new Signer { Certificate = new Certificate(info.Certificate) });
    }
  }

  public class Algorithm
  {
    public CAPICOM_ENCRYPTION_ALGORITHM Name { get; set; }
    public CAPICOM_ENCRYPTION_KEY_LENGTH KeyLength { get; set; }
  }

  public class EnvelopedData
  {
    private static readonly string[] _oids = { "1.2.840.113549.3.2" };  // by CAPICOM_ENCRYPTION_ALGORITHM

    public string Content { get; set; }
    public List<Certificate> Recipients { get; } = new List<Certificate>();
    public Algorithm Algorithm { get; } = new Algorithm();

    public string Encrypt(CAPICOM_ENCODING_TYPE encoding)
    {
      EnvelopedCms cms = new EnvelopedCms(new ContentInfo(Encoding.UTF8.GetBytes(Content)),
        new AlgorithmIdentifier(new Oid(_oids[(int)Algorithm.Name]), (int)Algorithm.KeyLength));
      CmsRecipientCollection recipients = new CmsRecipientCollection();
      foreach (Certificate recipient in Recipients)
        recipients.Add(new CmsRecipient(recipient.X509));
      cms.Encrypt(recipients);
      return Convert.ToBase64String(cms.Encode());
    }

    // Decrypts with a matching private key from the current user's MY store.
    public void Decrypt(string message)
    {
      EnvelopedCms cms = new EnvelopedCms();
      cms.Decode(Convert.FromBase64String(message));
      using (X509Store store = new X509Store("MY", StoreLocation.CurrentUser))
      {
        store.Open(OpenFlags.ReadOnly);
        cms.Decrypt(store.Certificates);
      }
      Content = Encoding.UTF8.GetString(cms.ContentInfo.Content);
    }
  }
}
