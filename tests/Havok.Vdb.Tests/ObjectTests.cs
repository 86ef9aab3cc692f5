/*
 * Checks managed views over native records: property sets, object wrappers and live objects. A
 * record built by hkVdbFeed.NewRecord can be read in two ways. Properties converts fields to
 * managed types, while RawProperties keeps native values and pointers. NativePropertySetWrapper
 * and NativeObjectRecycler reuse disposed wrappers on new records. Reference counts read through
 * Refs show when a record is held or released, including after DeterministicStaticCleanup empties
 * the pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Havok.Vdb;
using Xunit;

// Static cleanup destroys the shared pools: this collection runs alone, after the parallel ones.
[CollectionDefinition("Objects", DisableParallelization = true)]
public class ObjectsCollection { }

[Collection("Objects")]
public unsafe class ObjectTests
{
    static Vector V(float x, float y, float z, float w) => new Vector { X = x, Y = y, Z = z, W = w };
    /// <summary>
    /// Reads a record's native reference count through Module1.StandIn.
    /// </summary>
    static int Refs(hkReflect.RecordVar* r) => Module1.StandIn<hkStandIn>(r).m_refCount;

    [Fact]
    public void RecordPropertiesReadByNameEnumeratedAndCounted()
    {
        var transform = new Transform { Translation = V(7, 8, 9, 1), Rotation = new Rotation { Column0 = V(1, 0, 0, 0), Column1 = V(0, 1, 0, 0), Column2 = V(0, 0, 1, 0) } };
        // Seven fields of different types. Keys keep their declared order, and Properties converts
        // each value to a managed type such as Vector, IList<ulong>, string, Aabb, Transform or
        // IList<string>.
        var rec = hkVdbFeed.NewRecord("Options", ("Count", 3), ("Pos", V(1, 2, 3, 4)), ("Ids", new ulong[] { 5, ulong.MaxValue }),
            ("Name", "grün"), ("Box", new Aabb { Min = V(-1, -2, -3, 0), Max = V(1, 2, 3, 0) }), ("Xf", transform), ("Tags", new[] { "a", "b" }));
        Havok.Vdb.Object o = NativeObjectRecycler.Create(rec);

        var props = o.Properties;
        Assert.Equal(7, props.Count);
        Assert.Equal(new[] { "Count", "Pos", "Ids", "Name", "Box", "Xf", "Tags" }, props.Keys);
        Assert.Equal(props.Keys, props.Select(p => p.Value.Name));
        Assert.Equal(new object[] { 3, V(1, 2, 3, 4) }, props.Values.Take(2).Select(p => p.Value));
        Assert.Equal(new ulong[] { 5, ulong.MaxValue }, (IList<ulong>)props["Ids"].Value);
        Assert.Equal("grün", props["Name"].Value);
        Assert.Equal(V(-1, -2, -3, 0), ((Aabb)props["Box"].Value).Min);
        Assert.Equal(V(1, 2, 3, 0), ((Aabb)props["Box"].Value).Max);
        Assert.Equal(transform, props["Xf"].Value);
        Assert.Equal(new[] { "a", "b" }, (IList<string>)props["Tags"].Value);

        // RawProperties keeps native forms instead: an hkVector4f for "Pos" and an IntPtr to a
        // UlongArrayView for "Ids".
        var raw = o.RawProperties;
        Assert.Equal(3, raw["Count"].Value);
        Assert.Equal(4f, ((hkVector4f)raw["Pos"].Value).m_w);
        Assert.IsType<IntPtr>(raw["Ids"].Value);
        Assert.Equal(2, Module1.GetUlongViewSize((UlongArrayView*)(IntPtr)raw["Ids"].Value));

        // A missing key gives null from the indexer, false from TryGetValue and ContainsKey, and a
        // null out value.
        Assert.Null(props["Missing"]);
        Assert.False(props.TryGetValue("Missing", out var missing));
        Assert.Null(missing);
        Assert.False(props.ContainsKey("Missing"));
        Assert.True(raw.TryGetValue("Name", out var name));
        Assert.Equal("Name", name.Name);
    }

    [Fact]
    public void DisposedViewsAreResurrectedOnAnotherRecordAndDestroyedAfterCleanup()
    {
        // Pending finalizers run before any reference is counted.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        var a = hkVdbFeed.NewRecord("A", ("x", 1));
        var b = hkVdbFeed.NewRecord("B", ("y", 2L));

        var set = NativePropertySetWrapper.Create(a, false);
        // Creating a wrapper takes a reference, raising the count of a to 2.
        Assert.Equal(2, Refs(a));
        set.Dispose();
        // The disposed wrapper is reused for b, so it is the same instance showing b's keys. The
        // count of a drops back to 1 and the count of b rises to 2.
        var again = NativePropertySetWrapper.Create(b, true);
        Assert.Same(set, again);
        Assert.Equal(new[] { "y" }, again.Keys);
        Assert.Equal(2L, again["y"].Value);
        Assert.Equal(1, Refs(a));
        Assert.Equal(2, Refs(b));

        var obj = NativeObjectRecycler.Create(a);
        obj.Dispose();
        // Object wrappers are recycled in the same way and read the new record's properties.
        var objAgain = NativeObjectRecycler.Create(b);
        Assert.Same(obj, objAgain);
        Assert.Equal(2L, objAgain.Properties["y"].Value);

        var pooled = NativePropertySetWrapper.Create(a, false);
        pooled.Dispose();
        var refsA = Refs(a);
        // Cleanup destroys the pooled wrapper, clearing m_hkobject and releasing one reference on
        // a.
        DeterministicStaticCleanup.CleanupStatics();
        Assert.True(pooled.m_hkobject == null);
        Assert.Equal(refsA - 1, Refs(a));

        var refsB = Refs(b);
        // Disposing after cleanup releases the reference straight away and clears m_hkobject. The
        // next Create then returns a new instance, not this one.
        again.Dispose();
        Assert.True(again.m_hkobject == null);
        Assert.Equal(refsB - 1, Refs(b));
        Assert.NotSame(again, NativePropertySetWrapper.Create(b, true));
    }

    [Fact]
    public void TweakedPropertiesReachTheRecord()
    {
        var rec = hkVdbFeed.NewRecord("Body", ("Mass", 2.5f), ("Pos", V(1, 2, 3, 9)), ("Ids", new ulong[] { 1, 2 }), ("Tags", new[] { "a" }));
        // A live object with id 7 over a tweaker of rec. Writes through its properties are read
        // back from the same record.
        var live = new NativeVdbLiveObject(7, hkVdbFeed.NewTweaker(rec));

        var record = NativeObjectRecycler.Create(rec).Properties;
        ((IWritableProperty)live.Properties["Mass"]).Value = 4f;
        Assert.Equal(4f, record["Mass"].Value);

        ((IWritableProperty)live.Properties["Pos"]).Value = V(5, 6, 7, 0);
        // Writing a vector leaves w at 9 in the record; only x, y and z change.
        Assert.Equal(V(5, 6, 7, 9), record["Pos"].Value);

        ((IWritableProperty)live.Properties["Ids"]).Value = new ulong[] { 3 };
        Assert.Equal(new ulong[] { 3 }, (IList<ulong>)record["Ids"].Value);

        // Writing a string list throws NotSupportedException and leaves the record unchanged.
        Assert.Throws<NotSupportedException>(() => ((IWritableProperty)live.Properties["Tags"]).Value = new[] { "b" });
        Assert.Equal(new[] { "a" }, (IList<string>)record["Tags"].Value);
    }
}
