namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Envelope of a message on a pipeline channel; <see cref="Type"/> is the discriminator the
/// pipeline routes on, and subclasses carry the payloads.
/// </summary>
public abstract class UnionTypeBase<TType>
{
    public TType Type { get; set; } = default!;
}
