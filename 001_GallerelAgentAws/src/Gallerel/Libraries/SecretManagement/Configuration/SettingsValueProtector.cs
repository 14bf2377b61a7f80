/*
 * Encrypts and decrypts single settings values of the settings document. Protect encrypts the
 * value with AES-GCM under a fresh key and wraps that key with the RSA public key of a certificate
 * found in, or generated into, the store the SecretManagement model selects. Unprotect splits the
 * stored text, finds the certificate by the thumbprint it carries and reverses the steps. The
 * certificate list is loaded on first use and kept for the instance. A generated certificate is
 * both saved to the store and added to that list, so later values in the same save reuse it.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Gallerel.Libraries.SecretManagement.Configuration;

/// <summary>
/// Protects settings values with AES256-RSA-OAEP: each value gets a random AES-256 key, which is
/// wrapped with the RSA key of the configured certificate under OAEP. A protected value reads
/// "{AlgorithmId}:{thumbprint}:{wrapped key}:{nonce}:{tag}:{cipher text}", all in Base64, so a value
/// is recognised as protected and never protected twice.
/// </summary>
public class SettingsValueProtector(SecretManagementModel settings, string baseDirectory)
{
    public const string AlgorithmId = "AES256-RSA-OAEP";

    private const string Prefix = AlgorithmId + ":";

    /// <summary>
    /// Static, so every protector sends its certificate requests through one client.
    /// </summary>
    private static readonly HttpClient WebApi = new();

    /// <summary>
    /// The store's certificates, read once per protector: a save or a load protects or unprotects
    /// every value with the same store.
    /// </summary>
    private List<X509Certificate2>? _certificates;

    private List<X509Certificate2> Certificates => _certificates ??= LoadCertificates();

    /// <summary>
    /// Only the ordinal prefix is checked, so null is never protected and any text starting with
    /// the prefix counts as protected.
    /// </summary>
    public static bool IsProtected(string? value) => value != null && value.StartsWith(Prefix, StringComparison.Ordinal);

    public string Protect(string value)
    {
        // An already protected value comes back unchanged, so repeated saves never wrap a value
        // twice; null and empty values are kept as they are.
        if (IsProtected(value) || string.IsNullOrEmpty(value))
            return value;

        if (settings.DefaultAlgorithmId != AlgorithmId)
            throw new NotSupportedException($"Protection algorithm '{settings.DefaultAlgorithmId}' is not supported. Use '{AlgorithmId}'.");

        var certificate = GetProtectionCertificate();
        using var rsa = certificate.GetRSAPublicKey()!;

        // 32 random bytes make an AES-256 key. The nonce and tag take the largest sizes AesGcm
        // allows, 12 and 16 bytes. The GCM cipher text is exactly as long as the UTF-8 plain text.
        var key = RandomNumberGenerator.GetBytes(32);
        var nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
        var plain = Encoding.UTF8.GetBytes(value);
        var cipher = new byte[plain.Length];
        var tag = new byte[AesGcm.TagByteSizes.MaxSize];
        using (var aes = new AesGcm(key, tag.Length))
        {
            aes.Encrypt(nonce, plain, cipher, tag);
        }

        // OAEP with SHA-256 must match the padding Unprotect uses; the wrapped key is as long as
        // the RSA modulus, e.g. 256 bytes for the default 2048-bit key.
        var wrappedKey = rsa.Encrypt(key, RSAEncryptionPadding.OaepSHA256);
        // Prefix.TrimEnd(':') gives back AlgorithmId, so the result has six colon-separated parts;
        // neither hex thumbprints nor Base64 contain a colon, which keeps the split in Unprotect
        // unambiguous.
        return string.Join(':', Prefix.TrimEnd(':'), certificate.Thumbprint,
            Convert.ToBase64String(wrappedKey), Convert.ToBase64String(nonce), Convert.ToBase64String(tag), Convert.ToBase64String(cipher));
    }

    public string Unprotect(string value)
    {
        if (!IsProtected(value))
            return value;

        // After the prefix exactly five parts must remain: thumbprint, wrapped key, nonce, tag and
        // cipher text.
        var parts = value[Prefix.Length..].Split(':');
        if (parts.Length != 5)
            throw new CryptographicException("The protected settings value is malformed.");

        // The certificate is found by the thumbprint stored in the value, not by subject or
        // expiry, so values protected with an older certificate still open while it stays in the
        // store.
        var certificate = FindCertificate(parts[0])
            ?? throw new CryptographicException($"The certificate '{parts[0]}' that protects a settings value was not found.");
        // Unwrapping needs the private key, which is why GetProtectionCertificate only picks
        // certificates with one.
        using var rsa = certificate.GetRSAPrivateKey()!;

        var key = rsa.Decrypt(Convert.FromBase64String(parts[1]), RSAEncryptionPadding.OaepSHA256);
        var nonce = Convert.FromBase64String(parts[2]);
        var tag = Convert.FromBase64String(parts[3]);
        var cipher = Convert.FromBase64String(parts[4]);
        var plain = new byte[cipher.Length];
        using (var aes = new AesGcm(key, tag.Length))
        {
            // Decrypt checks the tag against key, nonce and cipher text and throws a
            // CryptographicException on mismatch, so a changed value or wrong key never yields
            // wrong plain text.
            aes.Decrypt(nonce, cipher, tag, plain);
        }

        return Encoding.UTF8.GetString(plain);
    }

    /// <summary>
    /// Any store id other than the three names throws NotSupportedException when the store settings
    /// are first needed.
    /// </summary>
    private CertificateStoreModel StoreSettings => settings.DefaultCertificateStoreId switch
    {
        "FileCertificateStore" => settings.CertificateProvider.FileCertificateStore,
        "WindowsCertificateStore" => settings.CertificateProvider.WindowsCertificateStore,
        "ApiCertificateStore" => settings.CertificateProvider.ApiCertificateStore,
        _ => throw new NotSupportedException($"Certificate store '{settings.DefaultCertificateStoreId}' is not available to this agent.")
    };

    /// <summary>
    /// The newest certificate of the configured subject that is not within its expiration threshold,
    /// made and stored when AutoGenerateCertificate is on and there is none.
    /// </summary>
    private X509Certificate2 GetProtectionCertificate()
    {
        var store = StoreSettings;
        // A certificate qualifies only if it matches the subject, has a private key and outlives
        // now plus ExpirationThresholdDays; among those the latest NotAfter wins.
        var threshold = DateTime.Now.AddDays(store.ExpirationThresholdDays);
        var current = Certificates
            .Where(c => c.Subject == store.Subject && c.HasPrivateKey && c.NotAfter > threshold)
            .OrderByDescending(c => c.NotAfter)
            .FirstOrDefault();

        if (current != null)
            return current;

        if (!settings.AutoGenerateCertificate)
            throw new CryptographicException($"No valid certificate '{store.Subject}' was found in the {settings.DefaultCertificateStoreId}.");

        using var rsa = RSA.Create(store.KeySize);
        var request = new CertificateRequest(store.Subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // NotBefore is set five minutes back, so the new certificate is already valid when it is
        // first used.
        using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now.AddDays(store.CertificateValidityDays));
        var pfx = created.Export(X509ContentType.Pfx);
        // Saving comes before the cache update, so a failed save throws and the cache never holds
        // a certificate the store lacks.
        SaveCertificate(created.Thumbprint, pfx);
        // Loading from the PFX bytes gives an independent certificate that stays usable after
        // created and rsa are disposed.
        var loaded = X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.Exportable);
        Certificates.Add(loaded);
        return loaded;
    }

    private X509Certificate2? FindCertificate(string thumbprint)
        => Certificates.FirstOrDefault(c => string.Equals(c.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));

    private string CertificateDirectory
    {
        get
        {
            var path = settings.CertificateProvider.FileCertificateStore.DirectoryPath;
            // Relative paths start from the base directory given to the protector, e.g. the
            // default Certificates becomes <base>/Certificates.
            return Path.IsPathRooted(path) ? path : Path.Combine(baseDirectory, path);
        }
    }

    /// <summary>
    /// The certificates resource of the Gallerel Web API: GET ?subject= gives the stored certificates
    /// of that subject as Base64 PFX texts, POST {Subject, Pfx} stores one.
    /// </summary>
    private Uri ApiCertificatesUri => new(new Uri(settings.CertificateProvider.ApiCertificateStore.Url.TrimEnd('/') + "/"), "certificates");

    private List<X509Certificate2> LoadCertificates()
    {
        // The API store answers with a JSON array of Base64 PFX texts for the subject; an error
        // status throws from EnsureSuccessStatusCode.
        if (settings.DefaultCertificateStoreId == "ApiCertificateStore")
        {
            using var response = WebApi.Send(new HttpRequestMessage(HttpMethod.Get, $"{ApiCertificatesUri}?subject={Uri.EscapeDataString(StoreSettings.Subject)}"));
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<List<string>>(response.Content.ReadAsStream())!
                .Select(pfx => X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(pfx), null, X509KeyStorageFlags.Exportable))
                .ToList();
        }

        if (settings.DefaultCertificateStoreId == "WindowsCertificateStore")
        {
            // The current user's personal store is read whole; the subject filter is applied later
            // in GetProtectionCertificate.
            using var x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            x509Store.Open(OpenFlags.ReadOnly);
            return [.. x509Store.Certificates];
        }

        // A missing folder gives an empty list: Protect then generates a certificate, and
        // Unprotect fails on any protected value.
        if (!Directory.Exists(CertificateDirectory))
            return [];

        return Directory.GetFiles(CertificateDirectory, "*.pfx")
            .Select(file => X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable))
            .ToList();
    }

    private void SaveCertificate(string thumbprint, byte[] pfx)
    {
        // The API store gets the subject and Base64 PFX as JSON, the Windows store gets the
        // certificate with its key persisted, and the file store gets <thumbprint>.pfx in a folder
        // created when missing.
        if (settings.DefaultCertificateStoreId == "ApiCertificateStore")
        {
            var body = JsonSerializer.Serialize(new { StoreSettings.Subject, Pfx = Convert.ToBase64String(pfx) });
            using var response = WebApi.Send(new HttpRequestMessage(HttpMethod.Post, ApiCertificatesUri) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
            response.EnsureSuccessStatusCode();
            return;
        }

        if (settings.DefaultCertificateStoreId == "WindowsCertificateStore")
        {
            using var x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            x509Store.Open(OpenFlags.ReadWrite);
            x509Store.Add(X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable));
            return;
        }

        Directory.CreateDirectory(CertificateDirectory);
        File.WriteAllBytes(Path.Combine(CertificateDirectory, thumbprint + ".pfx"), pfx);
    }
}
