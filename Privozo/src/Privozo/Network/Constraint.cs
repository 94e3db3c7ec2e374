/*
 * Models a link from a preceding ActivityBar to a following one. It holds the link's type, lead,
 * work pattern and duration, plus per-view drawing data, and it registers itself in both bars'
 * Constraints lists. Attach, Detach, HalfDetach and Reattach keep those lists in step with the two
 * private bar references. ConvertTo and ConvertFrom move every field to and from a DataRow,
 * storing each bar by its S_STORED_OBJID and looking it up again through a map on load. The two
 * copy methods duplicate all user data but never the bar links.
 */
using System;
using System.Collections.Generic;
using Privozo.DataType;

namespace Privozo.Network
{

	public class Constraint
	{
		/// <summary>
		/// Set only by Attach and ConvertFrom and cleared by Detach, so both are null on a new or
		/// detached constraint.
		/// </summary>
		private ActivityBar m_Precedence;
		private ActivityBar m_Subsequent;

		/// <summary>
		/// ステータス
		/// </summary>
		public uint S_STATUS;

		/// <summary>
		/// A typed view of S_TYPEC with no range check, so any stored integer casts through
		/// unchanged.
		/// </summary>
		public ConstraintType ConstraintType
		{
			get { return (ConstraintType)S_TYPEC; }
			set { S_TYPEC = (int)value; }
		}

		/// <summary>
		/// タイプＣ
		/// </summary>
		public int S_TYPEC;

		/// <summary>
		/// リードＣ
		/// </summary>
		public int S_LEADC;

		/// <summary>
		/// 作業パターン番号
		/// </summary>
		[Obsolete("use WorkPattern instead")]
		public int S_WPNC;

		/// <summary>
		/// 作業パターン番号
		/// </summary>
		public int WorkPattern
		{
			get { return S_WPNC; }
			set { S_WPNC = value; }
		}

		/// <summary>
		/// DUＣ
		/// </summary>
		public int S_DUC;

		/// <summary>
		/// S_DUC counts whole minutes. The setter rounds with Math.Round's default
		/// round-half-to-even, so 90 seconds (1.5 min) gives 2 and 150 seconds (2.5 min) also gives
		/// 2.
		/// </summary>
		public TimeSpan Duration
		{
			get { return TimeSpan.FromMinutes(S_DUC); }
			set { S_DUC = (int)Math.Round((value.TotalMinutes)); }
		}

		// エディタ確認用
		public bool IsHidden
		{
			// Uses bit 0x1000 of S_STATUS and leaves the other status bits untouched.
			get { return (S_STATUS & 0x0000_1000) != 0; }
			set
			{
				if (value)
				{
					S_STATUS |= 0x0000_1000;
				}
				else
				{
					// ~0x1000 is the negative int -4097, so unchecked is needed to reinterpret it
					// as the uint mask 0xFFFFEFFF.
					S_STATUS &= unchecked((uint)~0x0000_1000);
				}
			}
		}

		/// <summary>[0]:R系, [1]:D系, [2]:E系, [3]:X0系, [4]:X1系, [5]:X2系, [6]:X3系, [7]:MS系</summary>
		public int[] S_OFFSET_CX;
		/// <summary>[0]:R系, [1]:D系, [2]:E系, [3]:X0系, [4]:X1系, [5]:X2系, [6]:X3系, [7]:MS系</summary>
		public int[] S_OFFSET_CY;
		/// <summary>[0]:R系, [1]:D系, [2]:E系, [3]:X0系, [4]:X1系, [5]:X2系, [6]:X3系, [7]:MS系</summary>
		public int[] S_HFIRST; // R系の始まりがS branch draw line の始まりとなる

		/// <summary>[0]:TopRight, [1]:BottomRight, [2]:TopLeft</summary>
		public string[] S_NOTE;
		/// <summary>
		/// このカスタマイズを行ったユーザのGUIDを格納する（GUID バイナリ 20 バイト＋'}'で１つのGUID）。
		/// 足りないときは後続を追加して拡張する。
		/// </summary>
		public string S_PRIVATE;

		/// <summary>
		/// Bits 0–2 of each S_HFIRST entry hold the line type; bit 3 holds the thickness flag
		/// below.
		/// </summary>
		private const int LineTypeMask = 0x0000_0007;
		public int GetLineType(TreeId treeId)
		{
			return HFirst(treeId) & LineTypeMask;
		}
		public void SetLineType(TreeId treeId, int lineType)
		{
			int index = (int)treeId;
			// Clears bits 0–2 and then ORs in lineType, which is not masked, so callers must pass
			// 0–7. For example, 0x0D with lineType 2 becomes 0x08 | 2 = 0x0A, which keeps the
			// thick bit.
			S_HFIRST[index] = S_HFIRST[index] & ~LineTypeMask | lineType;
		}
		private int HFirst(TreeId treeId)
		{
			return S_HFIRST[(int)treeId];
		}

		private const int LineWeightMask = 0x0000_0008;  // 太さ
		public bool IsThickLine(TreeId treeId)
		{
			return (HFirst(treeId) & LineWeightMask) != 0;
		}
		public void SetThickLine(TreeId treeId, bool isThick = true)
		{
			int index = (int)treeId;
			// Rewrites only bit 3, so 0x0A becomes 0x02 when isThick is false.
			S_HFIRST[index] = (S_HFIRST[index] & ~LineWeightMask) | (isThick ? LineWeightMask : 0);
		}

		/// <summary>
		/// This class only stores, loads and copies this value.
		/// </summary>
		public uint READONLY_FIELDS;

		public Constraint()
		{
			SetDefaultValues();
		}

		public void Attach(ActivityBar p, ActivityBar s)
		{
			// Detaching first removes this constraint from any previously linked bars' lists
			// before it is added to the new ones. If p and s are the same bar, that bar's list
			// gets this constraint twice.
			Detach();
			m_Precedence = p;
			m_Subsequent = s;
			p.Constraints.Add(this);
			s.Constraints.Add(this);
		}
		public void Detach()
		{
			if (m_Precedence != null)
			{
				// Only this constraint's own entries are removed, and the fields are nulled so a
				// second Detach does nothing.
				m_Precedence.Constraints.Remove(this);
				m_Precedence = null;
			}
			if (m_Subsequent != null)
			{
				m_Subsequent.Constraints.Remove(this);
				m_Subsequent = null;
			}
		}
		/// <summary>
		/// Unlike Detach, keeps m_Precedence and m_Subsequent so that Reattach can put the
		/// constraint back into the same two lists. It dereferences both, so the constraint must be
		/// attached.
		/// </summary>
		public void HalfDetach()
		{
			m_Precedence.Constraints.Remove(this);
			m_Subsequent.Constraints.Remove(this);
		}
		public void Reattach()
		{
			m_Precedence.Constraints.Add(this);
			m_Subsequent.Constraints.Add(this);
		}

		public ActivityBar Precedence => m_Precedence;
		public ActivityBar Subsequent => m_Subsequent;

		/// <summary>
		/// Resets values and allocates fresh arrays but does not touch the bar links.
		/// </summary>
		public void SetDefaultValues()
		{
			S_STATUS = 0;
			S_TYPEC = 0;
			S_LEADC = 0;
			WorkPattern = 0;
			S_DUC = 0;
			// ConvertTo and ConvertFrom index these arrays 0 to 7, so ViewCount must be at least
			// 8.
			S_OFFSET_CX = new int[KZDocument.ViewCount];
			S_OFFSET_CY = new int[KZDocument.ViewCount];
			S_HFIRST = new int[KZDocument.ViewCount];
			S_NOTE = new string[3];
			S_PRIVATE = null;
			READONLY_FIELDS = 0;
		}

		/// <summary>
		/// Dereferences both bars, so it must only be called on an attached constraint.
		/// </summary>
		public void ConvertTo(System.Data.DataRow row)
		{
			KZConvert.ToDB(row, "S_PID_STORED_OBJID", m_Precedence.S_STORED_OBJID); // [MV]
			KZConvert.ToDB(row, "S_SID_STORED_OBJID", m_Subsequent.S_STORED_OBJID); // [MV]
			KZConvert.ToDB(row, "S_STATUS", S_STATUS);
			KZConvert.ToDB(row, "S_TYPEC", S_TYPEC);
			KZConvert.ToDB(row, "S_LEADC", S_LEADC);
			KZConvert.ToDB(row, "S_WPNC", S_WPNC);
			KZConvert.ToDB(row, "S_DUC", S_DUC);
			// Array index 0 maps to the "_R" columns, 1–6 to "_1"–"_6", and 7 to "_MS".
			KZConvert.ToDB(row, "S_OFFSET_CX_R", S_OFFSET_CX[0]);
			KZConvert.ToDB(row, "S_OFFSET_CY_R", S_OFFSET_CY[0]);
			KZConvert.ToDB(row, "S_HFIRST_R", S_HFIRST[0]);
			KZConvert.ToDB(row, "S_OFFSET_CX_1", S_OFFSET_CX[1]);
			KZConvert.ToDB(row, "S_OFFSET_CY_1", S_OFFSET_CY[1]);
			KZConvert.ToDB(row, "S_HFIRST_1", S_HFIRST[1]);
			KZConvert.ToDB(row, "S_OFFSET_CX_2", S_OFFSET_CX[2]);
			KZConvert.ToDB(row, "S_OFFSET_CY_2", S_OFFSET_CY[2]);
			KZConvert.ToDB(row, "S_HFIRST_2", S_HFIRST[2]);
			KZConvert.ToDB(row, "S_OFFSET_CX_3", S_OFFSET_CX[3]);
			KZConvert.ToDB(row, "S_OFFSET_CY_3", S_OFFSET_CY[3]);
			KZConvert.ToDB(row, "S_HFIRST_3", S_HFIRST[3]);
			KZConvert.ToDB(row, "S_OFFSET_CX_4", S_OFFSET_CX[4]);
			KZConvert.ToDB(row, "S_OFFSET_CY_4", S_OFFSET_CY[4]);
			KZConvert.ToDB(row, "S_HFIRST_4", S_HFIRST[4]);
			KZConvert.ToDB(row, "S_OFFSET_CX_5", S_OFFSET_CX[5]);
			KZConvert.ToDB(row, "S_OFFSET_CY_5", S_OFFSET_CY[5]);
			KZConvert.ToDB(row, "S_HFIRST_5", S_HFIRST[5]);
			KZConvert.ToDB(row, "S_OFFSET_CX_6", S_OFFSET_CX[6]);
			KZConvert.ToDB(row, "S_OFFSET_CY_6", S_OFFSET_CY[6]);
			KZConvert.ToDB(row, "S_HFIRST_6", S_HFIRST[6]);
			KZConvert.ToDB(row, "S_OFFSET_CX_MS", S_OFFSET_CX[7]);
			KZConvert.ToDB(row, "S_OFFSET_CY_MS", S_OFFSET_CY[7]);
			KZConvert.ToDB(row, "S_HFIRST_MS", S_HFIRST[7]);
			KZConvert.ToDB(row, "S_NOTE1", S_NOTE[0]);
			KZConvert.ToDB(row, "S_NOTE2", S_NOTE[1]);
			KZConvert.ToDB(row, "S_NOTE3", S_NOTE[2]);
			KZConvert.ToDB(row, "S_PRIVATE", S_PRIVATE);
			KZConvert.ToDB(row, "READONLY_FIELDS", READONLY_FIELDS);
		}

		/// <summary>
		/// Returns false, and leaves the constraint detached, when either bar id is empty or is
		/// missing from mapOBJIDToActivityBar. The resource-bar map is not read here.
		/// </summary>
		public bool ConvertFrom(System.Data.DataRow row, IDictionary<UPString, ActivityBar> mapOBJIDToActivityBar, IDictionary<UPString, ResourceBar> mapOBJIDToResourceBar)
		{
			// Removes any earlier links so that a reused instance is not left in old bars' lists.
			Detach();

			UPString pid; // [MV]
			UPString sid; // [MV]
			KZConvert.To(out pid, row["S_PID_STORED_OBJID"]);
			KZConvert.To(out sid, row["S_SID_STORED_OBJID"]);
			if (pid == null || pid.Length == 0)
				return false;
			if (sid == null || sid.Length == 0)
				return false;

			// These fields are overwritten even if the bar lookup below fails and the method
			// returns false.
			KZConvert.To(out S_STATUS, row["S_STATUS"]);
			KZConvert.To(out S_TYPEC, row["S_TYPEC"]);
			KZConvert.To(out S_LEADC, row["S_LEADC"]);
			KZConvert.To(out S_WPNC, row["S_WPNC"]);
			KZConvert.To(out S_DUC, row["S_DUC"]);
			KZConvert.To(out S_OFFSET_CX[0], row["S_OFFSET_CX_R"]);
			KZConvert.To(out S_OFFSET_CY[0], row["S_OFFSET_CY_R"]);
			KZConvert.To(out S_HFIRST[0], row["S_HFIRST_R"]);
			KZConvert.To(out S_OFFSET_CX[1], row["S_OFFSET_CX_1"]);
			KZConvert.To(out S_OFFSET_CY[1], row["S_OFFSET_CY_1"]);
			KZConvert.To(out S_HFIRST[1], row["S_HFIRST_1"]);
			KZConvert.To(out S_OFFSET_CX[2], row["S_OFFSET_CX_2"]);
			KZConvert.To(out S_OFFSET_CY[2], row["S_OFFSET_CY_2"]);
			KZConvert.To(out S_HFIRST[2], row["S_HFIRST_2"]);
			KZConvert.To(out S_OFFSET_CX[3], row["S_OFFSET_CX_3"]);
			KZConvert.To(out S_OFFSET_CY[3], row["S_OFFSET_CY_3"]);
			KZConvert.To(out S_HFIRST[3], row["S_HFIRST_3"]);
			KZConvert.To(out S_OFFSET_CX[4], row["S_OFFSET_CX_4"]);
			KZConvert.To(out S_OFFSET_CY[4], row["S_OFFSET_CY_4"]);
			KZConvert.To(out S_HFIRST[4], row["S_HFIRST_4"]);
			KZConvert.To(out S_OFFSET_CX[5], row["S_OFFSET_CX_5"]);
			KZConvert.To(out S_OFFSET_CY[5], row["S_OFFSET_CY_5"]);
			KZConvert.To(out S_HFIRST[5], row["S_HFIRST_5"]);
			KZConvert.To(out S_OFFSET_CX[6], row["S_OFFSET_CX_6"]);
			KZConvert.To(out S_OFFSET_CY[6], row["S_OFFSET_CY_6"]);
			KZConvert.To(out S_HFIRST[6], row["S_HFIRST_6"]);
			KZConvert.To(out S_OFFSET_CX[7], row["S_OFFSET_CX_MS"]);
			KZConvert.To(out S_OFFSET_CY[7], row["S_OFFSET_CY_MS"]);
			KZConvert.To(out S_HFIRST[7], row["S_HFIRST_MS"]);
			KZConvert.To(out S_NOTE[0], row["S_NOTE1"]);
			KZConvert.To(out S_NOTE[1], row["S_NOTE2"]);
			KZConvert.To(out S_NOTE[2], row["S_NOTE3"]);
			KZConvert.To(out S_PRIVATE, row["S_PRIVATE"]);
			KZConvert.To(out READONLY_FIELDS, row["READONLY_FIELDS"]);

			if (pid == null || pid.Length == 0)
				return false;
			if (sid == null || sid.Length == 0)
				return false;
			// Both ids must already be loaded as activity bars, so bars have to be read before
			// constraints.
			if (!mapOBJIDToActivityBar.ContainsKey(pid))
				return false;
			if (!mapOBJIDToActivityBar.ContainsKey(sid))
				return false;

			m_Precedence = mapOBJIDToActivityBar[pid];
			m_Subsequent = mapOBJIDToActivityBar[sid];
			// Links the bars directly instead of through Attach, because Detach has already run
			// above.
			m_Precedence.Constraints.Add(this);
			m_Subsequent.Constraints.Add(this);


			return true;
		}

		/// <summary>
		/// 接続矢線オブジェクトのコピーを作ります
		/// </summary>
		public static Constraint NewCopyExceptReferenceToActivityBars(Constraint cSrc)
		{
			// The constructor allocates new arrays, so the copy shares no arrays with cSrc, and it
			// starts with no bar links.
			Constraint c = new Constraint
			{
				S_STATUS = cSrc.S_STATUS,
				S_TYPEC = cSrc.S_TYPEC,
				S_LEADC = cSrc.S_LEADC,
				WorkPattern = cSrc.WorkPattern,
				S_DUC = cSrc.S_DUC
			};
				// Copies only the indices listed in KZDocument.TreeIds; any other array slots keep
				// their defaults of 0.
				foreach (TreeId i in KZDocument.TreeIds)
				{
					int index = (int)i;
					c.S_OFFSET_CX[index] = cSrc.S_OFFSET_CX[index];
					c.S_OFFSET_CY[index] = cSrc.S_OFFSET_CY[index];
					c.S_HFIRST[index] = cSrc.S_HFIRST[index];
				}
			for (int j = 0; j < 3; j++)
				c.S_NOTE[j] = cSrc.S_NOTE[j];
			c.S_PRIVATE = cSrc.S_PRIVATE;
			c.READONLY_FIELDS = cSrc.READONLY_FIELDS;
			return c;
		}

		/// <summary>
		/// 接続矢線オブジェクトのユーザデータをコピーします
		/// </summary>
		public void CopyTo(Constraint newConstraint)
		{
			// Overwrites newConstraint's data in place but leaves its bar links and array
			// instances as they are.
			newConstraint.S_STATUS = S_STATUS;
			newConstraint.S_TYPEC = S_TYPEC;
			newConstraint.S_LEADC = S_LEADC;
			newConstraint.WorkPattern = WorkPattern;
			newConstraint.S_DUC = S_DUC;

				foreach (TreeId i in KZDocument.TreeIds)
				{
					int index = (int)i;
					newConstraint.S_OFFSET_CX[index] = S_OFFSET_CX[index];
					newConstraint.S_OFFSET_CY[index] = S_OFFSET_CY[index];
					newConstraint.S_HFIRST[index] = S_HFIRST[index];
				}
			for (int j = 0; j < 3; j++)
				newConstraint.S_NOTE[j] = S_NOTE[j];
			newConstraint.S_PRIVATE = S_PRIVATE;
			newConstraint.READONLY_FIELDS = READONLY_FIELDS;
		}
	}
}
