namespace Privozo.Network
{
    /// <summary>
    /// 工程表 ID。値は KZDocument.RootNodes の添字 (KZDocument.TreeIds の順) で、
    /// 工程表1から6は KZDocument.EnableGroupBarAutoRollUp のビット (1 &lt;&lt; 値) にもなる。
    /// TREEID と同じ数値を持つ。
    /// </summary>
    public enum TreeId
    {
        Unknown = -1,
        Resource = 0,
        Tree1 = 1,
        Tree2 = 2,
        Tree3 = 3,
        Tree4 = 4,
        Tree5 = 5,
        Tree6 = 6,
        Milestone = 7,
    }

    /// <summary>
    /// 旧形式の工程表 ID。TreeId と同じ数値を持つ。
    /// ID_MIN は資源工程表、ID_SINGLE_MIN から ID_SINGLE_MAX は工程表1から6。
    /// </summary>
    public enum TREEID
    {
        ID_NONE = -1,
        ID_RESOURCE = 0,
        ID_1 = 1,
        ID_2 = 2,
        ID_3 = 3,
        ID_4 = 4,
        ID_5 = 5,
        ID_6 = 6,
        ID_MS = 7,
        COUNT = 8,
        ID_MIN = ID_RESOURCE,
        ID_SINGLE_MIN = ID_1,
        ID_SINGLE_MAX = ID_6,
    }
}
