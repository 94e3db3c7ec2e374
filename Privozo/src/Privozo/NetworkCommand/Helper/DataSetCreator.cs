/*
 * Resets a dataset to a minimal empty document. CreateAsMinimum first clears every table. It then
 * gives each of eight trees one root row in its tree table and a matching row in its node table.
 * It adds one row each to A_ODOC, A_OCAL, A_OBBODY, A_OABODY, A_ANA, FILEVERSION and X_OPT, and
 * two rows to each tree's OBLY table. The DataSet must already hold every table named here,
 * because a missing name yields a null table and the first row access throws.
 */
using System;
using System.Data;
using Privozo.DataType;
using Privozo.Network;

namespace Privozo.NetworkCommand.Helper;

internal class DataSetCreator
{
    internal static void CreateAsMinimum(DataSet kzds, DateTime dateEditFrom, DateTime dateEditTo, string nodeIdPrefix, string objIdPrefix)
    {
        // Clearing first leaves every table holding only the rows written below, whatever the
        // dataset held before; apart from SetupOblyX, the helpers only add rows.
        kzds.Clear();

        // The same nodeIdPrefix builds every tree's root id and is also stored in A_ODOC as
        // DEFAULT_STORED_NODEID_PREFIX.
        SetupTree(kzds.Tables["A_TREER"], kzds.Tables["A_NODER"], TreeId.Resource, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREEMS"], kzds.Tables["A_NODEMS"], TreeId.Milestone, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREE1"], kzds.Tables["A_NODE1"], TreeId.Tree1, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREE2"], kzds.Tables["A_NODE2"], TreeId.Tree2, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREE3"], kzds.Tables["A_NODE3"], TreeId.Tree3, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREE4"], kzds.Tables["A_NODE4"], TreeId.Tree4, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREE5"], kzds.Tables["A_NODE5"], TreeId.Tree5, nodeIdPrefix);
        SetupTree(kzds.Tables["A_TREE6"], kzds.Tables["A_NODE6"], TreeId.Tree6, nodeIdPrefix);

        SetupOdocTable(kzds.Tables["A_ODOC"], dateEditFrom, dateEditTo, nodeIdPrefix, objIdPrefix);

        SetupOcalTable(kzds.Tables["A_OCAL"]);

        SetupOblyX(kzds.Tables["A_OBLYR"], TreeId.Resource);
        SetupOblyX(kzds.Tables["A_OBLYMS"], TreeId.Milestone);
        SetupOblyX(kzds.Tables["A_OBLY1"], TreeId.Tree1);
        SetupOblyX(kzds.Tables["A_OBLY2"], TreeId.Tree2);
        SetupOblyX(kzds.Tables["A_OBLY3"], TreeId.Tree3);
        SetupOblyX(kzds.Tables["A_OBLY4"], TreeId.Tree4);
        SetupOblyX(kzds.Tables["A_OBLY5"], TreeId.Tree5);
        SetupOblyX(kzds.Tables["A_OBLY6"], TreeId.Tree6);

        SetupObbodyTable(kzds.Tables["A_OBBODY"]);

        SetupOabodyTable(kzds.Tables["A_OABODY"]);

        //A_ANAはデフォルト設定しておけばいいだけなので、とりあえず1行作成しておくだけにしておく
        DataRow rowOfAna = kzds.Tables["A_ANA"].NewRow();
        // No column is set, so the row carries whatever defaults the A_ANA columns declare.
        kzds.Tables["A_ANA"].Rows.Add(rowOfAna);

        //ファイルバージョン情報も作成しておく
        SetupFileVersionTable(kzds.Tables["FILEVERSION"]);

        //X_OPTも作成しておく
        DataRow rowOfXOpt = kzds.Tables["X_OPT"].NewRow();
        // As with A_ANA, the X_OPT row keeps its column defaults.
        kzds.Tables["X_OPT"].Rows.Add(rowOfXOpt);
    }

    //デフォルト、ファイルバージョン
    private static void SetupFileVersionTable(DataTable table)
    {
        DataRow rowOfFileVersion = table.NewRow();
        // VERSION is the only column set; the row's other columns keep their defaults.
        rowOfFileVersion["VERSION"] = 6.0d;
        table.Rows.Add(rowOfFileVersion);
    }
    

    //ドキュメント設定
    private static void SetupOdocTable(DataTable table, DateTime dateEditFrom, DateTime dateEditTo, string nodeIdPrefix, string objIdPrefix)
    {
        DataRow rowOfOdoc = table.NewRow();
        rowOfOdoc["EDIT_FROM"] = dateEditFrom;
        rowOfOdoc["EDIT_UNTIL"] = dateEditTo;
        rowOfOdoc["UNIT_CAL"] = 1440;
        rowOfOdoc["UNIT_DU"] = 1440;
        rowOfOdoc["UNIT_RSRC"] = 1440;
        rowOfOdoc["UNIT_CAPACITY"] = 1440;
        // Both prefixes are wrapped in UPString before storing, the same type NewTreeRow and
        // NewNodeRow use for S_STORED_NODEID.
        rowOfOdoc["DEFAULT_STORED_OBJID_PREFIX"] = new UPString(objIdPrefix);
        rowOfOdoc["DEFAULT_STORED_NODEID_PREFIX"] = new UPString(nodeIdPrefix);
        table.Rows.Add(rowOfOdoc);
    }

    //カレンダー部の外見
    private static void SetupOcalTable(DataTable table)
    {

        // これがないとなんもバーが表示されない
        DataRow rowOfOcal = table.NewRow();
        // Only the span and line columns are set, and every CAL_LINE_* flag is 1; other columns
        // keep their defaults.
        rowOfOcal["CAL_SPAN_U0"] = 0;
        rowOfOcal["CAL_SPAN_N0"] = 1;
        rowOfOcal["CAL_DRAW_WPN"] = 0;
        rowOfOcal["CAL_LINE_YEAR"] = 1;
        rowOfOcal["CAL_LINE_MONTH"] = 1;
        rowOfOcal["CAL_LINE_DATE"] = 1;
        rowOfOcal["CAL_LINE_DAY"] = 1;
        rowOfOcal["CAL_LINE_HOUR"] = 1;
        table.Rows.Add(rowOfOcal);

    }

    //配色表
    private static void SetupObbodyTable(DataTable table)
    {

        DataRow rowOfObbody = table.NewRow();

        //基本記号
        rowOfObbody["CRITICAL_LSYM"] = 0;
        rowOfObbody["CRITICAL_LCOL"] = 0;
        rowOfObbody["CRITICAL_CSYM"] = 0;
        rowOfObbody["CRITICAL_CCOL"] = 2;
        rowOfObbody["CRITICAL_RSYM"] = 0;
        rowOfObbody["CRITICAL_RCOL"] = 0;

        //テキスト位置
        rowOfObbody["BBODY_TEXT_POSITION"] = 1;
        rowOfObbody["BBODY_TEXT_PLURAL"] = 1;

        //既定のID接頭辞
        rowOfObbody["DEFAULT_BARID_PREFIX"] = new UPString("BARID-");
        // Bar id prefixes are stored as UPString like the A_ODOC prefixes, while
        // DEFAULT_MSBARID_DIGIT is a plain int.
        rowOfObbody["DEFAULT_MSBARID_PREFIX"] = new UPString("MS-");
        rowOfObbody["DEFAULT_MSBARID_DIGIT"] = 4;

        // The defaults come in two sets, suffixes _1 and _2. Each set gives LSYM/LCOL, CSYM/CCOL
        // and RSYM/RCOL codes for the A, G and MS groups, stored exactly as written.
        rowOfObbody["DEFAULT_A_LSYM_1"] = 1;
        rowOfObbody["DEFAULT_A_LCOL_1"] = 0;
        rowOfObbody["DEFAULT_A_CSYM_1"] = 21;
        rowOfObbody["DEFAULT_A_CCOL_1"] = 0;
        rowOfObbody["DEFAULT_A_RSYM_1"] = 1;
        rowOfObbody["DEFAULT_A_RCOL_1"] = 0;
        rowOfObbody["DEFAULT_G_LSYM_1"] = 18;
        rowOfObbody["DEFAULT_G_LCOL_1"] = 0;
        rowOfObbody["DEFAULT_G_CSYM_1"] = 21;
        rowOfObbody["DEFAULT_G_CCOL_1"] = 0;
        rowOfObbody["DEFAULT_G_RSYM_1"] = 18;
        rowOfObbody["DEFAULT_G_RCOL_1"] = 0;
        rowOfObbody["DEFAULT_MS_LSYM_1"] = 2;
        rowOfObbody["DEFAULT_MS_LCOL_1"] = 2;
        rowOfObbody["DEFAULT_MS_CSYM_1"] = 0;
        rowOfObbody["DEFAULT_MS_CCOL_1"] = 0;
        rowOfObbody["DEFAULT_MS_RSYM_1"] = 0;
        rowOfObbody["DEFAULT_MS_RCOL_1"] = 0;
        rowOfObbody["DEFAULT_A_LSYM_2"] = 0;
        rowOfObbody["DEFAULT_A_LCOL_2"] = 0;
        rowOfObbody["DEFAULT_A_CSYM_2"] = 1;
        rowOfObbody["DEFAULT_A_CCOL_2"] = 0;
        rowOfObbody["DEFAULT_A_RSYM_2"] = 0;
        rowOfObbody["DEFAULT_A_RCOL_2"] = 0;
        rowOfObbody["DEFAULT_G_LSYM_2"] = 0;
        rowOfObbody["DEFAULT_G_LCOL_2"] = 0;
        rowOfObbody["DEFAULT_G_CSYM_2"] = 1;
        rowOfObbody["DEFAULT_G_CCOL_2"] = 0;
        rowOfObbody["DEFAULT_G_RSYM_2"] = 0;
        rowOfObbody["DEFAULT_G_RCOL_2"] = 0;
        rowOfObbody["DEFAULT_MS_LSYM_2"] = 2;
        rowOfObbody["DEFAULT_MS_LCOL_2"] = 2;
        rowOfObbody["DEFAULT_MS_CSYM_2"] = 0;
        rowOfObbody["DEFAULT_MS_CCOL_2"] = 0;
        rowOfObbody["DEFAULT_MS_RSYM_2"] = 0;
        rowOfObbody["DEFAULT_MS_RCOL_2"] = 0;
        table.Rows.Add(rowOfObbody);
    }

    //見出し部
    private static void SetupOabodyTable(DataTable table)
    {

        DataRow rowOfOabody = table.NewRow();
        // ABODY_PAGEROWS is the only column set; the rest of the row keeps its defaults.
        rowOfOabody["ABODY_PAGEROWS"] = 1;
        table.Rows.Add(rowOfOabody);

    }

    //ツリーごとのバー上部・下部の外見
    private static void SetupOblyX(DataTable table, TreeId treeId)
    {
        // Because this helper clears first, calling it twice still leaves exactly two rows, RN 1
        // and RN 2.
        table.Clear();

        DataRow row;
        // The milestone tree sets nBarType on RN 1 and nTextType1 on RN 2, and every other tree
        // swaps the two. In each row the column not used is DBNull rather than a number.
        if (treeId == TreeId.Milestone)
        {
            row = table.NewRow();
            row["RN"] = 1;
            row["PERCENT_HEIGHT"] = 100;
            row["szDATE_FORMAT"] = "dd";
            row["nBarType"] = 1;
            row["nTextType1"] = DBNull.Value;// ここはバータイプに合わせたいので1ではなくあえてnullを設定する
            table.Rows.Add(row);

            row = table.NewRow();
            row["RN"] = 2;
            row["PERCENT_HEIGHT"] = 100;
            row["szDATE_FORMAT"] = "dd";
            row["nBarType"] = DBNull.Value;
            row["nTextType1"] = 2;
            table.Rows.Add(row);
        }
        else
        {
            row = table.NewRow();
            row["RN"] = 1;
            row["PERCENT_HEIGHT"] = 100;
            row["szDATE_FORMAT"] = "dd";
            row["nBarType"] = DBNull.Value;
            row["nTextType1"] = 2;
            table.Rows.Add(row);

            row = table.NewRow();
            row["RN"] = 2;
            row["PERCENT_HEIGHT"] = 100;
            row["szDATE_FORMAT"] = "dd";
            row["nBarType"] = 1;
            row["nTextType1"] = DBNull.Value;
            table.Rows.Add(row);
        }
    }

    //ツリーを最小限の構成にして作成する
    private static void SetupTree(DataTable treeTable, DataTable nodeTable, TreeId treeId, string nodeIdPrefix)
    {
        // The milestone root id is the prefix plus "MS0001", e.g. "N-" gives "N-MS0001", and it
        // carries no status flags.
        UPString storedNodeidOfRoot;
        if (treeId == TreeId.Milestone)
        {
            // マイルストーンツリーの場合、ルートIDが違う
            // マイルストーンツリーの場合、ノードステータスのグループノードを外す。
            storedNodeidOfRoot = new UPString(nodeIdPrefix + "MS0001");
            
            treeTable.Rows.Add(NewTreeRow(treeTable, storedNodeidOfRoot));
            nodeTable.Rows.Add(NewNodeRow(nodeTable, storedNodeidOfRoot, NODESTATUS.NONE));
            return;
        }

        // The enum value is concatenated as decimal digits. With prefix "N-" and a value of 3 the
        // id is "N-30001", and a value of 12 would give "N-120001".
        storedNodeidOfRoot = new UPString(nodeIdPrefix + ((int)treeId) + "0001");
        
        // そのほかのツリーの場合、表示上の見た目が違うのでグループノードにする
        NODESTATUS nStatusOfRootNode = NODESTATUS.WBSINFO_GROUPNODE | NODESTATUS.WBSINFO_HIDE_IN_BARCHART;


        // これがツリー情報
        treeTable.Rows.Add(NewTreeRow(treeTable, storedNodeidOfRoot));

        // これがノード情報
        nodeTable.Rows.Add(NewNodeRow(nodeTable, storedNodeidOfRoot, nStatusOfRootNode));
    }

    /// <summary>
    /// Only S_STORED_NODEID is set, and the parent column is left at its default.
    /// DataSetToNetwork._CreateTrees puts a row with an empty parent directly under the tree's
    /// root.
    /// </summary>
    private static DataRow NewTreeRow(DataTable table, UPString nodeId)
    {
        DataRow row = table.NewRow();
        row["S_STORED_NODEID"] = nodeId;
        return row;
    }

    /// <summary>
    /// S_STATUS receives the NODESTATUS value as given, including combined flags, and every SHOW_*
    /// flag is set to 1.
    /// </summary>
    private static DataRow NewNodeRow(DataTable table, UPString nodeId, NODESTATUS nodeStatus)
    {
        DataRow row = table.NewRow();
        row["S_STORED_NODEID"] = nodeId;
        row["S_STATUS"] = nodeStatus;
        row["SHOW_CODE"] = 1;
        row["SHOW_DES"] = 1;
        row["SHOW_NOTE1"] = 1;
        row["SHOW_NOTE2"] = 1;
        row["SHOW_NOTE3"] = 1;
        row["SHOW_NOTE4"] = 1;
        row["SHOW_NOTE5"] = 1;
        row["SHOW_NOTE6"] = 1;
        row["SHOW_NOTE7"] = 1;
        row["SHOW_NOTE8"] = 1;
        row["SHOW_NOTE9"] = 1;
        row["SHOW_NOTE10"] = 1;
        return row;
    }
}
