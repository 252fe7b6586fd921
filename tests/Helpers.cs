using System;
using System.Threading;

static class Wait
{
    /// <summary>Polls the condition until it holds or the time is up; returns its last value.</summary>
    public static bool Until(Func<bool> condition, int milliseconds = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Thread.Sleep(20);
        }
        return true;
    }
}
