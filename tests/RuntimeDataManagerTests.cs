/*
 * Checks that one key holds a separate value for each data type and that a later set of the same
 * type overwrites the earlier one. Reads of a key never set return the type's default: 0 for int
 * and false for bool.
 */
using Xunit;
using ZaldeVik.Util;

public class RuntimeDataManagerTests
{
    [Fact]
    public void KeepsValuesPerTypeOverwritesAndAnswersDefaultsForMissingKeys()
    {
        StandIn.Host.Reset();
        RuntimeDataManager.SetInt("score", 3);
        RuntimeDataManager.SetString("score", "three");
        RuntimeDataManager.SetInt("score", 4);

        Assert.Equal(4, RuntimeDataManager.GetInt("score"));
        Assert.Equal("three", RuntimeDataManager.GetString("score"));
        Assert.True(RuntimeDataManager.ContainsKey(DataType.Int, "score"));
        Assert.False(RuntimeDataManager.ContainsKey(DataType.Bool, "score"));
        Assert.Equal(0, RuntimeDataManager.GetInt("missing"));
        Assert.False(RuntimeDataManager.GetBool("missing"));
    }
}
