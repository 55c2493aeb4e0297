/*
 * Checks that AlphanumComparatorFast orders digit runs by value, sorts a string before a longer
 * one it begins, and copes with runs too long for int.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AlphanumComparatorFastTests
{
	[Fact]
	public void NumbersCompareByValueAndShorterTwinFirst()
	{
		string[] names = { "img10", "img2", "img1" };
		Array.Sort(names, new AlphanumComparatorFast());
		Assert.Equal(new[] { "img1", "img2", "img10" }, names);
		Assert.True(new AlphanumComparatorFast().Compare("a1", "a1b") < 0);
		Assert.True(new AlphanumComparatorFast().Compare("photo99999999999", "photo100000000000") < 0);
	}
}
