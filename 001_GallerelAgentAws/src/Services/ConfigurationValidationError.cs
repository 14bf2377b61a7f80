/*
 * One finding of the configuration validator: a stable code such as ACC-NAME-001 and its message.
 */
namespace Gallerel.Agent.Aws.Services;

public sealed record ConfigurationValidationError(string Code, string Message);
