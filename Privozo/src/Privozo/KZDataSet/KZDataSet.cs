/*
 * Builds DataSet instances from one fixed, shared list of table definitions and reports the table
 * names those definitions carry. Create and TableNames both read the same static array, so adding,
 * removing or reordering an entry there changes both what DefDataSet.CreateTables receives and the
 * name list.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Privozo.KZDataSet;

public class KZDataSet
{
    /// <summary>
    /// Created once for the class and shared by every Create call and TableNames access, so the
    /// same definition objects serve every DataSet built.
    /// </summary>
    private static readonly DefTable[] dfts =
    [
        new DefA_WPNDEF(),
        new DefA_WPN(),
        new DefA_RDEF(),
        new DefA_A(),
        new DefA_R(),
        new DefA_C(),
        new DefA_T(),
        new DefA_AV(),
        new DefA_TRDEF(),
        new DefA_TREER(),
        new DefA_TREEMS(),
        new DefA_TREE1(),
        new DefA_TREE2(),
        new DefA_TREE3(),
        new DefA_TREE4(),
        new DefA_TREE5(),
        new DefA_TREE6(),
        new DefA_NODER(),
        new DefA_NODEMS(),
        new DefA_NODE1(),
        new DefA_NODE2(),
        new DefA_NODE3(),
        new DefA_NODE4(),
        new DefA_NODE5(),
        new DefA_NODE6(),
        new DefA_RELR(),
        new DefA_RELMS(),
        new DefA_REL1(),
        new DefA_REL2(),
        new DefA_REL3(),
        new DefA_REL4(),
        new DefA_REL5(),
        new DefA_REL6(),
        new DefA_ODOC(),
        new DefA_OVIEW(),
        new DefA_OSCRLL(),
        new DefA_OFRAME(),
        new DefA_OMAP(),
        new DefA_OCAL(),
        new DefA_OBTLR(),
        new DefA_OBTLMS(),
        new DefA_OBTL1(),
        new DefA_OBTL2(),
        new DefA_OBTL3(),
        new DefA_OBTL4(),
        new DefA_OBTL5(),
        new DefA_OBTL6(),
        new DefA_OBLYR(),
        new DefA_OBLYMS(),
        new DefA_OBLY1(),
        new DefA_OBLY2(),
        new DefA_OBLY3(),
        new DefA_OBLY4(),
        new DefA_OBLY5(),
        new DefA_OBLY6(),
        new DefA_OBBODY(),
        new DefA_OABODY(),
        new DefA_OPRDES(),
        new DefA_OHIDE(),
        new DefA_OLEGND(),
        new DefA_OFLOWA(),
        new DefA_OFLOWC(),
        new DefA_DA(),
        new DefA_DC(),
        new DefA_DBLAYT(),
        new DefA_DBLAYB(),
        new DefA_DNODR(),
        new DefA_DNODMS(),
        new DefA_DNOD1(),
        new DefA_DNOD2(),
        new DefA_DNOD3(),
        new DefA_DNOD4(),
        new DefA_DNOD5(),
        new DefA_DNOD6(),
        new DefA_GLOBAL(),
        new DefA_ANA(),
        new DefFILEVERSION(),
        new DefX_OPT(),
        new DefA_OURL(),
    ];

    /// <summary>
    /// Each call makes a new DataSet with the caller's name, then hands it with the shared
    /// definitions to DefDataSet.CreateTables.
    /// </summary>
    public static DataSet Create(string szDataSetName)
    {
        var ds = new DataSet(szDataSetName);
        DefDataSet.CreateTables(ds, dfts);
        return ds;
    }

    /// <summary>
    /// A new collection is built on each access, listing each definition's szTableName in array
    /// order.
    /// </summary>
    public static ICollection<string> TableNames =>
        [.. dfts.Select(static t => t.GetDEFTABLE().szTableName)];
}
