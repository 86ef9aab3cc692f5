/*
 * Checks small value types: PropertyBag name lookup and removal, WritableProperty change
 * notification, ServerInfo formatting and address comparison, and round trips of native ulong, int
 * and string arrays through Module1 helpers.
 */
using System.Collections.Generic;
using System.Net;
using Havok.Vdb;
using Xunit;

public unsafe class ValueTests
{
    [Fact]
    public void PropertyBagIgnoresRepeatedNameAndShiftsIndicesOnRemove()
    {
        var bag = new PropertyBag();
        bag.AddProperty("a", 1);
        bag.AddProperty("b", 2);
        // A name that is already present is ignored, so "a" keeps the value 1 and Count ends at 3.
        bag.AddProperty("a", 9);
        bag.AddProperty("c", 3);
        Assert.Equal(3, bag.Count);
        Assert.Equal(1, bag.GetPropertyValue("a"));

        Assert.True(bag.RemoveProperty("a"));
        // Removing a name that is gone returns false.
        Assert.False(bag.RemoveProperty("a"));
        bag.SetPropertyValue("c", 4);
        Assert.Equal(2, bag.GetPropertyValue("b"));
        Assert.Equal(4, bag.GetPropertyValue("c"));
        // Once "a" is removed, "c" moves from index 2 to index 1.
        Assert.Equal("c", bag[1].Name);

        // Setting a name that is not present adds nothing, and reading it returns null.
        bag.SetPropertyValue("x", 5);
        Assert.Null(bag.GetPropertyValue("x"));
        Assert.Equal(2, bag.Count);
    }

    [Fact]
    public void WritablePropertyRaisesOnlyOnRealChange()
    {
        var p = new WritableProperty("p", 1);
        var names = new List<string>();
        p.PropertyChanged += (s, e) => names.Add(e.PropertyName);
        p.Value = 1;
        // Of the five assignments only 1→null and null→2 change the value, so exactly two events
        // are raised, each naming the property "p".
        p.Value = null;
        p.Value = null;
        p.Value = 2;
        p.Value = 2;
        Assert.Equal(new[] { "p", "p" }, names);
        Assert.Equal(2, p.Value);
    }

    [Fact]
    public void ServerInfoNamesLocalhostAndComparesAddressAndPortOnly()
    {
        // An all-zero IPv4 address is shown as localhost, while the IPv6 loopback below is printed
        // as is.
        var a = new ServerInfo { _Name = "a", _IpAddress = new IPAddress(0L), _Port = 25001 };
        Assert.Equal("a (localhost:25001)", a.ToString());
        var b = new ServerInfo { _Name = "b", _IpAddress = IPAddress.Parse("10.0.0.2"), _Port = 25001 };
        Assert.Equal("b (10.0.0.2:25001)", b.ToString());
        Assert.Equal("v6 (::1:25001)", new ServerInfo { _Name = "v6", _IpAddress = IPAddress.IPv6Loopback, _Port = 25001 }.ToString());
        // A default instance is shown with localhost and port 0.
        Assert.Equal(" (localhost:0)", new ServerInfo().ToString());

        var c = new ServerInfo { _Name = "c", _Description = "other", _IpAddress = IPAddress.Parse("10.0.0.2"), _Port = 25001 };
        // Name and description are ignored, so b and c match until their ports differ.
        Assert.True(b.IsAddressEqual(c));
        c._Port = 25002;
        Assert.False(b.IsAddressEqual(c));
        Assert.False(a.IsAddressEqual(b));
    }

    [Fact]
    public void NullUlongListWritesEmpty()
    {
        var a = (UlongStorageArray*)Module1.AllocateNative((ulong)sizeof(UlongStorageArray));
        Module1.WriteUlongArray(new ulong[] { 7 }, a, default);
        // Writing null after a one-element array leaves the array empty.
        Module1.WriteUlongArray(null, a, default);
        Assert.Empty(Module1.ReadUlongListFromHk((UlongArrayView*)a));
    }

    [Fact]
    public void IntArrayRoundTripsAndNullWritesEmpty()
    {
        var a = (IntStorageArray*)Module1.AllocateNative((ulong)sizeof(IntStorageArray));
        Module1.WriteIntArray(new[] { 3, -4 }, a, default);
        // Order and negative values survive the write and read.
        Assert.Equal(new[] { 3, -4 }, Module1.ReadIntListFromHk((IntArrayView*)a));
        Module1.WriteIntArray(null, a, default);
        Assert.Empty(Module1.ReadIntListFromHk((IntArrayView*)a));
    }

    [Fact]
    public void EmptyStringArrayConvertsToEmptyList()
    {
        // A string array with no elements converts to an empty list.
        Assert.Empty(Module1.ReadStringArray(hkVdbFeed.NewStringArray(new string[0])));
    }
}
