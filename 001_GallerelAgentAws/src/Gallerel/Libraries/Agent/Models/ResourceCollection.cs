namespace Gallerel.Libraries.Agent.Models;

/// <summary>
/// The resources of one processor. Writers and the heartbeat share it, so every member locks.
/// </summary>
public class ResourceCollection : List<Resource>
{
    private readonly object _gate = new();

    /// <summary>
    /// Replaces the first resource that matches, or adds the resource.
    /// </summary>
    public void AddOrReplace(Resource resource, Func<Resource, bool> match)
    {
        lock (_gate)
        {
            var index = FindIndex(r => match(r));
            if (index >= 0)
                this[index] = resource;
            else
                Add(resource);
        }
    }

    public new int RemoveAll(Predicate<Resource> match)
    {
        lock (_gate)
        {
            return base.RemoveAll(match);
        }
    }

    /// <summary>
    /// A copy that can be read while the pipeline writes.
    /// </summary>
    public List<Resource> Snapshot()
    {
        lock (_gate)
        {
            return [.. this];
        }
    }
}
