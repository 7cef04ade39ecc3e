/*
 * Holds the settings, the trade-record shape and the process-wide objects that the trading code
 * shares. ClsSetting fills itself from a Firestore document through ClsUtil.LoadDocumentObject.
 * Its leverage and keepDays members forward to static fields on Util, so both names read and write
 * one value. Global builds each service object once, when the type is first used. Its derived
 * members, such as unitSize and tradeCoin, look up Global.account on every read, so they follow a
 * change of token. ClsTradeRecord is the record that the strategy builds, the agent completes and
 * Firestore receives.
 */
using Google.Cloud.Firestore;
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Channels;
using Google.Cloud.PubSub.V1;
using galrozaOneLib;
using galrozaOne.Ex;
using Binance.Net.Enums;
using static calbeTia.StgBase;
using CryptoExchange.Net.CommonObjects;
using Binance.Net.Objects.Models.Spot;

namespace calbeTia;

/// <summary>
/// Unit sizes for the three coins that ClsSetting.GetUnit recognises; any other coin makes GetUnit
/// throw.
/// </summary>
public class ClsUnitSize
{
    public decimal BTC { get; set; }   //same as Util.BtcUnit
    public decimal ETH { get; set; }   //same as Util.EthUnit
    public decimal BNB { get; set; }   //same as Util.BnbUnit
}

public class ClsSetting
{
    /// <summary>
    /// Reads and writes the static Util.Leverage, so a loaded document changes the value seen by
    /// every reader of Util.Leverage.
    /// </summary>
    public int leverage
    {
        get => Util.Leverage;
        set => Util.Leverage = value;
    }
    /// <summary>
    /// Starts with all three units at 0 until LoadDocument fills it.
    /// </summary>
    public ClsUnitSize unitSize = new ClsUnitSize();
    public int keepDays
    {
        get => Util.TradeDays;
        set => Util.TradeDays = value;
    }

    public void LoadDocument(DocumentSnapshot doc)
    {
        // Converts the snapshot to a name-to-value dictionary and lets ClsUtil.LoadDocumentObject
        // copy its entries onto this object.
        ClsUtil.LoadDocumentObject(this, doc.ConvertTo<Dictionary<string, object>>());
    }
    public decimal GetUnit(string coin)
    {
        // Upper-casing makes the lookup case-insensitive, so "eth" returns unitSize.ETH; any other
        // text, including an empty string, reaches the throw, and a null coin fails at ToUpper.
        coin = coin.ToUpper();
        switch (coin)
        {
            case "BTC":
                return unitSize.BTC;
            case "ETH":
                return unitSize.ETH;
            case "BNB":
                return unitSize.BNB;
        }
        throw new Exception("GetUnit() unknown coin:" + coin);
    }
}

/// <summary>
/// One order as the strategy builds it and the agent and exchange replies complete it; 部分成交量 is
/// kept out of JSON by JsonIgnore.
/// </summary>
public class ClsTradeRecord
{
    public int 編號 { get; set; }
    public string 模式 { get; set; }      //TW,BN,OP
    public int 子策略 { get; set; }
    public string 時間 { get; set; }
    public string OrderId { get; set; }
    public string 動作 { get; set; }      //buy,sell
    public decimal 口數 { get; set; }
    public string 幣別 { get; set; }      //USD,USDT,BTC,ETH,BNB
    public string 基礎貨幣 { get; set; }  //USD,USDT,BTC,ETH,BNB
    public decimal 數量 { get; set; }     //交易所幣量
    public decimal 價格 { get; set; }     //下單委托價
    public decimal 成交價 { get; set; }   //成交成交均價
    [JsonIgnore]
    public decimal 部分成交量 { get; set; }   //部分成交
    public string 成交方式 { get; set; }  //maker/taker
    public string 狀態 { get; set; }      //New,Filled,PartiallyFilled,Canceled,Rejected
}

public class Global
{
    public const bool KEEP_CHANNEL = false;
    public static readonly ClsAccount account = new ClsAccount();
    public static readonly ClsAgent agent = new ClsAgent();
    public static readonly ClsAuth auth = new ClsAuth();
    public static readonly ClsChannel channel = new ClsChannel();
    public static readonly ClsFirestore firestore = new ClsFirestore();
    public static readonly ClsMonitor monitor = new ClsMonitor();
    public static readonly ClsSetting setting = new ClsSetting();

    public const string agentId = "YOUR_AGENT_ID";
    public const string projectId = "your-project-id";
    public const string topicServer = "serverQ";
    public const string topicClient = "clientQ";
    public static string subscriptionId = null;  //v.1.0.1  "serverQ-sub"
    public static StgBase workStrategy = null;
    /// <summary>
    /// Both unitSize and tradePrecision call GetUnit on each read, so they throw when account.token
    /// is not BTC, ETH or BNB.
    /// </summary>
    public static decimal unitSize => setting.GetUnit(Global.account.token);
    public static decimal tradePrecision => setting.GetUnit(Global.account.token);
    public static string tradeCoin => account.token;
    public static string baseCoin => account.baseCoin;
    public static bool systemReady = false;
    public static bool limitOrderEnabled = true;
    public const string manualQuote = "MANUAL_QUOTE";
    public static TimeSpan restartTime = TimeSpan.MinValue;
    public static ILog Log = null;
    /// <summary>
    /// Index 0 holds an empty entry, so the three symbols sit at indexes 1 to 3.
    /// </summary>
    public static string[] quoteSymbols = new string[]
    {
        "", "BTCUSDT", "ETHUSDT", "BNBUSDT"
    };

    public static void AddInfo(string msg)
    {
        // Frame 1 is the direct caller, so the message is prefixed with that caller's type and
        // method; a message sent through Error is therefore labelled Global.Error.
        var st = new StackTrace();
        var fm = st.GetFrame(1);
        var tm = fm.GetMethod() as MethodInfo;
        Util.AddMessage("{0}.{1}(): {2}", tm.DeclaringType.Name, tm.Name, msg);
    }
    public static void Error(string fmt, params object[] args)
    {
        // The prefix is joined before formatting, so args fill the placeholders of the combined
        // text; for example, Error("x={0}", 5) logs "ERROR: x=5".
        fmt = String.Concat("ERROR: ", fmt);
        AddInfo(string.Format(fmt, args));
    }
}
