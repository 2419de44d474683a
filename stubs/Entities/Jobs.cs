// Stand-in for Unity.Entities chunk jobs: a query's entities make one chunk, and Schedule runs the job on it at once.
using System.Collections.Generic;
using Unity.Burst.Intrinsics;
using Unity.Jobs;

namespace Unity.Entities;

/// <summary>
/// Schedule and ScheduleParallel call Execute at once on the calling thread, pass every matching
/// entity as a single chunk with index 0 and no enabled mask, and return dependsOn unchanged,
/// unlike Unity, which queues the job on worker threads and returns a new handle.
/// </summary>
public interface IJobChunk
{
    void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask);
}

public struct ArchetypeChunk
{
    internal EntityManager Manager;
    internal List<Entity> Entities;

    public BufferAccessor<T> GetBufferAccessor<T>(ref BufferTypeHandle<T> handle)
    {
        var buffers = new List<DynamicBuffer<T>>();
        foreach (Entity entity in Entities) buffers.Add(Manager.GetBuffer<T>(entity));
        return new BufferAccessor<T>(buffers);
    }
}

public struct BufferAccessor<T>
{
    private readonly List<DynamicBuffer<T>> buffers;
    internal BufferAccessor(List<DynamicBuffer<T>> buffers) { this.buffers = buffers; }
    public int Length => buffers.Count;
    public DynamicBuffer<T> this[int index] => buffers[index];
}

public struct BufferTypeHandle<T>
{
    public void Update(ref SystemState state) { }
}

public static class JobChunkExtensions
{
    public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobChunk
    {
        List<Entity> entities = query.Match();
        if (entities.Count > 0) job.Execute(new ArchetypeChunk { Manager = query.Manager, Entities = entities }, 0, false, default);
        return dependsOn;
    }

    public static JobHandle ScheduleParallel<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobChunk =>
        Schedule(job, query, dependsOn);
}
