/*
 * Hands out random integers with both bounds inclusive. Each thread gets its own Random, seeded
 * once from a shared one, so no Random instance is used by two threads.
 */
using System;

/// <see href="https://codereview.stackexchange.com/a/61550/240972"/>
public static class ThreadSafeRandom
{
    private static readonly Random GlobalRandom = new Random();
    [ThreadStatic] static Random _local;

    public static int GetInt(int minValue, int maxValue)
    {
        TryInit();
        return _local.Next(minValue, maxValue + 1);
    }
    
    public static int GetInt(int maxValue)
    {
        TryInit();
        return _local.Next(maxValue + 1);
    }

    private static void TryInit()
    {
        if (_local == null)
        {
            // Only GlobalRandom is shared by all threads, so only its use needs the lock.
            lock (GlobalRandom)
            {
                if (_local == null)
                {
                    _local = new Random(GlobalRandom.Next());
                }
            }
        }
    }
}
