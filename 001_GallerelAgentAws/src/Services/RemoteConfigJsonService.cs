/*
 * Produces one JSON string describing a nested form: tab strips, accordions and repeats whose leaf
 * fields name dotted paths into the agent settings, plus the option lists that select fields read.
 * GetSchema is the only entry point. It builds the root tabs from the private builders, attaches a
 * new StaticValues instance as the option source, and serializes the tree with Newtonsoft.Json.
 * Inside a repeat, field paths are relative to the current list item, so account and service
 * builders use short paths such as Enabled or Sqs.Enabled. No builder keeps mutable state, so
 * every call returns an independent tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Base;
using Gallerel.Agent.Aws.Settings.CloudWatchAlarms;
using Gallerel.Agent.Aws.Settings.EventBridge;
using Gallerel.Agent.Aws.Settings.Lambda;
using Gallerel.Agent.Aws.Settings.Sns;
using Gallerel.Agent.Aws.Settings.Sqs;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// The class has no fields beyond the two string constants, and every builder allocates new schema
/// objects. Repeated calls to GetSchema therefore never share or mutate earlier results.
/// </summary>
public class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Prefix of the agent's test ids (for automated UI tests).
    /// </summary>
    private const string TestIdPrefix = "Gallerel.Agent.Aws-";
    /// <summary>
    /// Appended to each general threshold description that accepts zero. The leading space lets it
    /// follow a sentence that already ends in a period, so "...is raised." becomes "...is raised.
    /// Set to 0 to turn this check off." The per-resource override descriptions built in the
    /// service methods never append it.
    /// </summary>
    private const string ZeroTurnsOff = " Set to 0 to turn this check off.";

    /// <summary>
    /// Renders the remote configuration schema as JSON for the AutoFields UI.
    /// </summary>
    public string GetSchema()
    {
        // The serialized root object. values carries the option dictionaries that select
        // expressions reach through $AutoField.values. schema starts as an empty list and receives
        // exactly one top-level tab container below; every other field reaches the output through
        // that container.
        var autoFieldsContainer = new AutoFieldsContainer
                                  {
                                      values = new StaticValues(),
                                      schema = [],
                                  };

        // Top-level tab strip. Tabs appear in the order of the AddSchemaInContainer calls that
        // follow (Monitoring, Settings, AI Diagnostics), so reordering those calls reorders the
        // tabs in the form.
        SchemaContainersWithTestId containersSchema = new(ContainerType.Tabs)
                                                      {
                                                          testId = "Gallerel.Agent.Aws-tabs-root"
                                                      };

        // The Monitoring tab holds only the account repeat. All per-account and per-service fields
        // sit below it, at paths relative to each account item.
        containersSchema.AddSchemaInContainer("tabMonitoring", "<i class=\"far fa-eye\"></i> Monitoring", SettingsMonitoringAccountsUI());
        // The Settings tab does not hold fields directly. GetGlobalSettings returns a second tab
        // container with the Basic and Secret Management tabs.
        containersSchema.AddSchemaInContainer("tabSettings", "<i class=\"far fa-gear\"></i> Settings", GetGlobalSettings());
        // Both the label and the content of this tab come from AiDiagnosticsSchemaBuilder. The
        // same builder also fills StaticValues.AiProviders, which is the option list that a
        // provider select would read through $AutoField.values.
        containersSchema.AddSchemaInContainer(
            "tabAIDiagnostics",
            AiDiagnosticsSchemaBuilder.GetTabLabel(),
            AiDiagnosticsSchemaBuilder.GetSchema());

        // Only this single container is placed in the root schema list, so anything not reachable
        // from it is absent from the JSON.
        autoFieldsContainer.schema.Add(containersSchema);

        // Newtonsoft.Json serializes each object by its runtime type. That is why the testId
        // properties of the derived schema classes and the public dictionaries of StaticValues all
        // appear in the returned string, even though values is assigned through IValues.
        return JsonConvert.SerializeObject(autoFieldsContainer);
    }

    /// <summary>
    /// Global settings tabs.
    /// </summary>
    private List<ISchema> GetGlobalSettings()
    {
        // Nested tab strip inside the Settings tab. Basic is added before Secret Management, which
        // sets the display order.
        SchemaContainersWithTestId containersSchema = new(ContainerType.Tabs)
                                                      {
                                                          testId = "Gallerel.Agent.Aws-tabs-settings"
                                                      };

        // The fields returned by GetGeneralFields use absolute paths such as
        // Settings.Monitoring.IntervalInSeconds, Environment and AllowedHosts. This tab is outside
        // every repeat, so there is no current item to resolve against.
        containersSchema.AddSchemaInContainer("tabBasic", "<i class=\"far fa-cog\"></i> Basic", GetGeneralFields());
        // The Secret Management content is itself two selects followed by a further tab strip,
        // giving three levels of tabs under Settings.
        containersSchema.AddSchemaInContainer("tabSecretManagement", "<i class=\"far fa-shield-alt\"></i> Secret Management", GetSecretManagementFields());

        // AddSchemaInContainer on the Settings tab takes a list of schemas, so the container is
        // wrapped in a one-element list.
        return
        [
            containersSchema
        ];
    }

    /// <summary>
    /// Builds the Secret Management tab schema.
    /// </summary>
    public List<ISchema> GetSecretManagementFields()
    {
        // Bound to SecretManagement.DefaultAlgorithmId. The expression "key as value for
        // (key,value) in ..." stores each dictionary key and shows its dictionary value.
        // EncryptionAlgorithmList has exactly one entry, so the select offers a single choice that
        // must still be picked, because Required is true.
        SchemaSelectAttrMsgs encryptionAlgorithmSchemaSelect = new("SecretManagement.DefaultAlgorithmId", // Property of type string
                                                                   "Encryption Algorithm",
                                                                   "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
                                                                   "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList", // Unique Key (key), Value (value)
                                                                   new AttributeRequired
                                                                   {
                                                                       Required = true
                                                                   }, new MessageRequired
                                                                      {
                                                                          Required = "Please select a default encryption algorithm"
                                                                      });

        // Options come from CertificateStoreList. Its keys WindowsCertificateStore,
        // FileCertificateStore and ApiCertificateStore are the same names the store tabs below use
        // as path segments under SecretManagement.CertificateProvider. The stored id therefore
        // matches the name of the section whose fields configure that store.
        SchemaSelectAttrMsgs certificateStoreSchemaSelect = new("SecretManagement.DefaultCertificateStoreId", // Property of type string
                                                                "Certificate Store Location",
                                                                "Choose where the app stores and looks for certificates. Remote-configured agents normally use the API Certificate Store, which keeps the certificate in the Gallerel database and survives a recreated container. On Windows, the Windows Certificate Store saves the certificate under the Personal store of the service account running the app.",
                                                                "key as value for (key,value) in $AutoField.values.CertificateStoreList", // Unique Key (key), Value (value)
                                                                new AttributeRequired
                                                                {
                                                                    Required = true
                                                                }, new MessageRequired
                                                                   {
                                                                       Required = "Please select a default certificate store"
                                                                   });

        // All three store tabs are rendered no matter which store is selected above: nothing in
        // these containers refers to DefaultCertificateStoreId. The user can edit the settings of
        // stores that are not currently the default.
        SchemaContainersWithTestId certificateStoreContainersSchema = new(ContainerType.Tabs)
                                                                      {
                                                                          testId = "Gallerel.Agent.Aws-tabs-secretmanagement"
                                                                      };

        // The tab order here is Windows, API, File. This is independent of the insertion order of
        // CertificateStoreList, which lists File before API.
        certificateStoreContainersSchema.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());
        certificateStoreContainersSchema.AddSchemaInContainer("tabApiCertificateStore", "<i class=\"far fa-fw fa-cloud\"></i> API Certificate Store", GetApiCertificateStoreFields());
        certificateStoreContainersSchema.AddSchemaInContainer("tabFileCertificateStore", "<i class=\"far fa-fw fa-folder\"></i> File Certificate Store", GetFileCertificateStoreFields());

        // The two selects precede the store tab strip in the list, so they are laid out above the
        // store tabs in the Secret Management tab.
        return
        [
            encryptionAlgorithmSchemaSelect,
            certificateStoreSchemaSelect,
            certificateStoreContainersSchema
        ];
    }

    /// <summary>
    /// GetWindowsCertificateStoreFields.
    /// </summary>
    private List<ISchema> GetWindowsCertificateStoreFields()
    {
        // This is the only field bound to SecretManagement.AutoGenerateCertificate. It lives in
        // the Windows tab, yet the API and File tabs also pass this same absolute path to
        // AttributeShowRequiredOnCheckbox. One checkbox therefore governs the dependent fields of
        // all three stores.
        SchemaCheckboxOverrideWithTestId autoGenerateCertificateOverride = new("SecretManagement.AutoGenerateCertificate", "Automatically Manage Certificate", "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.", testId: "Gallerel.Agent.Aws-checkbox-windowscertificatestore-autogeneratecertificate");

        // The subject field passes true to AttributeShowRequiredOnCheckbox, while key size,
        // validity and expiration threshold pass false. That attribute defines how each flag
        // relates a field to the checkbox state, so changing a flag changes when the field counts
        // as required.
        SchemaInputAttrMsgsWithTestId subjectSchemaInput = new("SecretManagement.CertificateProvider.WindowsCertificateStore.Subject", // Property of type string
                                                               FieldType.Text,
                                                               "Subject Name (CN)",
                                                               "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
                                                               new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true), new MessageRequired
                                                                                                                                                      {
                                                                                                                                                          Required = "Certificate subject is required"
                                                                                                                                                      }, testId: "Gallerel.Agent.Aws-input-windowscertificatestore-subject");

        // The expression multiplies the key by 1 because a Dictionary<int,string> is serialized as
        // a JSON object, and JSON object keys are always strings. (key*1) turns "2048" back into
        // the number 2048 before it is written to the int property KeySize.
        SchemaSelectAttrMsgs keySizeSchemaSelect = new("SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize", // Property of type int
                                                       "Key Size",
                                                       "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
                                                       "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList", // Unique Key (key), Value (value)
                                                       new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                               {
                                                                                                                                                   Required = "Please select the certificate key size"
                                                                                                                                               });

        // Number field for the lifetime in days of a generated certificate. Like the threshold
        // below, it uses an empty MessageRequired, so no custom required text is set for it.
        SchemaInputAttrMsgsWithTestId validitySchemaInput = new("SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays", // Property of type int
                                                                FieldType.Number,
                                                                "Validity (Days)",
                                                                "Number of days the generated certificate will be valid before expiration.",
                                                                new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                                        {
                                                                                                                                                        }, testId: "Gallerel.Agent.Aws-input-windowscertificatestore-certificatevaliditydays");

        // The three store tabs differ only in the store segment of each path and testId, here
        // WindowsCertificateStore. The same dependent fields repeat under ApiCertificateStore and
        // FileCertificateStore, so a change to one store's field usually needs the same change in
        // the other two.
        SchemaInputAttrMsgsWithTestId expirationThresholdSchemaInput = new("SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays", // Property of type int
                                                                           FieldType.Number,
                                                                           "Expiration Warning Threshold (Days)",
                                                                           "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
                                                                           new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                                                   {
                                                                                                                                                                   }, testId: "Gallerel.Agent.Aws-input-windowscertificatestore-expirationthresholddays");

        // List order is field order in the tab. The checkbox comes first, followed by the fields
        // that refer to it.
        return
        [
            autoGenerateCertificateOverride,
            subjectSchemaInput,
            keySizeSchemaSelect,
            validitySchemaInput,
            expirationThresholdSchemaInput
        ];
    }

    /// <summary>
    /// GetApiCertificateStoreFields.
    /// </summary>
    private List<ISchema> GetApiCertificateStoreFields()
    {
        // Required regardless of the checkbox: AttributeRequired is set to true rather than tied
        // to AutoGenerateCertificate. The API tab therefore always demands an address once the
        // form is validated.
        SchemaInputAttrMsgsWithTestId apiUrlSchemaInput = new("SecretManagement.CertificateProvider.ApiCertificateStore.Url", // Property of type string
                                                              FieldType.Text,
                                                              "Web API URL",
                                                              "Absolute http/https base address of the Gallerel Web API that stores the certificate.", // Description
                                                              new AttributeRequired
                                                              {
                                                                  Required = true
                                                              }, new MessageRequired
                                                                 {
                                                                     Required = "The Gallerel Web API URL is required"
                                                                 }, testId: "Gallerel.Agent.Aws-input-apicertificatestore-url");

        // Mirrors the Windows subject field with ApiCertificateStore in the path and in the
        // testId. It is governed by the AutoGenerateCertificate checkbox that appears only in the
        // Windows tab.
        SchemaInputAttrMsgsWithTestId subjectSchemaInput = new("SecretManagement.CertificateProvider.ApiCertificateStore.Subject", // Property of type string
                                                               FieldType.Text,
                                                               "Subject Name (CN)",
                                                               "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
                                                               new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true), new MessageRequired
                                                                                                                                                      {
                                                                                                                                                          Required = "Certificate subject is required"
                                                                                                                                                      }, testId: "Gallerel.Agent.Aws-input-apicertificatestore-subject");

        // Same (key*1) conversion and the same shared CertificateKeySizeList as the Windows tab.
        // All three stores offer identical key sizes.
        SchemaSelectAttrMsgs keySizeSchemaSelect = new("SecretManagement.CertificateProvider.ApiCertificateStore.KeySize", // Property of type int
                                                       "Key Size",
                                                       "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
                                                       "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList", // Unique Key (key), Value (value)
                                                       new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                               {
                                                                                                                                                   Required = "Please select the certificate key size"
                                                                                                                                               });

        // Stored per store: the API store's validity is a separate value from the Windows and File
        // ones, even though the label and hint are the same.
        SchemaInputAttrMsgsWithTestId validitySchemaInput = new("SecretManagement.CertificateProvider.ApiCertificateStore.CertificateValidityDays", // Property of type int
                                                                FieldType.Number,
                                                                "Validity (Days)",
                                                                "Number of days the generated certificate will be valid before expiration.",
                                                                new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                                        {
                                                                                                                                                        }, testId: "Gallerel.Agent.Aws-input-apicertificatestore-certificatevaliditydays");

        // Per-store expiration warning, bound under ApiCertificateStore. The path differs from the
        // Windows field only in that one segment.
        SchemaInputAttrMsgsWithTestId expirationThresholdSchemaInput = new("SecretManagement.CertificateProvider.ApiCertificateStore.ExpirationThresholdDays", // Property of type int
                                                                           FieldType.Number,
                                                                           "Expiration Warning Threshold (Days)",
                                                                           "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).", // Description
                                                                           new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                                                   {
                                                                                                                                                                   }, testId: "Gallerel.Agent.Aws-input-apicertificatestore-expirationthresholddays");

        // Where the Windows tab starts with the checkbox, this tab starts with the URL, and the
        // dependent fields follow in the same order.
        return
        [
            apiUrlSchemaInput,
            subjectSchemaInput,
            keySizeSchemaSelect,
            validitySchemaInput,
            expirationThresholdSchemaInput
        ];
    }

    /// <summary>
    /// GetFileCertificateStoreFields.
    /// </summary>
    private List<ISchema> GetFileCertificateStoreFields()
    {
        // Optional directory path: AttributeRequired is explicitly false and the message object is
        // empty, so an empty value passes the required check.
        SchemaInputAttrMsgsWithTestId directoryPathSchemaInput = new("SecretManagement.CertificateProvider.FileCertificateStore.DirectoryPath", // Property of type string
                                                                     FieldType.Text,
                                                                     "Directory Path",
                                                                     "Directory holding the certificate files (one Subject-Thumbprint.pfx per certificate). A relative path resolves inside the installation directory; in containers point this at a persisted volume or the certificate is lost when the container is recreated.", // Description
                                                                     new AttributeRequired
                                                                     {
                                                                         Required = false
                                                                     }, new MessageRequired
                                                                        {
                                                                        }, testId: "Gallerel.Agent.Aws-input-filecertificatestore-directorypath");

        // Same subject field as the other stores, bound under FileCertificateStore and governed by
        // the shared AutoGenerateCertificate checkbox.
        SchemaInputAttrMsgsWithTestId subjectSchemaInput = new("SecretManagement.CertificateProvider.FileCertificateStore.Subject", // Property of type string
                                                               FieldType.Text,
                                                               "Subject Name (CN)",
                                                               "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
                                                               new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true), new MessageRequired
                                                                                                                                                      {
                                                                                                                                                          Required = "Certificate subject is required"
                                                                                                                                                      }, testId: "Gallerel.Agent.Aws-input-filecertificatestore-subject");

        // Key size for the file store, with options from the shared CertificateKeySizeList
        // converted to numbers by (key*1).
        SchemaSelectAttrMsgs keySizeSchemaSelect = new("SecretManagement.CertificateProvider.FileCertificateStore.KeySize", // Property of type int
                                                       "Key Size",
                                                       "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
                                                       "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList", // Unique Key (key), Value (value)
                                                       new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                               {
                                                                                                                                                   Required = "Please select the certificate key size"
                                                                                                                                               });

        // Validity in days for certificates kept by the file store, independent of the other
        // stores' validity values.
        SchemaInputAttrMsgsWithTestId validitySchemaInput = new("SecretManagement.CertificateProvider.FileCertificateStore.CertificateValidityDays", // Property of type int
                                                                FieldType.Number,
                                                                "Validity (Days)",
                                                                "Number of days the generated certificate will be valid before expiration.",
                                                                new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                                        {
                                                                                                                                                        }, testId: "Gallerel.Agent.Aws-input-filecertificatestore-certificatevaliditydays");

        // Expiration warning threshold for the file store; it mirrors the Windows and API fields
        // apart from the path segment.
        SchemaInputAttrMsgsWithTestId expirationThresholdSchemaInput = new("SecretManagement.CertificateProvider.FileCertificateStore.ExpirationThresholdDays", // Property of type int
                                                                           FieldType.Number,
                                                                           "Expiration Warning Threshold (Days)",
                                                                           "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
                                                                           new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false), new MessageRequired
                                                                                                                                                                   {
                                                                                                                                                                   }, testId: "Gallerel.Agent.Aws-input-filecertificatestore-expirationthresholddays");

        // The directory comes first, taking the slot the checkbox holds in the Windows tab, and
        // the four certificate fields follow in the shared order.
        return
        [
            directoryPathSchemaInput,
            subjectSchemaInput,
            keySizeSchemaSelect,
            validitySchemaInput,
            expirationThresholdSchemaInput
        ];
    }

    /// <summary>
    /// Builds a new list on each call. The polling interval is required, at least 60 and at most
    /// int.MaxValue. Proxy is optional; Environment and AllowedHosts are required. The log level
    /// select stores a Serilog level name, taken as both key and label from StaticValues.LogLevels,
    /// into the minimum-level override entry of the Serilog section. All paths are absolute because
    /// these fields sit outside any repeat.
    /// </summary>
    private static List<ISchema> GetGeneralFields() => [
        new SchemaInputAttrMsgs("Settings.Monitoring.IntervalInSeconds", // Property of type string
                                FieldType.Number,
                                "Global polling interval",
                                "Set the polling interval in seconds", // Description
                                new AttributeRequiredMaxMin
                                {
                                    Required = true,
                                    Max = int.MaxValue,
                                    Min = 60
                                }, new MessageRequired { Required = "Polling interval is mandatory" }),
        new SchemaInputAttrMsgs("Settings.Monitoring.Proxy", // Property of type string
                                FieldType.Text,
                                "Outbound proxy",
                                "Optional. Send every call to AWS through this proxy, as an http(s) URL such as http://proxy.corp.example.com:3128. Leave empty to send the calls direct (or to follow the HTTPS_PROXY / NO_PROXY environment variables on the server). Takes effect on save for every new request; no restart needed.", // Description
                                new AttributeRequired
                                {
                                    Required = false
                                }, new MessageRequired
                                   {
                                       Required = "N/A",
                                   }),
        new SchemaInputAttrMsgsWithTestId("Environment", // Property of type string
                                          FieldType.Text,
                                          "Environment",
                                          "Environment",
                                          new AttributeRequired
                                          {
                                              Required = true
                                          }, new MessageRequired
                                             {
                                             }, testId: "Gallerel.Agent.Aws-settings-environment"),
        new SchemaInputAttrMsgsWithTestId("AllowedHosts", // Property of type string
                                          FieldType.Text,
                                          "Allowed Hosts",
                                          "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
                                          new AttributeRequired
                                          {
                                              Required = true
                                          }, new MessageRequired
                                             {
                                             }, testId: "Gallerel.Agent.Aws-settings-allowedhosts"),
        new SchemaSelect("Serilog.LogLevel.MinimumLevel.Override.Gallerel", // Property of type string
                         "Log Level",
                         "Log Level used for diagnostics logs",
                         "key as value for (key,value) in $AutoField.values.LogLevels") // Unique Key (key), Value (value)
    ];

    /// <summary>
    /// Generates accounts tabs.
    /// </summary>
    private static List<ISchema> SettingsMonitoringAccountsUI()
    {
        // Per-account tab strip: General, Regions, then one tab per service. This strip is a
        // single template that the repeat below instantiates for each entry of
        // Settings.Monitoring.Accounts.
        SchemaContainersWithTestId tabsContainer = new(ContainerType.Tabs)
                                                   {
                                                       testId = "Gallerel.Agent.Aws-account-tabs"
                                                   };

        // General
        tabsContainer.AddSchemaInContainer("tabAccount", "<i class=\"far fa-fw fa-gear\"></i> General", SettingsAccountGeneralUI());

        // Regions
        tabsContainer.AddSchemaInContainer("tabRegions", "<i class=\"far fa-fw fa-globe\"></i> Regions", SettingsRegionsUI());

        // Services
        tabsContainer.AddSchemaInContainer("tabSqs", "<i class=\"far fa-fw fa-list-ol\"></i> SQS", SettingsSqsUI());
        // Each service builder returns one tab container with General, Thresholds, Exclude Filters
        // and Specific tabs. Service tabs therefore add one more tab level inside the account.
        tabsContainer.AddSchemaInContainer("tabSns", "<i class=\"far fa-fw fa-bullhorn\"></i> SNS", SettingsSnsUI());
        // EventBridge follows the same four-tab layout; only its paths, labels and threshold
        // fields differ.
        tabsContainer.AddSchemaInContainer("tabEventBridge", "<i class=\"far fa-fw fa-calendar-alt\"></i> EventBridge", SettingsEventBridgeUI());
        // Lambda follows the same four-tab layout and is the only service whose general thresholds
        // include a capped percentage.
        tabsContainer.AddSchemaInContainer("tabLambda", "<i class=\"far fa-fw fa-function\"></i> Lambda", SettingsLambdaUI());
        // CloudWatch alarms come last. Unlike the other services, their General tab has no
        // evaluation period.
        tabsContainer.AddSchemaInContainer("tabCloudWatchAlarms", "<i class=\"far fa-fw fa-bell\"></i> CloudWatch Alarms", SettingsCloudWatchAlarmsUI());

        // The accordion wraps the tab strip so that each account gets its own collapsible panel.
        // Its header is an HTML template evaluated separately for every repeat item.
        SchemaContainersWithTestId accordionTabsContainer = new(ContainerType.Accordion)
                                                            {
                                                                testId = "Gallerel.Agent.Aws-accounts-accordion"
                                                            };

        // $index is the account's position in the repeat, so for the second account the header
        // reads Accounts[1].DisplayName. The ng-show span shows the ban icon only while that
        // account's Enabled is false, and it disappears once the box in the General tab is
        // checked.
        accordionTabsContainer.AddSchemaInContainer("accordion-account",
                                                    "<span><i class=\"fab fa-fw fa-aws\" title=\"AWS Account\"></i></span> <span ng-show=\"!$AutoField.this.Settings.Monitoring.Accounts[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Account: {{$AutoField.this.Settings.Monitoring.Accounts[$index].DisplayName}}",
                                                    [
                                                        tabsContainer
                                                    ]);

        // Repeat over Settings.Monitoring.Accounts. Every field inside resolves against the
        // current account, so the General tab's Enabled binds to Accounts[i].Enabled. The default
        // AccountSettings is the template for a newly added account, and its five service objects
        // are set so each new account has an object behind paths such as Sqs.Enabled.
        SchemaRepeatWithTestId accountRepeatSchema = new("Settings.Monitoring.Accounts", "AWS Accounts", "List of AWS accounts to monitor", // Description
                                                         [ accordionTabsContainer ],
                                                         new AccountSettings
                                                         {
                                                             Sqs = new SqsConfiguration(),
                                                             Sns = new SnsConfiguration(),
                                                             EventBridge = new EventBridgeConfiguration(),
                                                             Lambda = new LambdaConfiguration(),
                                                             CloudWatchAlarms = new CloudWatchAlarmsConfiguration()
                                                         }, "Gallerel.Agent.Aws-repeat-accounts");

        // Returned as a one-element list because the Monitoring tab's content is just this repeat.
        return
        [
            accountRepeatSchema
        ];
    }

    /// <summary>
    /// All paths are relative to one account. Only DisplayName is required; AccountId, AccessKeyId
    /// and SecretAccessKey are optional, and their hints describe the fallback to the server's
    /// default credential chain when the key id is empty. SecretAccessKey uses FieldType.Secret
    /// instead of Text, and Description uses the single-line Text1Line type.
    /// </summary>
    private static List<ISchema> SettingsAccountGeneralUI() => new()
    {
        new SchemaCheckboxOverrideWithTestId("Enabled", // Property of type bool
                                             "Enable Account",
                                             "When checked, resources will be monitored for this AWS account", // Description
                                             testId: "Gallerel.Agent.Aws-account-enabled"),
        new SchemaInputAttrMsgsWithTestId("DisplayName", // Property of type string
                                          FieldType.Text,
                                          "Display Name",
                                          "The name for this account configuration (forward slash '/' is not allowed). This name also acts as the prefix (root path) in generated 'Application Name' for resources",
                                          new AttributeRequired
                                          {
                                              Required = true
                                          }, new MessageRequired
                                             {
                                                 Required = "Display name is required"
                                             }, testId: "Gallerel.Agent.Aws-account-name"),
        new SchemaInputAttrMsgsWithTestId("Description", // Property of type string
                                          FieldType.Text1Line,
                                          "Description",
                                          "User-friendly description for this account configuration", // Description
                                          new AttributeRequired
                                          {
                                              Required = false
                                          }, new MessageRequired
                                             {
                                             }, testId: "Gallerel.Agent.Aws-account-description"),
        new SchemaInputAttrMsgsWithTestId("AccountId", // Property of type string
                                          FieldType.Text,
                                          "Account Id",
                                          "Optional. The 12-digit AWS account id. When set, the agent reports an error if the credentials sign in to another account",
                                          new AttributeRequired
                                          {
                                              Required = false
                                          }, new MessageRequired
                                             {
                                             }, testId: "Gallerel.Agent.Aws-account-accountid"),
        new SchemaInputAttrMsgsWithTestId("AccessKeyId", // Property of type string
                                          FieldType.Text,
                                          "Access Key Id",
                                          "The access key id of the IAM user the agent signs in as. Leave empty to use the default AWS credential chain of the server (environment variables, shared credentials file, container or instance role)",
                                          new AttributeRequired
                                          {
                                              Required = false
                                          }, new MessageRequired
                                             {
                                             }, testId: "Gallerel.Agent.Aws-account-accesskeyid"),
        new SchemaInputAttrMsgsWithTestId("SecretAccessKey", // Property of type string
                                          FieldType.Secret,
                                          "Secret Access Key",
                                          "The secret access key that belongs to the access key id. Required when an access key id is set. Stored protected",
                                          new AttributeRequired
                                          {
                                              Required = false
                                          }, new MessageRequired
                                             {
                                             }, testId: "Gallerel.Agent.Aws-account-secretaccesskey")
    };

    /// <summary>
    /// Builds the Regions tab of an account: a repeat of accordion panels, each holding the
    /// region's Enabled, Name and Description fields.
    /// </summary>
    private static List<ISchema> SettingsRegionsUI()
    {
        // Accordion template applied to each region item of the repeat built below.
        SchemaContainersWithTestId accordionTabsContainer = new(ContainerType.Accordion)
                                                            {
                                                                testId = "Gallerel.Agent.Aws-region-accordion"
                                                            };

        // Two repeats are nested here. $parent.$index is the enclosing account's position and
        // $index is the region's, so the third region of the first account shows
        // Accounts[0].Regions[2].Name.
        accordionTabsContainer.AddSchemaInContainer("accordion-region",
                                                    "<span><i class=\"far fa-fw fa-globe\" title=\"Region\"></i></span> Region: {{$AutoField.this.Settings.Monitoring.Accounts[$parent.$index].Regions[$index].Name}}",
                                                    [
                                                        new SchemaCheckboxOverrideWithTestId("Enabled", // Property of type bool
                                                                                             "Enabled",
                                                                                             "When checked, AWS resources in this region are monitored", // Description
                                                                                             testId: "Gallerel.Agent.Aws-region-enabled"),
                                                        new SchemaInputAttrMsgsWithTestId("Name", // Property of type string
                                                                                          FieldType.Text,
                                                                                          "Region",
                                                                                          "The region code, for example eu-north-1", // Description
                                                                                          new AttributeRequired
                                                                                          {
                                                                                              Required = true
                                                                                          }, new MessageRequired
                                                                                             {
                                                                                                 Required = "Region code is required"
                                                                                             }, testId: "Gallerel.Agent.Aws-region-name"),
                                                        new SchemaInputAttrMsgsWithTestId("Description", // Property of type string
                                                                                          FieldType.Text1Line,
                                                                                          "Description",
                                                                                          "User-friendly description", // Description
                                                                                          new AttributeRequired
                                                                                          {
                                                                                              Required = false
                                                                                          }, new MessageRequired
                                                                                             {
                                                                                             }, testId: "Gallerel.Agent.Aws-region-description")
                                                    ]);

        // Regions is relative to the current account, and new entries start from new
        // RegionSettings(). The repeat is not marked required, which allows the empty list that
        // its description treats as "every enabled region".
        SchemaRepeatWithTestId repeatSchema = new("Regions", "Regions", "Optional. Leave the list empty to monitor every region that is enabled for the account in AWS. Add regions to monitor only those", // Description
                                                  [ accordionTabsContainer ],
                                                  new RegionSettings(), testId: "Gallerel.Agent.Aws-repeat-regions");

        // Single-element list holding the repeat, placed as the Regions tab content.
        return [ repeatSchema ];
    }

    /// <summary>
    /// Builds a number field that reads one of the general thresholds.
    /// </summary>
    private static ISchema ThresholdField(string property, string label, string description, string testId, bool required = true, int max = int.MaxValue) => new SchemaInputAttrMsgsWithTestId(property,
                FieldType.Number,
                label,
                description,
                new AttributeRequiredMaxMin
                {
                    Required = required,
                    Max = max,
                    Min = 0
                }, new MessageRequired
                    {
                        Required = $"{label} must be set"
                    },
                testId: $"{TestIdPrefix}{testId}");

    /// <summary>
    /// Builds the enable checkbox, the description, and the optional evaluation period for a service.
    /// </summary>
    private static List<ISchema> ServiceGeneralFields(string property, string id, string serviceLabel, bool includeEvaluationPeriod, params ISchema[] extraFields)
    {
        // The first two fields of every service's General tab. With property Sqs and id sqs, the
        // paths become Sqs.Enabled and Sqs.Description, and the testIds become TestIdPrefix +
        // "sqs-enabled" and + "sqs-description". serviceLabel fills the texts, giving for example
        // "Enable monitoring of SQS Queues".
        List<ISchema> fields =
        [
            new SchemaCheckboxOverrideWithTestId($"{property}.Enabled",
                                                 $"Enable monitoring of {serviceLabel}",
                                                 $"When checked, Monitoring of {serviceLabel} is enabled for this account, otherwise it is not.",
                                                 testId: $"{TestIdPrefix}{id}-enabled"),
            new SchemaInputAttrMsgsWithTestId($"{property}.Description",
                                              FieldType.Text1Line,
                                              "Description",
                                              $"The user-friendly description for this {serviceLabel} configuration",
                                              new AttributeRequired
                                              {
                                                  Required = false
                                              }, new MessageRequired
                                                 {
                                                 }, testId: $"{TestIdPrefix}{id}-description")
        ];

        // CloudWatch alarms pass false and get no evaluation period field. SQS, SNS, EventBridge
        // and Lambda pass true.
        if (includeEvaluationPeriod)
        {
            // Required window length, limited to 1 through 1440, bound at a path such as
            // Lambda.EvaluationPeriodMinutes relative to the account.
            fields.Add(new SchemaInputAttrMsgsWithTestId($"{property}.EvaluationPeriodMinutes",
                                                         FieldType.Number,
                                                         "Evaluation period (minutes)",
                                                         "The CloudWatch metric window. Metrics are summed over this many minutes back from now",
                                                         new AttributeRequiredMaxMin
                                                         {
                                                             Required = true,
                                                             Max = ConfigurationValidator.MaxEvaluationPeriodMinutes,
                                                             Min = 1
                                                         }, new MessageRequired
                                                            {
                                                                Required = "Evaluation period must be set"
                                                            },
                                                         testId: $"{TestIdPrefix}{id}-evaluationperiodminutes"));
        }

        // Service-specific extras are appended after the fixed fields, so the SQS dead-letter
        // pattern appears after the evaluation period. When no extras are passed, params supplies
        // an empty array and nothing is added.
        fields.AddRange(extraFields);

        // The caller places this list, unchanged, as the content of the service's General tab.
        return fields;
    }

    /// <summary>
    /// Builds the exclude filters repeat used by every service tab.
    /// </summary>
    private static List<ISchema> ServiceExcludeFiltersFields(string property, string id, string resourceLabel)
    {
        // Each exclude filter becomes an accordion panel. The testId combines the prefix and id,
        // e.g. TestIdPrefix + "sns-excludefilters-accordion".
        SchemaContainersWithTestId excludeFiltersAccordionTabsContainer = new(ContainerType.Accordion)
                                                                          {
                                                                              testId = $"{TestIdPrefix}{id}-excludefilters-accordion"
                                                                          };

        // In this interpolated string, {{{{ and }}}} each yield a literal double brace while
        // {property} is substituted. For Sqs the header becomes "Filter:
        // {{$AutoField.this.Settings.Monitoring.Accounts[$parent.$index].Sqs.ExcludeFilters[$index].Filter}}",
        // a template the form evaluates per filter, with $parent.$index naming the account.
        excludeFiltersAccordionTabsContainer.AddSchemaInContainer("accordion-excludefilter",
                                                                  $"<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{{{$AutoField.this.Settings.Monitoring.Accounts[$parent.$index].{property}.ExcludeFilters[$index].Filter}}}}",
                                                                  [
                                                                      new SchemaCheckboxOverrideWithTestId("Enabled",
                                                                                                           "Enabled",
                                                                                                           "When checked, this RegEx is in use",
                                                                                                           testId: $"{TestIdPrefix}{id}-excludefilter-enabled"),
                                                                      new SchemaInputAttrMsgsWithTestId("Filter",
                                                                                                        FieldType.Text,
                                                                                                        "Filter expression",
                                                                                                        $"RegEx filter used to match {resourceLabel} names (case-insensitive)",
                                                                                                        new AttributeRequired
                                                                                                        {
                                                                                                            Required = true
                                                                                                        }, new MessageRequired
                                                                                                           {
                                                                                                           }, testId: $"{TestIdPrefix}{id}-excludefilter-filter")
                                                                  ]);

        // Repeat at {property}.ExcludeFilters, e.g. Lambda.ExcludeFilters, relative to the
        // account, with new ExcludeFilter() as the template for added filters. Enabled and Filter
        // inside refer to each filter item, and Filter is required. Appending "s" to resourceLabel
        // makes the plural, e.g. "Lambda Functions".
        return
        [
            new SchemaRepeatWithTestId($"{property}.ExcludeFilters",
                                       $"{resourceLabel} exclusion filter",
                                       $"Whether the agent should exclude {resourceLabel}s that have a matching name with RegEx. An excluded resource is not monitored and, if it was monitored before, is removed after the usual three cycles.",
                                       [ excludeFiltersAccordionTabsContainer ],
                                       new ExcludeFilter(), testId: $"{TestIdPrefix}{id}-repeat-excludefilters")
        ];
    }

    /// <summary>
    /// Builds the Specific tab with the threshold overrides and the service specific fields of one resource.
    /// </summary>
    private static List<ISchema> ServiceSpecificFields(string property, string listProperty, string id, string resourceLabel, string nameDescription, object defaultValue, params ISchema[] thresholdFields)
    {
        // Fixed fields of one per-resource override, relative to one list item: Name and Region
        // are required, Description is optional. nameDescription varies by service because the
        // expected name differs, e.g. {event bus}/{rule} for EventBridge rules on a non-default
        // bus.
        List<ISchema> specificFields =
        [
            new SchemaInputAttrMsgsWithTestId("Name",
                                              FieldType.Text,
                                              "Name",
                                              nameDescription,
                                              new AttributeRequired
                                              {
                                                  Required = true
                                              }, new MessageRequired
                                                 {
                                                     Required = "Name is required"
                                                 }, testId: $"{TestIdPrefix}{id}-specific-name"),
            new SchemaInputAttrMsgsWithTestId("Region",
                                              FieldType.Text,
                                              "Region",
                                              "The region code of the resource, for example eu-north-1",
                                              new AttributeRequired
                                              {
                                                  Required = true
                                              }, new MessageRequired
                                                 {
                                                     Required = "Region is required"
                                                 }, testId: $"{TestIdPrefix}{id}-specific-region"),
            new SchemaInputAttrMsgsWithTestId("Description",
                                              FieldType.Text1Line,
                                              "Description",
                                              "User-friendly description",
                                              new AttributeRequired
                                              {
                                                  Required = false
                                              }, new MessageRequired
                                                 {
                                                 }, testId: $"{TestIdPrefix}{id}-specific-description")
        ];

        // The service's override fields follow the three fixed fields. Callers build the numeric
        // ones with required false, so an entry may leave them empty.
        specificFields.AddRange(thresholdFields);

        // Accordion template for one override entry; its testId is TestIdPrefix +
        // "{id}-specific-accordion".
        SchemaContainersWithTestId specificAccordionTabsContainer = new(ContainerType.Accordion)
                                                                    {
                                                                        testId = $"{TestIdPrefix}{id}-specific-accordion"
                                                                    };

        // Uses the same brace escaping as the filter header. For Sns with listProperty
        // SpecificTopics it becomes "SNS Topic:
        // {{$AutoField.this.Settings.Monitoring.Accounts[$parent.$index].Sns.SpecificTopics[$index].Name}}",
        // and resourceLabel also fills the icon's title.
        specificAccordionTabsContainer.AddSchemaInContainer("accordion-specific",
                                                            $"<span><i class=\"far fa-fw fa-bullseye\" title=\"{resourceLabel}\"></i></span> {resourceLabel}: {{{{$AutoField.this.Settings.Monitoring.Accounts[$parent.$index].{property}.{listProperty}[$index].Name}}}}",
                                                            specificFields);

        // Repeat at {property}.{listProperty}, e.g. EventBridge.SpecificRules. defaultValue is
        // typed object so each service can supply its own item type, such as new
        // SpecificEventBridgeRule(), as the template for added entries. The label becomes e.g.
        // "Specific EventBridge Rules".
        return
        [
            new SchemaRepeatWithTestId($"{property}.{listProperty}",
                                       $"Specific {resourceLabel}s",
                                       $"{resourceLabel}s with their own thresholds. A threshold that is left empty uses the value from the Thresholds tab. The Edit action on a resource adds and updates entries in this list.",
                                       [ specificAccordionTabsContainer ],
                                       defaultValue, testId: $"{TestIdPrefix}{id}-repeat-specific")
        ];
    }

    /// <summary>
    /// Joins the service tabs over the given content.
    /// </summary>
    private static List<ISchema> ServiceTabs(string id, List<ISchema> general, List<ISchema> thresholds, List<ISchema> excludeFilters, List<ISchema> specific)
    {
        // One tab strip per service, with testId TestIdPrefix + "{id}-tabs", e.g.
        // "...lambda-tabs". The tab ids tabGeneral, tabThresholds and so on repeat across
        // services, each inside its own container.
        SchemaContainersWithTestId tabsContainer = new(ContainerType.Tabs)
                                                   {
                                                       testId = $"{TestIdPrefix}{id}-tabs"
                                                   };

        // Every service shows its four tabs in this fixed order: General, Thresholds, Exclude
        // Filters, Specific. The lists passed in are used as built.
        tabsContainer.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General", general);
        tabsContainer.AddSchemaInContainer("tabThresholds", "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds", thresholds);
        tabsContainer.AddSchemaInContainer("tabExcludeFilters", "<i class=\"far fa-filter\"></i> Exclude Filters", excludeFilters);
        tabsContainer.AddSchemaInContainer("tabSpecific", "<i class=\"far fa-fw fa-bullseye\"></i> Specific", specific);

        return [ tabsContainer ];
    }

    /// <summary>
    /// SQS passes true for the evaluation period and adds one extra General field: an optional
    /// case-insensitive name pattern that marks further queues as dead-letter queues.
    /// </summary>
    private static List<ISchema> SettingsSqsUI()
    {
        List<ISchema> general = ServiceGeneralFields("Sqs", "sqs", "SQS Queues", true,
                                                     new SchemaInputAttrMsgsWithTestId("Sqs.DeadLetterQueueNamePattern",
                                                                                       FieldType.Text,
                                                                                       "Dead-letter queue name pattern",
                                                                                       "RegEx (case-insensitive) on the queue name. A matching queue is monitored as a dead-letter queue, in addition to every queue that another queue points at with a redrive policy. Leave empty to rely on redrive policies only",
                                                                                       new AttributeRequired
                                                                                       {
                                                                                           Required = false
                                                                                       }, new MessageRequired
                                                                                          {
                                                                                          }, testId: $"{TestIdPrefix}sqs-deadletterqueuenamepattern"));

        // ThresholdField is used with its defaults here: required, minimum 0, maximum
        // int.MaxValue. Its required message is the label plus " must be set", e.g. "Message count
        // Warning must be set", and its testId is TestIdPrefix followed by the given id. All six
        // descriptions end with ZeroTurnsOff.
        List<ISchema> thresholds =
        [
            ThresholdField("Sqs.MessageCountWarning",
                           "Message count Warning",
                           "The number of visible messages on a queue at which the Warning alert is raised." + ZeroTurnsOff,
                           "sqs-messagecountwarning"),
            ThresholdField("Sqs.MessageCountError",
                           "Message count Error",
                           "The number of visible messages on a queue at which the Error alert is raised." + ZeroTurnsOff,
                           "sqs-messagecounterror"),
            ThresholdField("Sqs.OldestMessageAgeWarningSeconds",
                           "Oldest message age Warning (seconds)",
                           "The age in seconds of the oldest message on a queue at which the Warning alert is raised." + ZeroTurnsOff,
                           "sqs-oldestmessageagewarningseconds"),
            ThresholdField("Sqs.OldestMessageAgeErrorSeconds",
                           "Oldest message age Error (seconds)",
                           "The age in seconds of the oldest message on a queue at which the Error alert is raised." + ZeroTurnsOff,
                           "sqs-oldestmessageageerrorseconds"),
            ThresholdField("Sqs.DeadLetterMessageCountWarning",
                           "Dead-letter message count Warning",
                           "The number of messages on a dead-letter queue at which the Warning alert is raised." + ZeroTurnsOff,
                           "sqs-deadlettermessagecountwarning"),
            ThresholdField("Sqs.DeadLetterMessageCountError",
                           "Dead-letter message count Error",
                           "The number of messages on a dead-letter queue at which the Error alert is raised. When a queue reaches both thresholds, Error wins." + ZeroTurnsOff,
                           "sqs-deadlettermessagecounterror")
        ];

        // Override fields pass required false and drop the "Sqs." prefix, because they bind to one
        // item of Sqs.SpecificQueues. There are four overrides. The dead-letter thresholds have no
        // fields of their own; per their descriptions, the two message-count overrides stand in
        // for them on dead-letter queues.
        return ServiceTabs("sqs", general, thresholds, ServiceExcludeFiltersFields("Sqs", "sqs", "SQS Queue"),
                           ServiceSpecificFields("Sqs", "SpecificQueues", "sqs", "SQS Queue", "The queue name, exactly as shown in Gallerel",
                                                 new SpecificSqsQueue(),
                                                 ThresholdField("MessageCountWarning", "Message count Warning", "Overrides the message count Warning threshold (for a dead-letter queue: the dead-letter Warning threshold)", "sqs-specific-messagecountwarning", false),
                                                 ThresholdField("MessageCountError", "Message count Error", "Overrides the message count Error threshold (for a dead-letter queue: the dead-letter Error threshold)", "sqs-specific-messagecounterror", false),
                                                 ThresholdField("OldestMessageAgeWarningSeconds", "Oldest message age Warning (seconds)", "Overrides the oldest message age Warning threshold. Not used for dead-letter queues", "sqs-specific-oldestmessageagewarningseconds", false),
                                                 ThresholdField("OldestMessageAgeErrorSeconds", "Oldest message age Error (seconds)", "Overrides the oldest message age Error threshold. Not used for dead-letter queues", "sqs-specific-oldestmessageageerrorseconds", false)));
    }

    /// <summary>
    /// SNS gets an evaluation period but no extra General fields, so params extraFields is empty.
    /// </summary>
    private static List<ISchema> SettingsSnsUI()
    {
        List<ISchema> general = ServiceGeneralFields("Sns", "sns", "SNS Topics", true);

        // Besides the two required failure counts, this tab holds two checkboxes. A Thresholds tab
        // is not limited to numeric fields.
        List<ISchema> thresholds =
        [
            ThresholdField("Sns.FailedNotificationsWarning",
                           "Failed notifications Warning",
                           "The number of failed notifications in the evaluation period at which the Warning alert is raised." + ZeroTurnsOff,
                           "sns-failednotificationswarning"),
            ThresholdField("Sns.FailedNotificationsError",
                           "Failed notifications Error",
                           "The number of failed notifications in the evaluation period at which the Error alert is raised." + ZeroTurnsOff,
                           "sns-failednotificationserror"),
            new SchemaCheckboxOverrideWithTestId("Sns.WarnOnPendingConfirmation",
                                                 "Warn on subscriptions pending confirmation",
                                                 "When checked, a topic with subscriptions that are still pending confirmation raises the Warning alert",
                                                 testId: $"{TestIdPrefix}sns-warnonpendingconfirmation"),
            new SchemaCheckboxOverrideWithTestId("Sns.WarnOnNoSubscriptions",
                                                 "Warn on topics without subscriptions",
                                                 "When checked, a topic without any subscription raises the Warning alert",
                                                 testId: $"{TestIdPrefix}sns-warnonnosubscriptions")
        ];

        // Only the two failed-notification counts can be overridden per topic. The
        // pending-confirmation and no-subscription checkboxes have no per-topic counterpart.
        return ServiceTabs("sns", general, thresholds, ServiceExcludeFiltersFields("Sns", "sns", "SNS Topic"),
                           ServiceSpecificFields("Sns", "SpecificTopics", "sns", "SNS Topic", "The topic name, exactly as shown in Gallerel",
                                                 new SpecificSnsTopic(),
                                                 ThresholdField("FailedNotificationsWarning", "Failed notifications Warning", "Overrides the failed notifications Warning threshold", "sns-specific-failednotificationswarning", false),
                                                 ThresholdField("FailedNotificationsError", "Failed notifications Error", "Overrides the failed notifications Error threshold", "sns-specific-failednotificationserror", false)));
    }

    /// <summary>
    /// EventBridge uses the standard general fields with an evaluation period and no extras.
    /// </summary>
    private static List<ISchema> SettingsEventBridgeUI()
    {
        List<ISchema> general = ServiceGeneralFields("EventBridge", "eventbridge", "EventBridge Rules", true);

        // One Error threshold and two Warning thresholds, each required and at least 0. The Error
        // description adds that a disabled rule always raises Error.
        List<ISchema> thresholds =
        [
            ThresholdField("EventBridge.FailedInvocationsError",
                           "Failed invocations Error",
                           "The number of failed invocations in the evaluation period at which the Error alert is raised. A rule that is not enabled always raises the Error alert." + ZeroTurnsOff,
                           "eventbridge-failedinvocationserror"),
            ThresholdField("EventBridge.ThrottledRulesWarning",
                           "Throttled Warning",
                           "The number of throttled rule executions in the evaluation period at which the Warning alert is raised." + ZeroTurnsOff,
                           "eventbridge-throttledruleswarning"),
            ThresholdField("EventBridge.InvocationsSentToDlqWarning",
                           "Sent to dead-letter queue Warning",
                           "The number of invocations sent to a dead-letter queue in the evaluation period at which the Warning alert is raised." + ZeroTurnsOff,
                           "eventbridge-invocationssenttodlqwarning")
        ];

        // The name description spells out the bus-qualified form so that override entries can name
        // rules on any bus. Each of the three thresholds has an optional override.
        return ServiceTabs("eventbridge", general, thresholds, ServiceExcludeFiltersFields("EventBridge", "eventbridge", "EventBridge Rule"),
                           ServiceSpecificFields("EventBridge", "SpecificRules", "eventbridge", "EventBridge Rule", "The rule name, exactly as shown in Gallerel: the rule name on the default event bus, {event bus}/{rule} on any other bus",
                                                 new SpecificEventBridgeRule(),
                                                 ThresholdField("FailedInvocationsError", "Failed invocations Error", "Overrides the failed invocations Error threshold", "eventbridge-specific-failedinvocationserror", false),
                                                 ThresholdField("ThrottledRulesWarning", "Throttled Warning", "Overrides the throttled Warning threshold", "eventbridge-specific-throttledruleswarning", false),
                                                 ThresholdField("InvocationsSentToDlqWarning", "Sent to dead-letter queue Warning", "Overrides the sent to dead-letter queue Warning threshold", "eventbridge-specific-invocationssenttodlqwarning", false)));
    }

    /// <summary>
    /// Lambda uses the standard general fields with an evaluation period and no extras.
    /// </summary>
    private static List<ISchema> SettingsLambdaUI()
    {
        List<ISchema> general = ServiceGeneralFields("Lambda", "lambda", "Lambda Functions", true);

        // Five thresholds. Only the duration percentage passes max: 100, so it is capped at 100
        // while the counts keep the int.MaxValue cap. Per its description, a value of 80 raises
        // the warning when the longest run reaches 80% of the timeout.
        List<ISchema> thresholds =
        [
            ThresholdField("Lambda.ErrorsWarning",
                           "Errors Warning",
                           "The number of errors in the evaluation period at which the Warning alert is raised." + ZeroTurnsOff,
                           "lambda-errorswarning"),
            ThresholdField("Lambda.ErrorsError",
                           "Errors Error",
                           "The number of errors in the evaluation period at which the Error alert is raised. A function in the Failed or Inactive state, or whose last update failed, always raises the Error alert." + ZeroTurnsOff,
                           "lambda-errorserror"),
            ThresholdField("Lambda.ThrottlesWarning",
                           "Throttles Warning",
                           "The number of throttled invocations in the evaluation period at which the Warning alert is raised." + ZeroTurnsOff,
                           "lambda-throttleswarning"),
            ThresholdField("Lambda.DeadLetterErrorsWarning",
                           "Dead-letter errors Warning",
                           "The number of events that could not be delivered to the function's dead-letter queue in the evaluation period at which the Warning alert is raised." + ZeroTurnsOff,
                           "lambda-deadlettererrorswarning"),
            ThresholdField("Lambda.DurationWarningPercentOfTimeout",
                           "Duration Warning (% of timeout)",
                           "The Warning alert is raised when the longest run in the evaluation period reaches this percentage of the function timeout." + ZeroTurnsOff,
                           "lambda-durationwarningpercentoftimeout",
                           max: 100)
        ];

        // The duration override passes false positionally for required, then max: 100 by name. All
        // five general thresholds can be overridden per function.
        return ServiceTabs("lambda", general, thresholds, ServiceExcludeFiltersFields("Lambda", "lambda", "Lambda Function"),
                           ServiceSpecificFields("Lambda", "SpecificFunctions", "lambda", "Lambda Function", "The function name, exactly as shown in Gallerel",
                                                 new SpecificLambdaFunction(),
                                                 ThresholdField("ErrorsWarning", "Errors Warning", "Overrides the errors Warning threshold", "lambda-specific-errorswarning", false),
                                                 ThresholdField("ErrorsError", "Errors Error", "Overrides the errors Error threshold", "lambda-specific-errorserror", false),
                                                 ThresholdField("ThrottlesWarning", "Throttles Warning", "Overrides the throttles Warning threshold", "lambda-specific-throttleswarning", false),
                                                 ThresholdField("DeadLetterErrorsWarning", "Dead-letter errors Warning", "Overrides the dead-letter errors Warning threshold", "lambda-specific-deadlettererrorswarning", false),
                                                 ThresholdField("DurationWarningPercentOfTimeout", "Duration Warning (% of timeout)", "Overrides the duration Warning threshold", "lambda-specific-durationwarningpercentoftimeout", false, max: 100)));
    }

    /// <summary>
    /// CloudWatch alarms pass false, so there is no evaluation period, and there are no numeric
    /// thresholds. The Thresholds tab holds a single select instead.
    /// </summary>
    private static List<ISchema> SettingsCloudWatchAlarmsUI()
    {
        List<ISchema> general = ServiceGeneralFields("CloudWatchAlarms", "cloudwatchalarms", "CloudWatch Alarms", false);

        // The account-wide select reads InsufficientDataStatusList, in which each status from
        // InsufficientDataStatuses.All is both key and label.
        List<ISchema> thresholds =
        [
            new SchemaSelect("CloudWatchAlarms.InsufficientDataStatus", // Property of type string
                             "Status for INSUFFICIENT_DATA",
                             "The Gallerel status of an alarm that is in the INSUFFICIENT_DATA state. An alarm in the ALARM state always raises the Error alert",
                             "key as value for (key,value) in $AutoField.values.InsufficientDataStatusList")
        ];

        // The per-alarm override reads SpecificInsufficientDataStatusList instead. That list
        // places an extra entry ahead of the same statuses, so an override can be cleared back to
        // the account value.
        return ServiceTabs("cloudwatchalarms", general, thresholds, ServiceExcludeFiltersFields("CloudWatchAlarms", "cloudwatchalarms", "CloudWatch Alarm"),
                           ServiceSpecificFields("CloudWatchAlarms", "SpecificAlarms", "cloudwatchalarms", "CloudWatch Alarm", "The alarm name, exactly as shown in Gallerel",
                                                 new SpecificCloudWatchAlarm(),
                                                 new SchemaSelect("InsufficientDataStatus",
                                                                  "Status for INSUFFICIENT_DATA",
                                                                  "Overrides the status of this alarm in the INSUFFICIENT_DATA state",
                                                                  "key as value for (key,value) in $AutoField.values.SpecificInsufficientDataStatusList")));
    }

    /// <summary>
    /// <see cref="SchemaContainers"/> with support for the optional testId property.
    /// </summary>
    public class SchemaContainersWithTestId(ContainerType containerType, string? testId = null) : SchemaContainers(containerType)
    {
        /// <summary>
        /// Filled from the optional primary constructor parameter and null when it is omitted.
        /// Every caller in this class sets it through an object initializer instead.
        /// </summary>
        public string? testId { get; set; } = testId;
    }

    /// <summary>
    /// <see cref="SchemaCheckboxOverride"/> with support for the optional testId property.
    /// </summary>
    public class SchemaCheckboxOverrideWithTestId(string property, string label, string description, string? testId = null) : SchemaCheckboxOverride(property, label, description)
    {
        public string? testId { get; set; } = testId;
    }

    /// <summary>
    /// <see cref="SchemaInputAttrMsgs"/> with support for the optional testId property.
    /// </summary>
    public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
    {
        /// <summary>
        /// Also settable after construction, although every caller here supplies it through the
        /// constructor.
        /// </summary>
        public string? testId { get; set; }

        /// <summary>
        /// Unlike the container and repeat variants, testId is a mandatory constructor argument
        /// here. All other arguments are passed unchanged to SchemaInputAttrMsgs.
        /// </summary>
        public SchemaInputAttrMsgsWithTestId(string property, FieldType fieldType, string label, string? description, IAttribute attr, IMessage msgs, string testId) : base(property, fieldType, label, description, attr, msgs)
        {
            // "this." is needed because the parameter and the property share the name testId.
            this.testId = testId;
        }
    }

    /// <summary>
    /// <see cref="SchemaRepeat"/> with support for the optional testId property.
    /// </summary>
    public class SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string? testId = null) : SchemaRepeat(repeatProperty, label, description, children, defaultValue)
    {
        /// <summary>
        /// Filled from the primary constructor parameter. The accounts repeat passes it
        /// positionally; the other repeats pass it by name.
        /// </summary>
        public string? testId { get; set; } = testId;
    }

    /// <summary>
    /// Holds the option lists that select expressions read as $AutoField.values.PropertyName.
    /// Because it is serialized inside the container, each property name must match the name used
    /// in the expression strings, e.g. CertificateKeySizeList. All lists are filled once, in the
    /// constructor.
    /// </summary>
    private class StaticValues : IValues
    {
        /// <summary>
        /// Each entry uses the level name, e.g. Information, as both key and label, so the stored
        /// setting is the name as text.
        /// </summary>
        public Dictionary<string, string> LogLevels { get; }
        public Dictionary<string, string> AiProviders { get; }
        public Dictionary<string, string> EncryptionAlgorithmList { get; }

        /// <summary>
        /// Keys are the stored store identifiers and values are the labels shown in the select.
        /// </summary>
        public Dictionary<string, string> CertificateStoreList { get; set; }
        public Dictionary<string, string> CertificateStoreLocationList { get; set; }

        /// <summary>
        /// Integer keys are serialized as JSON string keys. The key size selects turn them back
        /// into numbers with (key*1).
        /// </summary>
        public Dictionary<int, string> CertificateKeySizeList { get; set; }

        /// <summary>
        /// Source for the account-wide INSUFFICIENT_DATA select; keys and labels are identical.
        /// </summary>
        public Dictionary<string, string> InsufficientDataStatusList { get; set; }

        /// <summary>
        /// Source for the per-alarm override select; it holds the same statuses as the list above
        /// plus one leading entry.
        /// </summary>
        public Dictionary<string, string> SpecificInsufficientDataStatusList { get; set; }

        public StaticValues()
        {
            // Filled by enumerating every Serilog LogEventLevel. The option list follows the enum
            // and needs no hand-written names.
            LogLevels = [];
            foreach (var logEventLevel in Enum.GetValues(typeof(Serilog.Events.LogEventLevel)))
            {
                LogLevels.Add(logEventLevel.ToString(), logEventLevel.ToString());
            }

            // Delegates to AiDiagnosticsSchemaBuilder, the same builder that supplies the AI
            // Diagnostics tab.
            AiProviders = AiDiagnosticsSchemaBuilder.GetAiProviders();

            // One entry, whose key is also its label; this is the only value the algorithm select
            // can store.
            EncryptionAlgorithmList = new()
                                      {
                                          { "AES256-RSA-OAEP", "AES256-RSA-OAEP" },
                                      };

            CertificateStoreList = new()
                                   {
                                       { "WindowsCertificateStore", "Windows Certificate Store" },
                                       { "FileCertificateStore", "File Certificate Store" },
                                       { "ApiCertificateStore", "API Certificate Store" }
                                   };

            CertificateStoreLocationList = new()
                                           {
                                               { "CurrentUser", "Current User" },
                                               { "LocalMachine", "Local Machine" }
                                           };

            // Six key sizes, keyed by bit length. The labels carry the guidance text shown in the
            // select.
            CertificateKeySizeList = new()
                                     {
                                         { 2048, "2048 - Minimum recommended" },
                                         { 3072, "3072 - Good balance of security/performance" },
                                         { 4096, "4096 - High security" },
                                         { 7680, "7680 - Very high security (uncommon)" },
                                         { 8192, "8192 - Maximum practical size" },
                                         { 15360, "15360 - Extremely rare, mostly theoretical" }
                                     };

            // ToDictionary throws if InsufficientDataStatuses.All yields the same status twice,
            // because each status is used as both key and value.
            InsufficientDataStatusList = InsufficientDataStatuses.All.ToDictionary(status => status, status => status);

            // A leading option clears the account wide value, the states follow behind it.
            SpecificInsufficientDataStatusList = new()
                                                 {
                                                     { string.Empty, "Use the account default" },
                                                 };
            // Statuses are added after the leading entry. Add throws ArgumentException if a status
            // repeats or collides with a key already present.
            foreach (var status in InsufficientDataStatuses.All)
            {
                SpecificInsufficientDataStatusList.Add(status, status);
            }
        }
    }
}
