using System.ComponentModel;
using System.Numerics;
using Google.Cloud.PubSub.V1;
using Newtonsoft.Json;
using Grpc.Core;
using galrozaOneLib;
using galrozaOne.Ex;
using static calbeTia.Global;
using static calbeTia.StgBDS;
using static calbeTia.StgItemBDS;

namespace calbeTia
{
    public class StgItemBDS : StgItemBase
    {
        [Browsable(false)]
        [JsonIgnore]
        public StgBDS stg { get; }

        public decimal 基準價 { get; set; }
        public decimal 目標多 { get; }
        public decimal 目標空 { get; }
        public int 停損次數 { get; set; }
        public decimal 停損價 { get; }
        public decimal 極值 { get; set; }
        public decimal 啟動移停價 { get; }
        public decimal 移停拉回價 { get; }
        public decimal 直接停利價 { get; }
    }
}
