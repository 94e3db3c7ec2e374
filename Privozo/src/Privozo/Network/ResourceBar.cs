/*
 * Models one resource assignment that hangs off an activity bar: serialized S_ fields plus runtime
 * links to that activity and to one node of the resource tree. The constructor sets the activity
 * link and resets every serialized field except the stored object id. ConvertTo and ConvertFrom
 * move the fields to and from DataRows; ConvertFrom also registers the bar in a caller-owned map
 * keyed by stored object id. ActualDu falls back to the activity's duration when the bar has none
 * of its own, and CalculateProtypeQuantity rescales the quantity when switching between level and
 * total types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Privozo.DataType;

namespace Privozo.Network
{
    public class ResourceBar : AbstractBar
    {
        /// <summary>
        /// Values of S_PROTYPE; any other value makes both IsLevelResource and IsTotalResource
        /// false.
        /// </summary>
        public const int TYPE_LEVEL = 0;
        public const int TYPE_TOTAL = 1;
        
        #region reference members - referencing activity bar and tree nodes, for runtime use only

        /// <summary>
        /// Runtime link to the resource tree only; it is neither serialized nor copied by CopyTo.
        /// </summary>
        private KzTreeNode m_TreeNode;
        public ActivityBar ActivityBar { get; internal set; }

        #endregion

        #region serialized members

        public UPString S_RES_CODE;
        public string ResourceCode
        {
            get
            {
                return S_RES_CODE?.ToString() ?? string.Empty;
            }
            set
            {
                // A null value stores UPString.Empty, so the getter still returns an empty string
                // rather than null.
                S_RES_CODE = value == null ? UPString.Empty : new UPString(value);
            }
        }

        public uint S_STATUS;

        public int S_PROTYPE;
        /// <summary>
        /// Lead and duration are stored as whole minutes; the TimeSpan properties convert, and null
        /// means unset.
        /// </summary>
        public int? S_LEADR;
        public int? S_DUR;
        public int? S_EXTR;
        public double S_QTY;
        public int S_BORDER_ES;
        public int S_BORDER_EF;
        public double? S_RESULT;
        public string S_PRIVATE;

        public ulong READONLY_FIELDS;

        #endregion

        public ResourceBar(ActivityBar refActivityBar)
        {
            this.ActivityBar = refActivityBar;
            m_TreeNode = null;

            SetDefaultValues();
        }

        /// <summary>
        /// KZdirect: kzbardata::GetTypeID()
        /// </summary>
        public override bool IsActivityBar
        {
            get { return false; }
        }

        /// <summary>
        /// KZdirect: kzbardata::GetAbar()
        /// </summary>
        public override ActivityBar GetActivityBar()
        {
            return this.ActivityBar;
        }

        public bool IsLevelResource
        {
            get { return S_PROTYPE == TYPE_LEVEL; }
        }
        public bool IsTotalResource
        {
            get { return S_PROTYPE == TYPE_TOTAL; }
        }

        public ResourceType ResourceType
        {
            get
            {
                // Plain cast with no range check, so an S_PROTYPE outside ResourceType still comes
                // back as that raw number.
                return (ResourceType)S_PROTYPE;
            }
            set
            {
                S_PROTYPE = (int)value;
            }
        }

        public TimeSpan? Lead
        {
            get
            {
                if (!S_LEADR.HasValue)
                    return null;
                return TimeSpan.FromMinutes(S_LEADR.Value);
            }
            set
            {
                // Rounds to whole minutes with Math.Round's default to-even rule: 90.5 minutes
                // stores 90, and 91.5 stores 92.
                S_LEADR = value.HasValue ? (int?)Math.Round(value.Value.TotalMinutes) : null;
            }
        }

        public TimeSpan? Duration
        {
            get
            {
                if (!S_DUR.HasValue)
                    return null;
                return TimeSpan.FromMinutes(S_DUR.Value);
            }
            set
            {
                S_DUR = value.HasValue ? (int?)Math.Round(value.Value.TotalMinutes) : null;
            }
        }

        public double Quantity
        {
            get
            {
                return S_QTY;
            }
            set
            {
                S_QTY = value;
            }
        }

        public override bool CanAttachToTreeNode(TreeId treeId)
        {
            return treeId == TreeId.Resource;
        }

        public override KzTreeNode GetTreeNode(TreeId treeId)
        {
            // Other trees give null here instead of throwing, unlike SetTreeNode.
            if (treeId != TreeId.Resource)
                return null;
            return m_TreeNode;
        }

        public override void SetTreeNode(TreeId treeId, KzTreeNode node)
        {
            if (treeId == TreeId.Resource)
            {
                // Passing null detaches the bar from the resource tree.
                m_TreeNode = node;
            }
            else
            {
                throw new KZDataTypeException("SetTreeNode Failed. The resource bar cannot attach to the tree.");
            }
        }

        public void SetDefaultValues()
        {
            // S_STORED_OBJID is not reset; a fresh empty UPString replaces the resource code.
            S_RES_CODE = new UPString();
            S_STATUS = 0;
            S_PROTYPE = TYPE_LEVEL;
            S_QTY = 0;
            S_LEADR = null;
            S_DUR = null;
            S_EXTR = null;
            S_BORDER_ES = 0;
            S_BORDER_EF = 0;
            S_RESULT = null;
            S_PRIVATE = null;
            READONLY_FIELDS = 0;
        }

        /// <summary>
        /// copy everything from current instance to the specified instance
        /// note that the reference members and collection members are not copied
        /// </summary>
        /// <param name="newRBar"></param>
        /// <param name="copyObjId"></param>
        public void CopyTo(ResourceBar newRBar, bool copyObjId)
        {
            // With copyObjId false the target keeps its own stored object id; ActivityBar and the
            // tree node of either bar are untouched.
            if (copyObjId)
                newRBar.S_STORED_OBJID = S_STORED_OBJID;
            newRBar.S_RES_CODE = S_RES_CODE;

            newRBar.S_STATUS = S_STATUS;
            newRBar.S_PROTYPE = S_PROTYPE;
            newRBar.S_QTY = S_QTY;
            newRBar.S_LEADR = S_LEADR;
            newRBar.S_DUR = S_DUR;
            newRBar.S_EXTR = S_EXTR;
            newRBar.S_BORDER_ES = S_BORDER_ES;
            newRBar.S_BORDER_EF = S_BORDER_EF;
            newRBar.S_RESULT = S_RESULT;
            newRBar.S_PRIVATE = S_PRIVATE;

            newRBar.READONLY_FIELDS = READONLY_FIELDS;
        }

        public void ConvertTo(DataRow row)
        {
            KZConvert.ToDB(row, "S_STORED_OBJID", S_STORED_OBJID);
            // Writes the owning activity's id as the link column; ActivityBar must be non-null
            // here or this line throws NullReferenceException.
            KZConvert.ToDB(row, "S_STORED_OBJID_A", this.ActivityBar.S_STORED_OBJID);
            KZConvert.ToDB(row, "S_RES_CODE", S_RES_CODE);

            KZConvert.ToDB(row, "S_STATUS", S_STATUS);
            KZConvert.ToDB(row, "S_PROTYPE", S_PROTYPE);
            KZConvert.ToDB(row, "S_QTY", S_QTY);
            KZConvert.ToDB(row, "S_LEADR", S_LEADR);
            KZConvert.ToDB(row, "S_DUR", S_DUR);
            KZConvert.ToDB(row, "S_EXTR", S_EXTR);
            KZConvert.ToDB(row, "S_BORDER_ES", S_BORDER_ES);
            KZConvert.ToDB(row, "S_BORDER_EF", S_BORDER_EF);
            KZConvert.ToDB(row, "S_RESULT", S_RESULT);
            KZConvert.ToDB(row, "S_PRIVATE", S_PRIVATE);

            KZConvert.ToDB(row, "READONLY_FIELDS", READONLY_FIELDS);
        }

        public bool ConvertFrom(DataRow row, IDictionary<UPString, ActivityBar> mapOBJIDToActivityBar, IDictionary<UPString, ResourceBar> mapOBJIDToResourceBar)
        {
            // Fields are read before the id checks below, so a rejected row still leaves this
            // instance overwritten.
            KZConvert.To(out S_STORED_OBJID, row["S_STORED_OBJID"]);
            KZConvert.To(out S_RES_CODE, row["S_RES_CODE"]);

            KZConvert.To(out S_STATUS, row["S_STATUS"]);
            KZConvert.To(out S_PROTYPE, row["S_PROTYPE"]);
            KZConvert.To(out S_QTY, row["S_QTY"]);
            S_LEADR = KZConvert.ToNullable<int>(row["S_LEADR"]);
            S_DUR = KZConvert.ToNullable<int>(row["S_DUR"]);
            S_EXTR = KZConvert.ToNullable<int>(row["S_EXTR"]);
            KZConvert.To(out S_BORDER_ES, row["S_BORDER_ES"]);
            KZConvert.To(out S_BORDER_EF, row["S_BORDER_EF"]);
            S_RESULT = KZConvert.ToNullable<double>(row["S_RESULT"]);
            KZConvert.To(out S_PRIVATE, row["S_PRIVATE"]);

            KZConvert.To(out READONLY_FIELDS, row["READONLY_FIELDS"]);

            // A null or empty stored object id makes the row fail.
            if (S_STORED_OBJID == null || S_STORED_OBJID.Length == 0) // should not be NULL or EMPTY
                return false;
            // The id must be unused in both maps; the activity map is only consulted for
            // collisions and ActivityBar is not set from the row.
            if (mapOBJIDToActivityBar.ContainsKey(S_STORED_OBJID)) // should NOT be an existing activity bar
                return false;
            if (mapOBJIDToResourceBar.ContainsKey(S_STORED_OBJID)) // should NOT be an existing resource bar
                return false;

            // Registering here makes any later row with the same id fail.
            mapOBJIDToResourceBar.Add(S_STORED_OBJID, this);
            return true;
        }

        /// <summary>
        /// return the actual effective duration of the resource activity of recourse bar row;
        /// please note, this may NOT equal to the activity DU!
        /// </summary>
        public static int CalculateActualDu(int abarDu, int? duR, int? leadR)
        {
            // A missing or zero duR falls back to the activity duration minus lead, floored at
            // zero: abarDu 480 with leadR 60 gives 420, with leadR 600 gives 0, while duR 120
            // gives 120 whatever the lead.
            return ((duR ?? 0) == 0) ? Math.Max(0, abarDu - (leadR ?? 0)) : duR.Value;
        }

        public int ActualDu
        {
            // No activity gives 0; an activity with null S_DU counts as duration 0.
            get { return ActivityBar == null ? 0 : CalculateActualDu(ActivityBar.S_DU ?? 0, S_DUR, S_LEADR); }
        }

        public static double CalculateProtypeQuantity(int oldProtype, int newProtype, double oldQuantity, int du, int resourceUnit, int? roundDigits = 2)
        {
            if (oldProtype == newProtype) // no change
            {
                // Same type returns the quantity unrounded, even when du or resourceUnit is zero.
                return oldQuantity;
            }
            else if (du > 0 && resourceUnit > 0)
            {
                double newQuantity = oldQuantity;
                // Units of duration per resource unit: du 480 and resourceUnit 60 give 8, so level
                // 2.5 becomes total 20 and total 20 becomes level 2.5.
                double dvPerRU = (double)du / (double)resourceUnit;

                // Differing types that are not exactly LEVEL and TOTAL leave the quantity as is,
                // though it is still rounded below.
                if (newProtype == TYPE_TOTAL && oldProtype == TYPE_LEVEL)
                {
                    // TYPE_LEVEL -> TYPE_TOTAL
                    newQuantity = newQuantity * dvPerRU;
                }
                else if (newProtype == TYPE_LEVEL && oldProtype == TYPE_TOTAL)
                {
                    // TYPE_TOTAL -> TYPE_LEVEL
                    newQuantity = newQuantity / dvPerRU;
                }

                // Null or negative roundDigits skips rounding; with 2 digits, away-from-zero turns
                // 0.125 into 0.13.
                if (roundDigits != null && roundDigits >= 0)
                {
                    newQuantity = Math.Round(newQuantity, roundDigits.Value, MidpointRounding.AwayFromZero);
                }
                return newQuantity;
            }
            else
            {
                // resource quantity remains unchanged
                return oldQuantity;
            }
        }

        public double CalculateProtypeQuantity(int newProtype, int resourceUnit, int? roundDigits = 2)
        {
            // Works from the current S_PROTYPE, S_QTY and ActualDu and only returns the result;
            // the caller must store the new type and quantity.
            return CalculateProtypeQuantity(S_PROTYPE, newProtype, S_QTY, ActualDu, resourceUnit, roundDigits);
        }
    }
}
