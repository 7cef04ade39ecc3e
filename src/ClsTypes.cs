/*
 * Small shared types: position codes, the strategy kinds that Service matches by name, a weighted
 * random picker, account and connection holders, and a price alert that fires once per crossing.
 */
using System;
using System.Linq;

namespace calbeTia;

public static class Position
{
    public const int Long = 0;
    public const int Short = 1;
    public const int Square = 2;
    public const int Undefined = 3;
}

public enum StgType
{
    Base,
    BDS,
    MA,
    RandBS,
    SMS,
    BIG,
}

//weighted random pick
public class cDist<T>
{
    readonly T[] elements;
    readonly int[] weights;

    public cDist(T[] elements, int[] weights)
    {
        this.elements = elements;
        this.weights = weights;
    }

    public T NextElement()
    {
        // Picks index i with chance weights[i]/sum. For weights {1,3}, r 0 gives the first element
        // and r 1 to 3 the second, and a zero weight is never picked.
        int r = Random.Shared.Next(weights.Sum());
        for (int i = 0; ; i++)
        {
            r -= weights[i];
            if (r < 0) return elements[i];
        }
    }
}

public class ClsAccount
{
    public string token { get; set; }
    public string baseCoin { get; set; }
}

public class ClsAuth { }

public class ClsChannel { }

public class ClsMonitor { }

//the connection an item trades through
public class ClsConnection
{
    public string IP { get; set; }
}

//price alert: true once when price goes over high, re-armed when price falls below low
public class ClsNotice
{
    bool fired;

    public bool IsOvertop(decimal price, decimal low, decimal high)
    {
        // E.g. with low 90 and high 100: 101 fires, 105 does not, 89 re-arms, and then 101 fires
        // again.
        if (price < low) fired = false;
        if (fired || price <= high) return false;
        return fired = true;
    }
}
