/*
 * Helpers shared across the agent: logging through Global.Log, file appends, JSON, a fixed
 * date-time text format, copying document fields onto objects and rounding to a step. It also
 * holds the action names ClsAgent switches on, the three spot pairs and the order-state checks.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using calbeTia;

namespace galrozaOneLib
{
	public static class Util
	{
		const string DATETIME_FORMAT = "yyyy/MM/dd HH:mm:ss.fff";
		public const string FileExtTradingData = ".json";
		public static int Leverage { get; set; }
		public static int TradeDays { get; set; }
		public static decimal LastBtcSupport { get; set; }   //last BTCUSDT quote price
		public static decimal LastEthSupport { get; set; }   //last ETHUSDT quote price

		public static void AddMessage(string fmt, params object[] args)
		{
			// Relies on Global.Log being set, as Work does first. With no args, fmt is logged as
			// is, so braces in it are not read as placeholders.
			Global.Log.Info(args.Length == 0 ? fmt : string.Format(fmt, args));
		}
		public static void AppendString(string path, string text)
		{
			// Creates the file's folder first; GetFullPath makes a bare file name resolve against
			// the current folder.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.AppendAllText(path, text + Environment.NewLine);
		}
		public static string MakePath(params string[] names) => Path.Combine(names);
		public static string SerializeObject(object obj) => JsonConvert.SerializeObject(obj);
		public static string FormatDateTime(DateTime dt) => dt.ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture);
		public static DateTime Str2DateTime(string s)
			=> DateTime.TryParseExact(s, DATETIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt) ? dt : DateTime.MinValue;
		public static string GetDateTimeString() => FormatDateTime(DateTime.Now);
	}

	public static class ClsUtil
	{
		//fills properties and fields by name, nested objects too
		public static void LoadDocumentObject(object target, System.Collections.Generic.Dictionary<string, object> values)
		{
			// Round-trips the dictionary through JSON so Json.NET matches keys to members; keys
			// with no matching member are ignored.
			JsonConvert.PopulateObject(JsonConvert.SerializeObject(values), target);
		}
		//to the nearest multiple of precision
		public static decimal Round(decimal value, decimal precision) => Math.Round(value / precision) * precision;
	}

	public static class Globals
	{
		public static readonly string configFileName = Path.Combine(AppContext.BaseDirectory, "log4net.config");
		public static readonly string[] CRYPTOS = { "BTC", "ETH", "BNB" };
	}

	public static class TeleMessage
	{
		public const string ACTION_BUILD_BTUS_ORDER = "BUILD_BTUS_ORDER";
		public const string ACTION_GET_F_PRICE = "GET_F_PRICE";
		public const string ACTION_BUILD_F_ORDER = "BUILD_F_ORDER";
		public const string ACTION_SEND_F_ORDER = "SEND_F_ORDER";
	}

	//現貨交易對
	public class Enum現貨交易對
	{
		public string Symbol { get; }
		/// <summary>
		/// The constructor is private, so only these three pairs exist.
		/// </summary>
		Enum現貨交易對(string symbol) => Symbol = symbol;
		public override string ToString() => Symbol;
		public static Enum現貨交易對 BTCUSDT { get; } = new Enum現貨交易對("BTCUSDT");
		public static Enum現貨交易對 ETHUSDT { get; } = new Enum現貨交易對("ETHUSDT");
		public static Enum現貨交易對 BNBUSDT { get; } = new Enum現貨交易對("BNBUSDT");
	}
}

namespace galrozaOne.Ex
{
	public static class Extensions
	{
		public static string ToStringWithType(this Exception ex) => $"{ex.GetType().FullName}: {ex}";
		public static bool IsDealt(this string state) => state == "Filled" || state == "PartiallyFilled";
		public static bool IsUndealt(this string state) => !state.IsDealt();
	}
}
