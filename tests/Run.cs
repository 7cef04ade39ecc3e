/*
 * Shared setup for all the test classes. The static constructor sends log4net output to an
 * in-memory appender and copies the seed Firestore JSON documents into a new temporary folder,
 * which FIRESTORE_DATA names. Tests then write strategy documents, load tick files into the stub
 * Market and start Service.Work, and afterwards they inspect the log and the SQLite row count.
 * Parallel runs are disabled because Global, Market and the log are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CryptoExchange.Net;
using log4net;
using log4net.Appender;
using log4net.Config;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace calbeTia.Tests;

//starts strategies as Service.Work does, on a copy of the seed documents and on made ticks
public static class Run
{
    public static readonly string Folder = Directory.CreateTempSubdirectory("calbeTia").FullName;
    static readonly MemoryAppender log = new MemoryAppender();

    static Run()
    {
        BasicConfigurator.Configure(LogManager.GetRepository(typeof(Run).Assembly), log);
        Global.Log = LogManager.GetLogger(typeof(Run));
        var seed = Path.Combine(AppContext.BaseDirectory, "firestore");
        foreach (var f in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(Folder, Path.GetRelativePath(seed, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        Environment.SetEnvironmentVariable("FIRESTORE_DATA", Folder);
    }

    //daily history: BTCUSDT, ETHUSDT, ETHBTC, one tick a day for 10 days
    public static readonly string[] Days = Enumerable.Range(1, 10)
        .SelectMany(d => new[] { $"{-d * 86400},BTCUSDT,{60000 + d * 100}", $"{-d * 86400},ETHUSDT,{3000 + d * 10}", $"{-d * 86400},ETHBTC,0.05" }).ToArray();

    /// <summary>
    /// Same layout as the seed: Folder/projectId/collection/id.json.
    /// </summary>
    public static string Doc(string collection, string id) => Path.Combine(Folder, Global.projectId, collection, id + ".json");

    //the seed strategy document with these values
    public static void Strategy(string name, object values)
    {
        // Reads the seed file, not the copy, so overrides from an earlier call do not carry over;
        // JObject.Merge lets the given values replace the seed's.
        var doc = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "firestore", Global.projectId, "strategy", name + ".json")));
        doc.Merge(JObject.FromObject(values));
        File.WriteAllText(Doc("strategy", name), doc.ToString());
    }

    public static string Ticks(IEnumerable<string> lines)
    {
        var file = Path.Combine(Folder, "market.csv");
        File.WriteAllLines(file, lines);
        // Load restarts the market clock, so tick seconds count from now; the path is returned so
        // it can be passed as MARKET_FILE to a child process.
        Market.Load(file);
        return file;
    }

    public static async Task<StgBase> Start(string name, object values)
    {
        Strategy(name, values);
        // Work is left running without an await. The log is cleared so Logged sees only this run,
        // and systemReady is reset so the wait below cannot pass on the previous run's flag.
        BsConnector.ClearSubscriptions();
        Global.systemReady = false;
        log.Clear();
        var work = Service.Work(new[] { name });
        await Until(() => Global.systemReady || work.IsCompleted);
        return Global.workStrategy;
    }

    public static async Task Until(Func<bool> ok)
    {
        // Polls up to 100 times at 50 ms, about five seconds, before asserting.
        for (int i = 0; i < 100 && !ok(); i++) await Task.Delay(50);
        Assert.True(ok());
    }

    public static Task Quote(string symbol, decimal price, DateTime? time = null) => Service.OnQuote(symbol, price, time ?? DateTime.Now);

    public static bool Logged(string text) => log.GetEvents().Any(e => e.RenderedMessage.Contains(text));

    public static long Rows()
    {
        // Creates the table if needed, so the count also works on a fresh database.
        StgBase.SqlCmd("");
        using var con = new SqliteConnection("Data Source=calbeTia.db");
        con.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = $"SELECT count(*) FROM {StgBase.SQLTBNAME}";
        return (long)cmd.ExecuteScalar();
    }

    public static int Hhmm => DateTime.Now.Hour * 100 + DateTime.Now.Minute;
}
