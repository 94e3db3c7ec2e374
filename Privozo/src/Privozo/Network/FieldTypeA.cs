using System;

namespace Privozo.Network {
    /// <summary>
    /// Each member is a single bit, so fields combine with | and are tested with &amp;. For
    /// example, CODE | ES1 is 0x0A, and (mask &amp; ES1) != 0 tells whether the planned start date
    /// is selected. The values run from 0x02 up to 0x8000000000000000, which is why the enum is
    /// backed by ulong. PRIVATE2 is the top bit and would not fit in long, and every member from
    /// NOTE7 upwards needs more than 32 bits. Every bit except 0x01 is already taken, so a new
    /// member can only use 0x01 or share a bit. A shared bit would make HasFlag report both members
    /// whenever either one is set. NONE (0) is the empty selection. The twenty notes take consecutive bits from 0x4000000 to 0x200000000000, and
    /// WBS1 to WBS6 follow R, from 0x800000000000 to 0x10000000000000.
    /// </summary>
    [Flags]
    public enum FieldTypeA : ulong {
        /// <summary>
        /// なし
        /// </summary>
        NONE = 0,
        /// <summary>
        /// 工種コード
        /// </summary>
        CODE = 0x02,
        /// <summary>
        /// 指示
        /// </summary>
        DES = 0x04,
        /// <summary>
        /// 予定開始日
        /// </summary>
        ES1 = 0x08,
        /// <summary>
        /// 予定終了日
        /// </summary>
        EF1 = 0x10,
        /// <summary>
        /// メイン開始日
        /// </summary>
        ES2 = 0x20,
        /// <summary>
        /// メイン開始日
        /// </summary>
        EF2 = 0x40,
        /// <summary>
        /// 着手日
        /// </summary>
        ES3 = 0x80,
        /// <summary>
        /// 着手日
        /// </summary>
        EF3 = 0x100,
        /// <summary>
        /// 工事件名
        /// </summary>
        WPN = 0x200,
        /// <summary>
        /// 段取り終了
        /// </summary>
        SETUP_E = 0x400,
        /// <summary>
        /// 段取り開始
        /// </summary>
        SETUP_I = 0x800,
        /// <summary>
        /// 段取り日数
        /// </summary>
        SETUP_A = 0x1000,
        /// <summary>
        /// 予定日数
        /// </summary>
        DU = 0x2000,
        /// <summary>
        /// 作付け日数
        /// </summary>
        TIDY_A = 0x4000,
        /// <summary>
        /// 準備月
        /// </summary>
        TIDY_I = 0x8000,
        /// <summary>
        /// 片付け月
        /// </summary>
        TIDY_E = 0x10000,
        /// <summary>
        /// 配車回数
        /// </summary>
        RDU = 0x20000,
        /// <summary>
        /// 総台班日数
        /// </summary>
        CDU = 0x40000,
        /// <summary>
        /// 行移動
        /// - 行移動で指定する
        /// </summary>
        PC = 0x80000,
        /// <summary>
        /// 計画登録
        /// </summary>
        CQTY = 0x100000,
        /// <summary>
        /// 工区数量
        /// </summary>
        TFLOAT = 0x200000,
        /// <summary>
        /// 台数
        /// </summary>
        QTY = 0x400000,
        /// <summary>
        /// 能力／台
        /// </summary>
        CAPACITYPerUNIT = 0x800000,
        /// <summary>
        /// 分析値
        /// </summary>
        ANALYSE = 0x1000000,
        /// <summary>
        /// 最新値
        /// </summary>
        LATEST = 0x2000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE1 = 0x4000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE2 = 0x8000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE3 = 0x10000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE4 = 0x20000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE5 = 0x40000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE6 = 0x80000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE7 = 0x100000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE8 = 0x200000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE9 = 0x400000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE10 = 0x800000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE11 = 0x1000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE12 = 0x2000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE13 = 0x4000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE14 = 0x8000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE15 = 0x10000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE16 = 0x20000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE17 = 0x40000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE18 = 0x80000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE19 = 0x100000000000,
        /// <summary>
        /// 作業更新用
        /// </summary>
        NOTE20 = 0x200000000000,
        /// <summary>
        /// 施工量
        /// </summary>
        R = 0x400000000000,
        /// <summary>
        /// 工種区分１～６
        /// </summary>
        WBS1 = 0x800000000000,
        /// <summary>
        /// 工種区分１～６
        /// </summary>
        WBS2 = 0x1000000000000,
        /// <summary>
        /// 工種区分１～６
        /// </summary>
        WBS3 = 0x2000000000000,
        /// <summary>
        /// 工種区分１～６
        /// </summary>
        WBS4 = 0x4000000000000,
        /// <summary>
        /// 工種区分１～６
        /// </summary>
        WBS5 = 0x8000000000000,
        /// <summary>
        /// 工種区分１～６
        /// </summary>
        WBS6 = 0x10000000000000,
        /// <summary>
        /// マイルストーン
        /// </summary>
        MSTONE = 0x20000000000000,
        /// <summary>
        /// 予定開始日
        /// </summary>
        PrimaryES = 0x40000000000000,
        /// <summary>
        /// 予定終了日
        /// </summary>
        PrimaryEF = 0x80000000000000,
        /// <summary>
        /// 予定日数
        /// </summary>
        PrimaryDU = 0x100000000000000,
        /// <summary>
        /// URL1
        /// </summary>
        URL1 = 0x200000000000000,
        /// <summary>
        /// URL2
        /// </summary>
        URL2 = 0x400000000000000,
        /// <summary>
        /// URL3
        /// </summary>
        URL3 = 0x800000000000000,
        /// <summary>
        /// URL4
        /// </summary>
        URL4 = 0x1000000000000000,
        /// <summary>
        /// URL5
        /// </summary>
        URL5 = 0x2000000000000000,
        /// <summary>
        /// PRIVATE1
        /// </summary>
        PRIVATE1 = 0x4000000000000000,
        /// <summary>
        /// PRIVATE2
        /// </summary>
        PRIVATE2 = 0x8000000000000000,
    }
}
