/*
 * Holds the display settings applied to a tree node: a direction value, visibility flags for code,
 * description and ten notes, and whether the node is hidden in the bar chart. Every value starts
 * at 1 through Initialize. LoadPreferences can replace the values from stored preferences, and
 * ApplyTo writes them onto a node, so preferences must be loaded before ApplyTo for them to take
 * effect.
 */
namespace Privozo.NetworkCommand
{
    using ZalriTra.KzTools.Util;
    using Privozo.Network;

    /// <summary>
    /// グループ作成時にノードへ適用する表示オプション。
    /// </summary>
    class GroupOption
    {
        private int hfirst = 1;
        private int show_code = 1;
        private int show_des = 1;
        /// <summary>
        /// Indexes 0 to 9 match the preference keys NOTE1 to NOTE10; ApplyTo writes all ten into
        /// node.SHOW_NOTE, so that array must hold at least ten entries.
        /// </summary>
        private int[] show_note = new int[10];
        private int show_gbar = 1;

        internal GroupOption() {
            Initialize();
        }

        public void Initialize() {
            hfirst = 1; show_code = 1; show_des = 1; show_gbar = 1;
            for (int i = 0; i < show_note.Length; i++)
                show_note[i] = 1;
        }

        public void LoadPreferences()
        {
            // Each read passes 1 as the second argument, the same value Initialize sets.
            hfirst = UranUtil.GetPreference("DEFAULT_TTL_HFIRST", 1);
            show_code = UranUtil.GetPreference("DEFAULT_TTL_SHOW_CODE", 1);
            show_des = UranUtil.GetPreference("DEFAULT_TTL_SHOW_DES", 1);
            show_note[0] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE1", 1);
            show_note[1] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE2", 1);
            show_note[2] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE3", 1);
            show_note[3] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE4", 1);
            show_note[4] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE5", 1);
            show_note[5] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE6", 1);
            show_note[6] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE7", 1);
            show_note[7] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE8", 1);
            show_note[8] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE9", 1);
            show_note[9] = UranUtil.GetPreference("DEFAULT_TTL_SHOW_NOTE10", 1);
            show_gbar = UranUtil.GetPreference("AFTGRPCRE_SHOW_GBAR", 1);
        }

        public void ApplyTo(KzTreeNode node)
        {
            node.SHOW_CODE = show_code;
            node.SHOW_DES = show_des;
            for (int i = 0; i < show_note.Length; i++)
                node.SHOW_NOTE[i] = show_note[i];
            node.S_DES_DIRECTION = hfirst;
            // Only a zero show_gbar sets the hide flag, and any other value clears it; the bitwise
            // or and and-not leave the other status bits unchanged.
            if (show_gbar == 0)
                node.S_STATUS |= NODESTATUS.WBSINFO_HIDE_IN_BARCHART;
            else
                node.S_STATUS &= ~NODESTATUS.WBSINFO_HIDE_IN_BARCHART;
        }
    }
}
