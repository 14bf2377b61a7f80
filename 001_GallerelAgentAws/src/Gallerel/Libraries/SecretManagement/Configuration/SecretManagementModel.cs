/*
 * Holds the SecretManagement section that SettingsValueProtector reads to pick its algorithm and
 * certificate store. Every property has a default, so a missing or partly filled section still
 * binds to a complete model.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.SecretManagement.Configuration;

/// <summary>
/// How protected settings values are protected: the algorithm and the store of the certificate.
/// </summary>
[SettingsSection(key: "SecretManagement", Order = 3)]
public class SecretManagementModel
{
    /// <summary>
    /// Must equal SettingsValueProtector.AlgorithmId: Protect throws NotSupportedException for any
    /// other value, while Unprotect does not read it.
    /// </summary>
    public string DefaultAlgorithmId { get; set; } = SettingsValueProtector.AlgorithmId;

    /// <summary>
    /// WindowsCertificateStore, FileCertificateStore or ApiCertificateStore.
    /// </summary>
    public string DefaultCertificateStoreId { get; set; } = "FileCertificateStore";

    /// <summary>
    /// When on, Protect creates and stores a self-signed certificate if none qualifies, instead of
    /// throwing.
    /// </summary>
    public bool AutoGenerateCertificate { get; set; } = true;

    public CertificateProviderModel CertificateProvider { get; set; } = new();
}

public class CertificateProviderModel
{
    public CertificateStoreModel WindowsCertificateStore { get; set; } = new();

    public ApiCertificateStoreModel ApiCertificateStore { get; set; } = new();

    public FileCertificateStoreModel FileCertificateStore { get; set; } = new();
}

public class CertificateStoreModel
{
    public string Subject { get; set; } = "CN=Gallerel.Agent.Aws";

    public int KeySize { get; set; } = 2048;

    public int CertificateValidityDays { get; set; } = 3650;

    /// <summary>
    /// With the default 30, a certificate expiring in 20 days is no longer chosen for new values.
    /// </summary>
    public int ExpirationThresholdDays { get; set; } = 30;
}

public class ApiCertificateStoreModel : CertificateStoreModel
{
    public string Url { get; set; } = string.Empty;
}

public class FileCertificateStoreModel : CertificateStoreModel
{
    public string DirectoryPath { get; set; } = "Certificates";
}
