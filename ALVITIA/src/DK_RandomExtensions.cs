using System;

public static class DK_RandomExtensions
{
    #region LONG
    /// <summary>
    /// Returns a random long from min (inclusive) to max (exclusive); throws when max is not
    /// greater than min.
    /// </summary>
    public static long NextLong(this Random random, long min, long max)
    {
        if (max <= min)
        {
            throw new ArgumentOutOfRangeException(nameof(max), "max must be > min!");
        }

        // Working with ulong so that modulo works correctly with values > long.MaxValue
        var uRange = (ulong)(max - min);

        // Prevent a modulo bias.
        ulong ulongRand;
        // Draws whose value lies past the last whole multiple of uRange are rejected so every
        // result is equally likely.
        do
        {
            var buf = new byte[8];
            random.NextBytes(buf);
            ulongRand = (ulong)BitConverter.ToInt64(buf, 0);
        } while (ulongRand > ulong.MaxValue - ((ulong.MaxValue % uRange + 1) % uRange));

        // The cast back and the add of min wrap around, so spans wider than long.MaxValue still
        // land within min..max.
        return (long)(ulongRand % uRange) + min;
    }

    /// <summary>Returns a random long from 0 (inclusive) to max (exclusive)</summary>
    public static long NextLong(this Random random, long max)
    {
        return random.NextLong(0, max);
    }

    /// <summary>Returns a random long from Int64.MinValue (inclusive) to Int64.MaxValue (exclusive)</summary>
    public static long NextLong(this Random random)
    {
        return random.NextLong(long.MinValue, long.MaxValue);
    }
    #endregion
}
