/*
 * Checks that CommandLineOptions.Enumerate splits on commas, trims items and keeps empty ones.
 */
using System;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UsTests
{
    [Fact]
    public void EnumerateSplitsTrimmedItemsLazilyKeepingEmptyOnes()
    {
        Assert.Equal(new[] { "a", "b", "", "c" }, us.CommandLineOptions.Enumerate(" a, b ,,c").ToArray());
        // Null input fails only when enumerated.
        var lazy = us.CommandLineOptions.Enumerate(null);
        Assert.Throws<NullReferenceException>(() => lazy.ToArray());
    }
}
