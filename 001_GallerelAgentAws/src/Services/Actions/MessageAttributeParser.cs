/*
 * Validates free-text name=value lines and turns them into an attribute map with case-sensitive
 * keys. The whole input is rejected with an ArgumentException on the first malformed line, on a
 * repeated name, or when there are too many attributes. Null or blank input yields an empty map.
 */
namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Reads the message attributes that a user enters when they test a receiver (SNS topic), and
/// turns them into the attribute map the AWS API expects.
/// </summary>
public static class MessageAttributeParser
{
    /// <summary>
    /// AWS allows at most 10 message attributes on a single message.
    /// </summary>
    public const int MaxMessageAttributes = 10;

    /// <summary>
    /// AWS allows attribute names of at most 256 characters.
    /// </summary>
    public const int MaxNameLength = 256;

    /// <summary>
    /// Parses one "name=value" pair per line.
    /// </summary>
    public static Dictionary<string, string> Parse(string? attributes)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);

        if (string.IsNullOrWhiteSpace(attributes))
        {
            return result;
        }

        // TrimEntries also strips the carriage return left by Windows line endings, and blank
        // lines are skipped rather than rejected.
        foreach (var line in attributes.Split(['\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var separator = line.IndexOf('=');

            // Only the first '=' splits the line, so 'a=b=c' gives name 'a' and value 'b=c'. A
            // line with no '=', or one that starts with '=', gets an empty name and is rejected
            // below.
            var name = separator > 0 ? line[..separator].Trim() : string.Empty;
            var value = separator > 0 ? line[(separator + 1)..].Trim() : string.Empty;

            if (name.Length == 0 || value.Length == 0)
            {
                throw new ArgumentException($"The attribute line '{line}' is not in the form name=value.");
            }

            if (name.Length > MaxNameLength
                || !name.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_')
                || name.StartsWith('.') || name.EndsWith('.') || name.Contains("..")
                || name.StartsWith("AWS.", StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("Amazon.", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"'{name}' is not a valid attribute name. Use letters, digits, '_', '-' and '.', and do not start with 'AWS.' or 'Amazon.'.");
            }

            // Names compare ordinally, so 'Env' and 'env' count as two different attributes.
            if (!result.TryAdd(name, value))
            {
                throw new ArgumentException($"The attribute '{name}' is listed more than once.");
            }
        }

        // The count is checked only after every line has passed, so eleven well-formed lines are
        // reported here as 11, while any malformed line among them has already thrown.
        if (result.Count > MaxMessageAttributes)
        {
            throw new ArgumentException($"A message can have at most {MaxMessageAttributes} attributes; {result.Count} were entered.");
        }

        return result;
    }
}
