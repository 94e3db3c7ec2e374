/*
 * Declares the fixed schemas of the KZDataSet tables. Each DefA_* class derives from DefTable and,
 * through its GetDEFTABLE override, hands out one DEFTABLE that holds a table name and an ordered
 * array of DEFCOLUMN entries. Each entry pairs a CLR type with a column name and sometimes an
 * extra 0 argument. Every schema is built once, in a static readonly field, so repeated
 * GetDEFTABLE calls on any instance of a class return the same object. The tree and node families
 * reuse one column list through the TreeTableDef and NodeTableDef subclasses, which take only the
 * table name, while each relation table spells out its own two columns. No code here reads or
 * writes rows; it only describes them.
 */
using System;
using Privozo.DataType;

namespace Privozo.KZDataSet
{
	#region A_WPNDEF
	/// <summary>
	/// WNUM appears again, with the same int type, in A_WPN below, so changing its type here alone
	/// would leave two tables using different types for one column name.
	/// </summary>
	internal class DefA_WPNDEF : DefTable
	{
		/// <summary>
		/// Returns the shared static instance rather than building a new DEFTABLE, so each call,
		/// from any instance of this class, yields the same object; every DefTable subclass below
		/// repeats this one-line pattern.
		/// </summary>
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// Built once by the class's static initialisation, before GetDEFTABLE can read it; the
		/// name string and the column array are the only inputs DEFTABLE receives, and the array
		/// order is the column order it is given.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_WPNDEF",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( int ), "WNUM" ),
				new DEFCOLUMN( typeof( string ), "WDES" )
			});
	}
	#endregion
	#region A_WPN
	/// <summary>
	/// A_WPN pairs DateTime date columns (dateFrom, dateUntil) with string time columns (timeFrom,
	/// timeUntil), so the date and time halves of each bound are stored in different types.
	/// </summary>
	internal class DefA_WPN : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// WNUM is the only int column here and matches A_WPNDEF by name alone; nothing in this
		/// file links the two tables.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_WPN",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( int ), "WNUM" ),
				new DEFCOLUMN( typeof( DateTime ), "dateFrom" ),
				new DEFCOLUMN( typeof( DateTime ), "dateUntil" ),
				new DEFCOLUMN( typeof( string ), "timeFrom" ),
				new DEFCOLUMN( typeof( string ), "timeUntil" ),
				new DEFCOLUMN( typeof( string ), "szDayOfWeek" ),
				new DEFCOLUMN( typeof( string ), "szType" )
			});
	}
	#endregion
	#region A_RDEF
	/// <summary>
	/// A_RDEF ends with READONLY_FIELDS typed as uint, 32 bits wide, whereas A_A, A_R, A_C and the
	/// node tables declare a column of the same name as ulong, 64 bits wide.
	/// </summary>
	internal class DefA_RDEF : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_RDEF",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "CODE" ),
				new DEFCOLUMN( typeof( string ), "DES" ),
				new DEFCOLUMN( typeof( int ), "AGG_FORCE" ),
				new DEFCOLUMN( typeof( int ), "WPNR" ),
				new DEFCOLUMN( typeof( double ), "UNIT_COST" ),
				new DEFCOLUMN( typeof( double ), "CAPACITYPerUNIT" ),
				new DEFCOLUMN( typeof( string ), "NOTE1" ),
				new DEFCOLUMN( typeof( string ), "NOTE2" ),
				new DEFCOLUMN( typeof( string ), "NOTE3" ),
				new DEFCOLUMN( typeof( string ), "NOTE4" ),
				new DEFCOLUMN( typeof( string ), "PRIVATE" ),
				new DEFCOLUMN( typeof( uint ), "READONLY_FIELDS" )
			});
	}
	#endregion
	#region A_A
	/// <summary>
	/// A_A is the widest schema in the file: three S_ES/S_EF DateTime pairs, three groups of six
	/// int S_LSYM, S_LCOL, S_CSYM, S_CCOL, S_RSYM and S_RCOL columns, twenty S_NOTE strings and
	/// five S_URL display-name/URL string pairs, ending with the int S_TEXT_ALIGN.
	/// </summary>
	internal class DefA_A : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// Only groups 1 and 2 of the S_LSYM to S_RCOL columns use the three-argument DEFCOLUMN
		/// constructor with 0, while group 3 uses the two-argument form, so whatever DEFCOLUMN does
		/// with that argument applies to the first two groups only.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_A",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( uint ), "S_STATUS" ),
				new DEFCOLUMN( typeof( int ), "S_HOMETREEID" ),
				new DEFCOLUMN( typeof( UPString ), "S_CODE" ),
				new DEFCOLUMN( typeof( string ), "S_DES" ),
				new DEFCOLUMN( typeof( DateTime ), "S_ES1" ),
				new DEFCOLUMN( typeof( DateTime ), "S_EF1" ),
				new DEFCOLUMN( typeof( DateTime ), "S_ES2" ),
				new DEFCOLUMN( typeof( DateTime ), "S_EF2" ),
				new DEFCOLUMN( typeof( DateTime ), "S_ES3" ),
				new DEFCOLUMN( typeof( DateTime ), "S_EF3" ),
				new DEFCOLUMN( typeof( int ), "S_LSYM1", 0 ),
				new DEFCOLUMN( typeof( int ), "S_LCOL1", 0 ),
				new DEFCOLUMN( typeof( int ), "S_CSYM1", 0 ),
				new DEFCOLUMN( typeof( int ), "S_CCOL1", 0 ),
				new DEFCOLUMN( typeof( int ), "S_RSYM1", 0 ),
				new DEFCOLUMN( typeof( int ), "S_RCOL1", 0 ),
				new DEFCOLUMN( typeof( int ), "S_LSYM2", 0 ),
				new DEFCOLUMN( typeof( int ), "S_LCOL2", 0 ),
				new DEFCOLUMN( typeof( int ), "S_CSYM2", 0 ),
				new DEFCOLUMN( typeof( int ), "S_CCOL2", 0 ),
				new DEFCOLUMN( typeof( int ), "S_RSYM2", 0 ),
				new DEFCOLUMN( typeof( int ), "S_RCOL2", 0 ),
				new DEFCOLUMN( typeof( int ), "S_LSYM3" ),
				new DEFCOLUMN( typeof( int ), "S_LCOL3" ),
				new DEFCOLUMN( typeof( int ), "S_CSYM3" ),
				new DEFCOLUMN( typeof( int ), "S_CCOL3" ),
				new DEFCOLUMN( typeof( int ), "S_RSYM3" ),
				new DEFCOLUMN( typeof( int ), "S_RCOL3" ),
				new DEFCOLUMN( typeof( int ), "S_SETUP_E" ),
				new DEFCOLUMN( typeof( int ), "S_SETUP_I" ),
				new DEFCOLUMN( typeof( int ), "S_SETUP_A" ),
				new DEFCOLUMN( typeof( int ), "S_DU" ),
				new DEFCOLUMN( typeof( int ), "S_TIDY_A" ),
				new DEFCOLUMN( typeof( int ), "S_TIDY_I" ),
				new DEFCOLUMN( typeof( int ), "S_TIDY_E" ),
				new DEFCOLUMN( typeof( int ), "S_WPN" ),
				new DEFCOLUMN( typeof( int ), "S_RDU" ),
				new DEFCOLUMN( typeof( int ), "S_CDU" ),
				new DEFCOLUMN( typeof( int ), "S_PC" ),
				new DEFCOLUMN( typeof( double ), "S_CQTY" ),
				new DEFCOLUMN( typeof( double ), "S_QTY" ),
				new DEFCOLUMN( typeof( double ), "S_CAPACITYPerUNIT" ),
				new DEFCOLUMN( typeof( int ), "S_NO_ANALYSE" ),
				new DEFCOLUMN( typeof( int ), "S_LATEST" ),
				new DEFCOLUMN( typeof( int ), "S_TFLOAT" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE1" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE2" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE3" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE4" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE5" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE6" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE7" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE8" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE9" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE10" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE11" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE12" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE13" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE14" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE15" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE16" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE17" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE18" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE19" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE20" ),
				new DEFCOLUMN( typeof( string ), "S_PRIVATE" ),
				new DEFCOLUMN( typeof( ulong ), "READONLY_FIELDS" ),
				new DEFCOLUMN( typeof( string ), "S_PRIVATE2" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME1" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL1" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME2" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL2" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME3" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL3" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME4" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL4" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME5" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL5" ),
				new DEFCOLUMN( typeof(int), "S_TEXT_ALIGN" )
			});
	}
	#endregion
	#region A_R
	/// <summary>
	/// A_R holds three UPString columns, S_STORED_OBJID, S_STORED_OBJID_A and S_RES_CODE; the first
	/// name is also used in A_A, A_T and every relation table, though this file declares no link
	/// between them.
	/// </summary>
	internal class DefA_R : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// S_QTY and S_RESULT are the only double columns; the other numeric columns are int,
		/// except S_STATUS (uint) and READONLY_FIELDS (ulong).
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_R",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID_A" ),
				new DEFCOLUMN( typeof( UPString ), "S_RES_CODE" ),
				new DEFCOLUMN( typeof( uint ), "S_STATUS" ),
				new DEFCOLUMN( typeof( int ), "S_PROTYPE" ),
				new DEFCOLUMN( typeof( double ), "S_QTY" ),
				new DEFCOLUMN( typeof( int ), "S_LEADR" ),
				new DEFCOLUMN( typeof( int ), "S_DUR" ),
				new DEFCOLUMN( typeof( int ), "S_EXTR" ),
				new DEFCOLUMN( typeof( int ), "S_BORDER_ES" ),
				new DEFCOLUMN( typeof( int ), "S_BORDER_EF" ),
				new DEFCOLUMN( typeof( double ), "S_RESULT" ),
				new DEFCOLUMN( typeof( string ), "S_PRIVATE" ),
				new DEFCOLUMN( typeof( ulong ), "READONLY_FIELDS" )
			});
	}
	#endregion
	#region A_C
	/// <summary>
	/// A_C has no plain S_STORED_OBJID but two UPString columns, S_PID_STORED_OBJID and
	/// S_SID_STORED_OBJID. These are followed by the int columns S_TYPEC, S_LEADC, S_WPNC and
	/// S_DUC.
	/// </summary>
	internal class DefA_C : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// The offset block repeats the triple S_OFFSET_CX_*, S_OFFSET_CY_*, S_HFIRST_* for the
		/// suffixes R, 1 to 6 and MS, which makes eight triples and 24 int columns; the same suffix
		/// set names the A_TREE*, A_NODE* and A_REL* tables.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_C",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_PID_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_SID_STORED_OBJID" ),
				new DEFCOLUMN( typeof( uint ), "S_STATUS" ),
				new DEFCOLUMN( typeof( int ), "S_TYPEC" ),
				new DEFCOLUMN( typeof( int ), "S_LEADC" ),
				new DEFCOLUMN( typeof( int ), "S_WPNC" ),
				new DEFCOLUMN( typeof( int ), "S_DUC" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_R" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_R" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_R" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_1" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_1" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_1" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_2" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_2" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_2" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_3" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_3" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_3" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_4" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_4" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_4" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_5" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_5" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_5" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_6" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_6" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_6" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CX_MS" ),
				new DEFCOLUMN( typeof( int ), "S_OFFSET_CY_MS" ),
				new DEFCOLUMN( typeof( int ), "S_HFIRST_MS" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE1" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE2" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE3" ),
				new DEFCOLUMN( typeof( string ), "S_PRIVATE" ),
				new DEFCOLUMN( typeof( ulong ), "READONLY_FIELDS" )
			});
	}
	#endregion
	#region A_T
	/// <summary>
	/// A_T stores six DateTime columns in three pairs (S_CSD/S_CFD, S_TSE/S_TCE, S_TSL/S_TCL)
	/// beside an UPString S_STORED_OBJID.
	/// </summary>
	internal class DefA_T : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// S_FSD and S_FFD are uint and S_FST and S_FFT are strings, so these four columns do not
		/// share the DateTime type of the six columns before them.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_T",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( DateTime ), "S_CSD" ),
				new DEFCOLUMN( typeof( DateTime ), "S_CFD" ),
				new DEFCOLUMN( typeof( DateTime ), "S_TSE" ),
				new DEFCOLUMN( typeof( DateTime ), "S_TCE" ),
				new DEFCOLUMN( typeof( DateTime ), "S_TSL" ),
				new DEFCOLUMN( typeof( DateTime ), "S_TCL" ),
				new DEFCOLUMN( typeof( uint ), "S_FSD" ),
				new DEFCOLUMN( typeof( uint ), "S_FFD" ),
				new DEFCOLUMN( typeof( string ), "S_FST" ),
				new DEFCOLUMN( typeof( string ), "S_FFT" )
			});
	}
	#endregion
	#region A_AV
	/// <summary>
	/// S_CODE here is UPString, the same type as CODE in A_RDEF and S_CODE in A_A and the node
	/// tables; S_QTYA is double, like the quantity columns of A_A and A_R.
	/// </summary>
	internal class DefA_AV : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_AV",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_CODE" ),
				new DEFCOLUMN( typeof( DateTime ), "S_DFRA" ),
				new DEFCOLUMN( typeof( DateTime ), "S_DTOA" ),
				new DEFCOLUMN( typeof( double ), "S_QTYA" )
			});
	}
	#endregion
	#region A_TRDEF
	/// <summary>
	/// A_TRDEF names its flag column DEFAULT_READONLY_FIELDS_NODE instead of READONLY_FIELDS and
	/// types it ulong, the same type as READONLY_FIELDS in the node tables; its S_TREEID is
	/// UPString.
	/// </summary>
	internal class DefA_TRDEF : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_TRDEF",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_TREEID" ),
				new DEFCOLUMN( typeof( string ), "S_DES" ),
				new DEFCOLUMN( typeof( ulong ), "DEFAULT_READONLY_FIELDS_NODE" )
			});
	}
	#endregion
	#region A_TREE
	/// <summary>
	/// TreeTableDef is a DEFTABLE whose five columns are fixed in its constructor and only the
	/// table name varies, so the eight A_TREE* definitions below differ in name alone and a column
	/// change here reaches all of them.
	/// </summary>
	internal class TreeTableDef : DEFTABLE
	{
		/// <summary>
		/// Passes the caller's name straight to the base constructor together with a new DEFCOLUMN
		/// array, so each TreeTableDef instance gets its own array even though the contents are the
		/// same.
		/// </summary>
		internal TreeTableDef( string tableName ) : base(
			tableName,
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( int ), "RN" ),
				new DEFCOLUMN( typeof( UPString ), "S_PARENT_STORED_NODEID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" ),
				new DEFCOLUMN( typeof( int ), "S_EXPAND_NORM" ),
				new DEFCOLUMN( typeof( int ), "S_EXPAND_TREE" )
			})
		{
		}
	}
	/// <summary>
	/// DefA_TREER, DefA_TREEMS and DefA_TREE1 to DefA_TREE6 each hold their own TreeTableDef, built
	/// once per class, so GetDEFTABLE on two different classes of this family returns two distinct
	/// objects.
	/// </summary>
	internal class DefA_TREER : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREER" );
	}
	internal class DefA_TREEMS : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREEMS" );
	}
	internal class DefA_TREE1 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREE1" );
	}
	internal class DefA_TREE2 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREE2" );
	}
	internal class DefA_TREE3 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREE3" );
	}
	internal class DefA_TREE4 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREE4" );
	}
	internal class DefA_TREE5 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREE5" );
	}
	internal class DefA_TREE6 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new TreeTableDef( "A_TREE6" );
	}
	#endregion
	#region A_NODE
	/// <summary>
	/// NodeTableDef fixes the node column list the same way TreeTableDef fixes the tree one, and
	/// the eight DefA_NODE* classes below supply only the table name.
	/// </summary>
	internal class NodeTableDef : DEFTABLE
	{
		/// <summary>
		/// SHOW_CODE, SHOW_DES and SHOW_NOTE1 to SHOW_NOTE10 are the only columns here with the
		/// extra 0 argument, twelve in all, one for each of S_CODE, S_DES and S_NOTE1 to S_NOTE10.
		/// The closing S_PRIVATE2 and five S_URL pairs repeat the tail of A_A's list in the same
		/// order.
		/// </summary>
		internal NodeTableDef( string tableName ) : base(
			 tableName,
			 new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" ),
				new DEFCOLUMN( typeof( UPString ), "S_CODE" ),
				new DEFCOLUMN( typeof( string ), "S_DES" ),
				new DEFCOLUMN( typeof( uint ), "S_STATUS" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE1" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE2" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE3" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE4" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE5" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE6" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE7" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE8" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE9" ),
				new DEFCOLUMN( typeof( string ), "S_NOTE10" ),
				new DEFCOLUMN( typeof( string ), "S_PRIVATE" ),
				new DEFCOLUMN( typeof( ulong ), "READONLY_FIELDS" ),
				new DEFCOLUMN( typeof( int ), "S_NODE_DEPTH" ),
				new DEFCOLUMN( typeof( int ), "S_DES_DIRECTION" ),
				new DEFCOLUMN( typeof( int ), "SHOW_CODE", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_DES", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE1", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE2", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE3", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE4", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE5", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE6", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE7", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE8", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE9", 0 ),
				new DEFCOLUMN( typeof( int ), "SHOW_NOTE10", 0 ),
				new DEFCOLUMN( typeof( string ), "S_PRIVATE2" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME1" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL1" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME2" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL2" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME3" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL3" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME4" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL4" ),
				new DEFCOLUMN( typeof( string ), "S_URL_DISPLAY_NAME5" ),
				new DEFCOLUMN( typeof( string ), "S_URL_URL5" )
			 })
		{
		}
	}
	/// <summary>
	/// DefA_NODER through DefA_NODE6 mirror the tree classes: each holds one NodeTableDef, named
	/// A_NODER, A_NODEMS or A_NODE1 to A_NODE6.
	/// </summary>
	internal class DefA_NODER : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODER" );
	}
	internal class DefA_NODEMS : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODEMS" );
	}
	internal class DefA_NODE1 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODE1" );
	}
	internal class DefA_NODE2 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODE2" );
	}
	internal class DefA_NODE3 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODE3" );
	}
	internal class DefA_NODE4 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODE4" );
	}
	internal class DefA_NODE5 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODE5" );
	}
	internal class DefA_NODE6 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new NodeTableDef( "A_NODE6" );
	}
	#endregion
	#region A_REL
	/// <summary>
	/// Each of the eight relation schemas, A_RELR, A_RELMS and A_REL1 to A_REL6, builds its own
	/// DEFTABLE with the same two UPString columns. Unlike the tree and node tables, they share no
	/// subclass, so each column list is edited on its own.
	/// </summary>
	internal class DefA_RELR : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// S_STORED_OBJID matches the name used in A_A, A_R and A_T, and S_STORED_NODEID matches
		/// the name used in the tree and node tables; nothing in this file enforces a relation
		/// between them.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_RELR",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_RELMS : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_RELMS",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_REL1 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_REL1",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_REL2 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_REL2",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_REL3 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_REL3",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_REL4 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_REL4",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_REL5 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_REL5",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	internal class DefA_REL6 : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_REL6",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( UPString ), "S_STORED_OBJID" ),
				new DEFCOLUMN( typeof( UPString ), "S_STORED_NODEID" )
			});
	}
	#endregion
	#region A_ODOC
	/// <summary>
	/// A_ODOC has one string title, five int UNIT_ columns with the extra 0 argument, three
	/// DateTime columns and two UPString prefix columns.
	/// </summary>
	internal class DefA_ODOC : DefTable
	{
		internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
		/// <summary>
		/// The trailing comma after the last DEFCOLUMN is allowed in a C# array initialiser and
		/// adds no element, so the array holds eleven columns.
		/// </summary>
		private static readonly DEFTABLE s_defTable = new DEFTABLE(
			"A_ODOC",
			new DEFCOLUMN[] {
				new DEFCOLUMN( typeof( string ), "PROTTL_TITLE" ),
				new DEFCOLUMN( typeof( int ), "UNIT_CAL", 0 ),
				new DEFCOLUMN( typeof( int ), "UNIT_DU", 0 ),
				new DEFCOLUMN( typeof( int ), "UNIT_PROGRESS", 0 ),
				new DEFCOLUMN( typeof( int ), "UNIT_RSRC", 0 ),
				new DEFCOLUMN( typeof( int ), "UNIT_CAPACITY", 0 ),
				new DEFCOLUMN( typeof( DateTime ), "EDIT_FROM" ),
				new DEFCOLUMN( typeof( DateTime ), "EDIT_UNTIL" ),
				new DEFCOLUMN( typeof( DateTime ), "PRJ_START" ),
				new DEFCOLUMN( typeof( UPString ), "DEFAULT_STORED_OBJID_PREFIX" ),
				new DEFCOLUMN( typeof( UPString ), "DEFAULT_STORED_NODEID_PREFIX" ),
			});
	}
	#endregion
}
