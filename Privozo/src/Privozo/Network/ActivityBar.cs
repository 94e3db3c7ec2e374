using System;
using System.Collections.Generic;
using System.Data;
using KzDataType = Privozo.DataType;
using ZalriTra.KzdLib.Foundation;

namespace Privozo.Network
{
    /// <summary>
    /// A class that holds activity attributes.
    /// </summary>
    public class ActivityBar : AbstractBar
    {
        /// <summary>
        /// The status of the activity.
        /// </summary>
        public ARCS S_STATUS;
        /// <summary>
        /// The main "tree id" that this activity belongs to.
        /// </summary>
        /// <remarks>
        /// The activity can also be placed on trees other than the "home" tree. See <see cref="GetTreeNode"/>
        /// </remarks>
        public int S_HOMETREEID;
        /// <summary>
        /// The identifier of the activity.
        /// </summary>
        public KzDataType.UPString S_CODE;
        public string? S_DES;
        /// <summary>
        /// Start dates. <see cref="S_ES"/><c>[0]</c> is the current start (<see cref="StartDate"/>), <see cref="S_ES"/><c>[1]</c> is the planned start (<see cref="PlannedStartDate"/>), and <see cref="S_ES"/><c>[2]</c> is the third one.
        /// </summary>
        public DateTime[] S_ES;
        /// <summary>
        /// Finish dates. <see cref="S_EF"/><c>[0]</c> is the current finish (<see cref="FinishDate"/>), <see cref="S_EF"/><c>[1]</c> is the planned finish (<see cref="PlannedFinishDate"/>), and <see cref="S_EF"/><c>[2]</c> is the third one.
        /// </summary>
        public DateTime[] S_EF;
        /// <summary>
        /// Left connector symbols, one for each of the three views: <see cref="S_LSYM"/><c>[0]</c>, <see cref="S_LSYM"/><c>[1]</c>, and <see cref="S_LSYM"/><c>[2]</c>
        /// </summary>
        public int[] S_LSYM;
        /// <summary>
        /// Colors of the left connector, one for each of the three views: <see cref="S_LCOL"/><c>[0]</c>, <see cref="S_LCOL"/><c>[1]</c>, and <see cref="S_LCOL"/><c>[2]</c>
        /// </summary>
        public int[] S_LCOL;
        /// <summary>
        /// Center connector symbols, one for each of the three views: <see cref="S_CSYM"/><c>[0]</c>, <see cref="S_CSYM"/><c>[1]</c>, and <see cref="S_CSYM"/><c>[2]</c>
        /// </summary>
        public int[] S_CSYM;
        /// <summary>
        /// Colors of the center connector, one for each of the three views: <see cref="S_CCOL"/><c>[0]</c>, <see cref="S_CCOL"/><c>[1]</c>, and <see cref="S_CCOL"/><c>[2]</c>
        /// </summary>
        public int[] S_CCOL;
        /// <summary>
        /// Right connector symbols, one for each of the three views: <see cref="S_RSYM"/><c>[0]</c>, <see cref="S_RSYM"/><c>[1]</c>, and <see cref="S_RSYM"/><c>[2]</c>
        /// </summary>
        public int[] S_RSYM;
        /// <summary>
        /// Colors of the right connector, one for each of the three views: <see cref="S_RCOL"/><c>[0]</c>, <see cref="S_RCOL"/><c>[1]</c>, and <see cref="S_RCOL"/><c>[2]</c>
        /// </summary>
        public int[] S_RCOL;
        /// <summary>
        /// Setup duration
        /// </summary>
        public int? S_SETUP_E;
        /// <summary>
        /// Planned setup duration
        /// </summary>
        public int? S_SETUP_I;
        /// <summary>
        /// Total setup duration
        /// </summary>
        public int? S_SETUP_A;
        /// <summary>
        /// the duration of the activity
        /// </summary>
        public int? S_DU;
        /// <summary>
        /// Total tidy duration
        /// </summary>
        public int? S_TIDY_A;
        /// <summary>
        /// Planned tidy duration
        /// </summary>
        public int? S_TIDY_I;
        /// <summary>
        /// Tidy duration
        /// </summary>
        public int? S_TIDY_E;
        /// <summary>
        /// work pattern No.
        /// </summary>
        [Obsolete("use WorkPattern instead")]
        public int? S_WPN;
        /// <summary>
        /// the remaining duration of the activity
        /// </summary>
        public int? S_RDU;
        /// <summary>
        /// the consumed duration of the activity
        /// </summary>
        public int? S_CDU;
        /// <summary>
        /// the progress percent of the activity
        /// </summary>
        public int? S_PC;
        /// <summary>
        /// the complete quantity of the activity
        /// </summary>
        public double? S_CQTY;
        /// <summary>
        /// the quantity of the activity
        /// </summary>
        public double? S_QTY;
        public double? S_CAPACITYPerUNIT;
        public int S_NO_ANALYSE;
        public int S_LATEST;
        /// <summary>
        /// total float
        /// </summary>
        public int? S_TFLOAT;
        /// <summary>
        /// The text of the notes of the activity.
        /// </summary>
        /// <remarks>
        /// <para>The notes are stored in the respective members in this order: <see cref="S_NOTE"/><c>[0]</c>, <see cref="S_NOTE"/><c>[1]</c>, ..., and <see cref="S_NOTE"/><c>[19]</c> </para>
        /// </remarks>
        public string[] S_NOTE;
        public string? S_PRIVATE;
        /// <summary>
        /// Bit flags that mark fields of this class as read only.
        /// </summary>
        public ulong READONLY_FIELDS;
        public string? S_PRIVATE2;

        public string[] S_URL_DISPLAY_NAME;
        public string[] S_URL_URL;
        /// <summary>
        /// <para>Text alignment of the activity.</para>
        /// <para>0: Follow the general setting.</para>
        /// <para>1: Off (Do not display any text.)</para>
        /// <para>2: Left aligned.</para>
        /// <para>3: Centered.</para>
        /// <para>4: Right justified.</para>
        /// </summary>
        public int S_TEXT_ALIGN;

        /// <summary>
        /// Work pattern No.
        /// </summary>
        public int WorkPattern
        {
            get
            {
                // A null stored number reads as 0, so 0 and null look the same here.
                return S_WPN ?? 0;
            }
            set
            {
                S_WPN = value;
            }
        }

        /// <summary>
        /// The code of the activity.
        /// </summary>
        public string Code
        {
            get
            {
                return S_CODE?.ToString() ?? string.Empty;
            }
            set
            {
                // Null is stored as an empty code, not null, so the getter still returns an empty
                // string.
                S_CODE = value is null ? KzDataType.UPString.Empty : new KzDataType.UPString(value);
            }
        }
        /// <summary>
        /// The display name of the activity.
        /// </summary>
        public string Name
        {
            get
            {
                return S_DES ?? string.Empty;
            }
            set
            {
                S_DES = value;
            }
        }

        /// <summary>
        /// For Current(basis) start.
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                // DateTime's default value means unset, so a real date of 0001-01-01 00:00 cannot
                // be stored and reads back as null.
                if (S_ES[0] == default)
                {
                    return null;
                }
                else
                {
                    return S_ES[0];
                }
            }
            set
            {
                // Setting null stores the default value, which the getter then reports as null.
                S_ES[0] = value ?? default;
            }
        }

        /// <summary>
        /// For Current(basis) finish
        /// </summary>
        public DateTime? FinishDate
        {
            get
            {
                if (S_EF[0] == default)
                {
                    return null;
                }
                else
                {
                    return S_EF[0];
                }
            }
            set
            {
                S_EF[0] = value ?? default;
            }
        }

        /// <summary>
        /// Planned start.
        /// </summary>
        public DateTime? PlannedStartDate
        {
            get
            {
                if (S_ES[1] == default)
                {
                    return null;
                }
                else
                {
                    return S_ES[1];
                }
            }
            set
            {
                S_ES[1] = value ?? default;
            }
        }

        /// <summary>
        /// Planned finish.
        /// </summary>
        public DateTime? PlannedFinishDate
        {
            get
            {
                if (S_EF[1] == default)
                {
                    return null;
                }
                else
                {
                    return S_EF[1];
                }
            }
            set
            {
                S_EF[1] = value ?? default;
            }
        }

        /// <summary>
        /// For Current(basis) start and finish
        /// </summary>
        public DateTimeRange? Schedule
        {
            get
            {
                if (StartDate is DateTime startDate && FinishDate is DateTime finishDate)
                {
                    return new DateTimeRange(startDate, finishDate);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A null range clears both the start and the finish.
                StartDate = value?.Start;
                FinishDate = value?.End;
            }
        }

        /// <summary>
        /// Planned start and finish
        /// </summary>
        public DateTimeRange? PlannedSchedule
        {
            get
            {
                if (PlannedStartDate is DateTime startDate && PlannedFinishDate is DateTime finishDate)
                {
                    return new DateTimeRange(startDate, finishDate);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                PlannedStartDate = value?.Start;
                PlannedFinishDate = value?.End;
            }
        }

        /// <summary>
        /// The duration of the activity
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if (S_DU is int du)
                {
                    return TimeSpan.FromMinutes(du);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Durations are kept as whole minutes; the setter rounds to the nearest minute
                // (midpoints go to the even minute), e.g. 90.5 minutes becomes 90 and 91.5 becomes
                // 92, and the int cast overflows for spans beyond about 4,000 years.
                S_DU = value is TimeSpan ts ? (int)Math.Round(ts.TotalMinutes) : null;
            }
        }

        /// <summary>
        /// The total float of the activity.
        /// </summary>
        public TimeSpan? TotalFloat
        {
            get
            {
                if (S_TFLOAT is int tfloat)
                {
                    return TimeSpan.FromMinutes(tfloat);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                S_TFLOAT = value is TimeSpan ts ? (int)Math.Round(ts.TotalMinutes) : null;
            }
        }

        /// <summary>
        /// The progress percent of the activity.
        /// </summary>
        public int? ProgressPercent
        {
            get
            {
                return S_PC;
            }
            set
            {
                S_PC = value;
            }
        }

        /// <summary>
        /// The quantity of the activity.
        /// </summary>
        public double? Quantity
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

        /// <summary>
        /// The complete quantity of the activity.
        /// </summary>
        public double? CompletedQuantity
        {
            get
            {
                return S_CQTY;
            }
            set
            {
                S_CQTY = value;
            }
        }

        /// <summary>
        /// The remaining duration of the activity.
        /// </summary>
        public TimeSpan? RemainingDuration
        {
            get
            {
                if (S_RDU is int rdu)
                {
                    return TimeSpan.FromMinutes(rdu);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                S_RDU = value is TimeSpan ts ? (int)Math.Round(ts.TotalMinutes) : null;
            }
        }

        /// <summary>
        /// The consumed duration of the activity.
        /// </summary>
        public TimeSpan? ConsumedDuration
        {
            get
            {
                if (S_CDU is int cdu)
                {
                    return TimeSpan.FromMinutes(cdu);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                S_CDU = value is TimeSpan ts ? (int)Math.Round(ts.TotalMinutes) : null;
            }
        }

        /// <summary>
        /// Text alignment of the activity.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)S_TEXT_ALIGN;
            }
            set
            {
                S_TEXT_ALIGN = (int)value;
            }
        }

        /// <summary>
        /// Whether the activity is excluded from time analysis.
        /// </summary>
        public bool IsExcludedFromTimeAnalysis
        {
            get
            {
                return S_NO_ANALYSE != 0;
            }
            set
            {
                S_NO_ANALYSE = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Whether the activity is placed as late as possible.
        /// </summary>
        public bool PlaceAsLateAsPossible
        {
            get
            {
                return S_LATEST != 0;
            }
            set
            {
                S_LATEST = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Whether hide the activity.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return (S_STATUS & ARCS.ARCS_HIDE) != 0;
            }
            set
            {
                if (value)
                {
                    S_STATUS |= ARCS.ARCS_HIDE;
                }
                else
                {
                    S_STATUS &= ~ARCS.ARCS_HIDE;
                }
            }
        }

        /// <summary>
        /// Whether the activity behaves as a rollup switch.
        /// </summary>
        public bool IsRollupSwitch
        {
            get
            {
                return (S_STATUS & ARCS.ARCS_ROLLUP_SWITCH) != 0;
            }
            set
            {
                if (value)
                {
                    S_STATUS |= ARCS.ARCS_ROLLUP_SWITCH;
                }
                else
                {
                    S_STATUS &= ~ARCS.ARCS_ROLLUP_SWITCH;
                }
            }
        }

        /// <summary>
        /// Provides a collection of attributes for the activity's associated URLs.
        /// </summary>
        /// <value>A new instance of the <see cref="UrlList"/> class.</value>
        public UrlList RelatedUrls
        {
            get
            {
                // A new list built on this bar's arrays every time it is read; whether edits write
                // back depends on UrlList.
                return new UrlList(S_URL_DISPLAY_NAME, S_URL_URL);
            }
        }

        /// <summary>
        /// Provides a collection of attributes for the activity's associated notes.
        /// </summary>
        /// <value>A new instance of the <see cref="NoteList"/> class.</value>
        public NoteList Notes
        {
            get
            {
                return new NoteList(S_NOTE);
            }
        }

        /// <summary>
        /// The note at index 0.
        /// </summary>
        public string Note1
        {
            get
            {
                // The getter turns a null note into an empty string, but the setter stores what it
                // is given, including null.
                return S_NOTE[0] ?? string.Empty;
            }
            set
            {
                S_NOTE[0] = value;
            }
        }
        /// <summary>
        /// The note at index 1.
        /// </summary>
        public string Note2
        {
            get
            {
                return S_NOTE[1] ?? string.Empty;
            }
            set
            {
                S_NOTE[1] = value;
            }
        }
        /// <summary>
        /// The note at index 2.
        /// </summary>
        public string Note3
        {
            get
            {
                return S_NOTE[2] ?? string.Empty;
            }
            set
            {
                S_NOTE[2] = value;
            }
        }
        /// <summary>
        /// The note at index 3.
        /// </summary>
        public string Note4
        {
            get
            {
                return S_NOTE[3] ?? string.Empty;
            }
            set
            {
                S_NOTE[3] = value;
            }
        }
        /// <summary>
        /// The note at index 4.
        /// </summary>
        public string Note5
        {
            get
            {
                return S_NOTE[4] ?? string.Empty;
            }
            set
            {
                S_NOTE[4] = value;
            }
        }
        /// <summary>
        /// The note at index 5.
        /// </summary>
        public string Note6
        {
            get
            {
                return S_NOTE[5] ?? string.Empty;
            }
            set
            {
                S_NOTE[5] = value;
            }
        }
        /// <summary>
        /// The note at index 6.
        /// </summary>
        public string Note7
        {
            get
            {
                return S_NOTE[6] ?? string.Empty;
            }
            set
            {
                S_NOTE[6] = value;
            }
        }
        /// <summary>
        /// The note at index 7.
        /// </summary>
        public string Note8
        {
            get
            {
                return S_NOTE[7] ?? string.Empty;
            }
            set
            {
                S_NOTE[7] = value;
            }
        }
        /// <summary>
        /// The note at index 8.
        /// </summary>
        public string Note9
        {
            get
            {
                return S_NOTE[8] ?? string.Empty;
            }
            set
            {
                S_NOTE[8] = value;
            }
        }
        /// <summary>
        /// The note at index 9.
        /// </summary>
        public string Note10
        {
            get
            {
                return S_NOTE[9] ?? string.Empty;
            }
            set
            {
                S_NOTE[9] = value;
            }
        }
        /// <summary>
        /// The note at index 10.
        /// </summary>
        public string Note11
        {
            get
            {
                return S_NOTE[10] ?? string.Empty;
            }
            set
            {
                S_NOTE[10] = value;
            }
        }
        /// <summary>
        /// The note at index 11.
        /// </summary>
        public string Note12
        {
            get
            {
                return S_NOTE[11] ?? string.Empty;
            }
            set
            {
                S_NOTE[11] = value;
            }
        }
        /// <summary>
        /// The note at index 12.
        /// </summary>
        public string Note13
        {
            get
            {
                return S_NOTE[12] ?? string.Empty;
            }
            set
            {
                S_NOTE[12] = value;
            }
        }
        /// <summary>
        /// The note at index 13.
        /// </summary>
        public string Note14
        {
            get
            {
                return S_NOTE[13] ?? string.Empty;
            }
            set
            {
                S_NOTE[13] = value;
            }
        }
        /// <summary>
        /// The note at index 14.
        /// </summary>
        public string Note15
        {
            get
            {
                return S_NOTE[14] ?? string.Empty;
            }
            set
            {
                S_NOTE[14] = value;
            }
        }
        /// <summary>
        /// The note at index 15.
        /// </summary>
        public string Note16
        {
            get
            {
                return S_NOTE[15] ?? string.Empty;
            }
            set
            {
                S_NOTE[15] = value;
            }
        }
        /// <summary>
        /// The note at index 16.
        /// </summary>
        public string Note17
        {
            get
            {
                return S_NOTE[16] ?? string.Empty;
            }
            set
            {
                S_NOTE[16] = value;
            }
        }
        /// <summary>
        /// The note at index 17.
        /// </summary>
        public string Note18
        {
            get
            {
                return S_NOTE[17] ?? string.Empty;
            }
            set
            {
                S_NOTE[17] = value;
            }
        }
        /// <summary>
        /// The note at index 18.
        /// </summary>
        public string Note19
        {
            get
            {
                return S_NOTE[18] ?? string.Empty;
            }
            set
            {
                S_NOTE[18] = value;
            }
        }
        /// <summary>
        /// The note at index 19.
        /// </summary>
        public string Note20
        {
            get
            {
                return S_NOTE[19] ?? string.Empty;
            }
            set
            {
                S_NOTE[19] = value;
            }
        }

        /// <summary>
        /// Create a new instance of <see cref="ActivityBar"/> class.
        /// </summary>
        /// <param name="asMilestone"><c>true</c> if it is a milestone.</param>
        public ActivityBar(bool asMilestone = false)
        {
            // The lists and tree node array are created before SetDefaultValues, which leaves them
            // untouched; the array has 8 slots, indexed by tree id.
            m_arrayConstraints = new List<Constraint>();
            m_arrayResourceBars = new List<ResourceBar>();
            m_TreeNodes = new KzTreeNode[KZDocument.ViewCount];

            SetDefaultValues();
            if (asMilestone)
            {
                // The milestone flag is added after defaults are set so that the reset cannot
                // clear it.
                S_STATUS |= ARCS.ARCS_MILESTONE;
            }
        }

        /// <summary>
        /// Gets the resource bars of the activity.
        /// </summary>
        /// <value>An array of the instances of the <see cref="ResourceBar"/> class.</value>
        public List<ResourceBar> ResourceBars
        {
            get
            {
                return m_arrayResourceBars;
            }
        }
        private List<ResourceBar> m_arrayResourceBars;

        /// <summary>
        /// Create a new instance of <see cref="ResourceBar"/> class and insert it to the <see cref="ResourceBars"/>.
        /// </summary>
        /// <param name="nIndex">The insert index.</param>
        /// <returns>The instance of the <see cref="ResourceBar"/> class just inserted.</returns>
        public ResourceBar InsertResourceBar(int nIndex)
        {
            var newResourceBar = new ResourceBar(this);
            // Any out-of-range index, negative or at or beyond the count, appends at the end,
            // which is how the copy code adds rows with -1.
            if (nIndex < 0 || nIndex >= m_arrayResourceBars.Count)
            {
                m_arrayResourceBars.Add(newResourceBar);
            }
            else
            {
                m_arrayResourceBars.Insert(nIndex, newResourceBar);
            }
            return newResourceBar;
        }

        private KzTreeNode?[] m_TreeNodes;

        //以下、依存関係
        private List<Constraint> m_arrayConstraints;

        /// <summary>
        /// Gets the constraints of the activity.
        /// </summary>
        /// <value>An array of the instances of the <see cref="Constraint"/> class.</value>
        public List<Constraint> Constraints
        {
            get
            {
                return m_arrayConstraints;
            }
        }

        /// <summary>
        /// Detach all of the constraints of the activity.
        /// </summary>
        public void DetachAllConstraints()
        {
            // Always detaches the last entry; each Detach must remove that constraint from this
            // list, or the loop never ends.
            while (m_arrayConstraints.Count > 0)
            {
                m_arrayConstraints[m_arrayConstraints.Count - 1].Detach();
            }
        }
        #region 
        /// <summary>
        /// Whether the instance is activity bar or not.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        public override bool IsActivityBar
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets activity.
        /// </summary>
        /// <returns>Itself.</returns>
        public override ActivityBar? GetActivityBar()
        {
            return this;
        }

        /// <summary>
        /// Group bars may attach only to their home tree. Tree 0 takes only non-milestone
        /// activities without resources, the milestone tree only milestones, and every other tree
        /// but the sixth only non-milestones; the sixth takes no task bar (see GetTreeNode).
        /// </summary>
        public override bool CanAttachToTreeNode(TreeId treeId)
        {
            if (IsGroupBar)
            {
                return S_HOMETREEID == (int)treeId;
            }
            else if (treeId == TreeId.Resource)
            {
                return ResourceBars.Count == 0 && !IsMilestone;
            }
            else if (treeId == TreeId.Milestone)
            {
                return IsMilestone;
            }
            else
            {
                return !IsMilestone && treeId != TreeId.Tree6;
            }
        }

        /// <summary>
        /// Calls GetTreeNode for each tree id except Unknown purely for its side effect of clearing
        /// node links that break the placement rules.
        /// </summary>
        public void CorrectTreeNodeRelations()
        {
            foreach (TreeId id in Enum.GetValues(typeof(TreeId)))
            {
                if (id != TreeId.Unknown)
                {
                    GetTreeNode(id);
                }
            }
        }

        /// <summary>
        /// Reading a node also drops any stored link the current state forbids, so the result
        /// reflects changes made since the node was set, such as adding resources or changing the
        /// home tree.
        /// </summary>
        public override KzTreeNode? GetTreeNode(TreeId treeId)
        {
            if (IsGroupBar)
            {
                if (S_HOMETREEID != (int)treeId)
                {
                    // Every tree id cast to int is used as an index, so ids must stay within the 8
                    // slots.
                    m_TreeNodes[(int)treeId] = null;
                }
            }
            else if (treeId == TreeId.Resource)
            {
                if (ResourceBars.Count > 0)
                {
                    m_TreeNodes[(int)treeId] = null;
                }
            }
            else if (IsMilestone)
            {
                if(treeId != TreeId.Milestone)
                {
                    m_TreeNodes[(int)treeId] = null;
                }
            }
            else
            {
                // Activities can never be placed on the sixth level, so that slot is always
                // cleared and null is returned.
                if(treeId is TreeId.Tree6)
                {
                    m_TreeNodes[(int)treeId] = null; // 6階層目はアクティビティは配置できない
                    return m_TreeNodes[(int)treeId];
                }
                if (treeId == TreeId.Milestone)
                {
                    m_TreeNodes[(int)treeId] = null;
                }
            }
            return m_TreeNodes[(int)treeId];
        }

        public override void SetTreeNode(TreeId treeId, KzTreeNode? node)
        {
            // Tree 0 is checked before the group-bar rule, so a group bar with no resources can be
            // set there even when 0 is not its home tree, although GetTreeNode clears such a link.
            if (treeId == TreeId.Resource)
            {
                if (ResourceBars.Count > 0)
                {
                    throw new KZDataTypeException("SetTreeNode Failed. Activity cannot attach to a resource tree when it has some resources.");
                }
                m_TreeNodes[(int)treeId] = node;

            }
            else if (IsGroupBar)
            {
                if (S_HOMETREEID != (int)treeId)
                {
                    throw new KZDataTypeException("SetTreeNode Failed. The group bar cannot attach to the tree.");
                }
                m_TreeNodes[(int)treeId] = node;
            }
            else if (IsMilestone)
            {
                if (treeId == TreeId.Milestone)
                {
                    m_TreeNodes[(int)treeId] = node;
                }
                else
                {
                    throw new KZDataTypeException("SetTreeNode Failed. Milestone can attach only to milestone tree.");
                }
            }
            else
            {
                // A task bar is not blocked here from the milestone tree or the sixth level, but
                // GetTreeNode clears those links when it is next read.
                m_TreeNodes[(int)treeId] = node;
            }
        }

        /// <summary>
        /// The type of the activity.
        /// </summary>
        /// <returns>The type, <see cref="Network.ActivityType.Milestone"/> or <see cref="Network.ActivityType.TaskBar"/> or <see cref="Network.ActivityType.GroupBar"/></returns>
        public ActivityType ActivityType
        {
            get
            {
                // Milestone is checked before group bar, so a milestone with a home tree from 1 to
                // 7 still reports Milestone.
                if (IsMilestone)
                {
                    return ActivityType.Milestone;
                }
                else if (IsGroupBar)
                {
                    return ActivityType.GroupBar;
                }
                else
                {
                    return ActivityType.TaskBar;
                }
            }
        }

        /// <summary>
        /// Whether the instance is milestone or not.
        /// </summary>
        /// <returns><c>true</c> if it is milestone.</returns>
        public override bool IsMilestone
        {
            get
            {
                if ((S_STATUS & ARCS.ARCS_MILESTONE) != 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Whether the instance is group bar or not.
        /// </summary>
        /// <returns><c>true</c> if it is group bar.</returns>
        public override bool IsGroupBar
        {
            get
            {
                // Any home tree from 1 to 7 makes this a group bar; -1, 0 and values above 7 do
                // not.
                if (1 <= S_HOMETREEID && S_HOMETREEID <= 7)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Whether the instance is task bar or not.
        /// </summary>
        /// <returns><c>true</c> if it is task bar.</returns>
        public override bool IsTaskBar
        {
            get
            {
                return (IsMilestone == false) && (IsGroupBar == false);
            }
        }

        /// <summary>
        /// Gets the home tree id of the activity.
        /// </summary>
        public TreeId HomeTreeId
        {
            get
            {
                return (TreeId)S_HOMETREEID;
            }
        }

        /// <summary>
        /// Whether the activity is selected or not.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // Read-only here: selection, read-only and do-not-delete flags change only through
                // S_STATUS directly.
                return (S_STATUS & ARCS.ARCS_SELECTED) != 0;
            }
        }

        /// <summary>
        /// Whether the activity is read only or not.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return (S_STATUS & ARCS.ARCS_READONLY) != 0;
            }
        }

        /// <summary>
        /// Whether the activity was locked by optional function.
        /// </summary>
        public bool IsUndeletable
        {
            get
            {
                return (S_STATUS & ARCS.ARCS_DONTDELETE) != 0;
            }
        }

        /// <summary>
        /// Whether the activity can be removed or not.
        /// </summary>
        public bool IsDeletable
        {
            get
            {
                // Deletable only when neither the read-only nor the do-not-delete flag is set.
                return (S_STATUS & (ARCS.ARCS_READONLY | ARCS.ARCS_DONTDELETE)) == 0;
            }
        }
        #endregion

        /// <summary>
        /// Sets the default values.
        /// </summary>
        public void SetDefaultValues()
        {
            // Arrays are created here with fixed lengths: 3 per date and connector set, 20 notes
            // and 5 URLs; the copy loops and the column mappings rely on these sizes.
            S_STORED_OBJID = new KzDataType.UPString();
            // Clearing the status also drops the milestone bit, so the constructor sets that bit
            // only after this call.
            S_STATUS = default;
            // A home tree of -1 lies outside 1 to 7, so a new activity is never a group bar until
            // a home tree is set.
            S_HOMETREEID = (int)TreeId.Unknown;
            S_CODE = new KzDataType.UPString();
            S_DES = null;
            S_ES = new DateTime[3];
            S_EF = new DateTime[3];
            S_LSYM = new int[3];
            S_LCOL = new int[3];
            S_CSYM = new int[3];
            S_CCOL = new int[3];
            S_RSYM = new int[3];
            S_RCOL = new int[3];
            S_SETUP_E = null;
            S_SETUP_I = null;
            S_SETUP_A = null;
            S_DU = null;
            S_TIDY_A = null;
            S_TIDY_I = null;
            S_TIDY_E = null;
            // The work pattern number starts at 0, not null, unlike the other numeric fields.
            S_WPN = 0;
            S_RDU = null;
            S_CDU = null;
            S_PC = null;
            S_CQTY = null;
            S_QTY = null;
            S_CAPACITYPerUNIT = null;
            S_NO_ANALYSE = 0;
            S_LATEST = 0;
            S_TFLOAT = null;
            S_NOTE = new string[20];
            S_PRIVATE = null;
            READONLY_FIELDS = 0;
            S_PRIVATE2 = null;
            S_URL_DISPLAY_NAME = new string[5];
            S_URL_URL = new string[5];
            S_TEXT_ALIGN = 0;
        }

        /// <summary>
        /// Set values of the fields of this instance to the row of the activity table in the database.
        /// </summary>
        /// <param name="row">The row of the activity table in the database.</param>
        public void ConvertTo(DataRow row)
        {
            // Each column name must exist in the row's table; array slots map to 1-based column
            // suffixes, e.g. S_ES[0] to S_ES1.
            KzDataType.KZConvert.ToDB(row, "S_STORED_OBJID", S_STORED_OBJID);
            KzDataType.KZConvert.ToDB(row, "S_STATUS", S_STATUS);
            KzDataType.KZConvert.ToDB(row, "S_HOMETREEID", S_HOMETREEID);
            KzDataType.KZConvert.ToDB(row, "S_CODE", S_CODE);
            KzDataType.KZConvert.ToDB(row, "S_DES", S_DES);
            // An unset date is stored as DateTime's default value, which the date properties read
            // back as null.
            KzDataType.KZConvert.ToDB(row, "S_ES1", S_ES[0]);
            KzDataType.KZConvert.ToDB(row, "S_EF1", S_EF[0]);
            KzDataType.KZConvert.ToDB(row, "S_ES2", S_ES[1]);
            KzDataType.KZConvert.ToDB(row, "S_EF2", S_EF[1]);
            KzDataType.KZConvert.ToDB(row, "S_ES3", S_ES[2]);
            KzDataType.KZConvert.ToDB(row, "S_EF3", S_EF[2]);
            KzDataType.KZConvert.ToDB(row, "S_LSYM1", S_LSYM[0]);
            KzDataType.KZConvert.ToDB(row, "S_LCOL1", S_LCOL[0]);
            KzDataType.KZConvert.ToDB(row, "S_CSYM1", S_CSYM[0]);
            KzDataType.KZConvert.ToDB(row, "S_CCOL1", S_CCOL[0]);
            KzDataType.KZConvert.ToDB(row, "S_RSYM1", S_RSYM[0]);
            KzDataType.KZConvert.ToDB(row, "S_RCOL1", S_RCOL[0]);
            KzDataType.KZConvert.ToDB(row, "S_LSYM2", S_LSYM[1]);
            KzDataType.KZConvert.ToDB(row, "S_LCOL2", S_LCOL[1]);
            KzDataType.KZConvert.ToDB(row, "S_CSYM2", S_CSYM[1]);
            KzDataType.KZConvert.ToDB(row, "S_CCOL2", S_CCOL[1]);
            KzDataType.KZConvert.ToDB(row, "S_RSYM2", S_RSYM[1]);
            KzDataType.KZConvert.ToDB(row, "S_RCOL2", S_RCOL[1]);
            KzDataType.KZConvert.ToDB(row, "S_LSYM3", S_LSYM[2]);
            KzDataType.KZConvert.ToDB(row, "S_LCOL3", S_LCOL[2]);
            KzDataType.KZConvert.ToDB(row, "S_CSYM3", S_CSYM[2]);
            KzDataType.KZConvert.ToDB(row, "S_CCOL3", S_CCOL[2]);
            KzDataType.KZConvert.ToDB(row, "S_RSYM3", S_RSYM[2]);
            KzDataType.KZConvert.ToDB(row, "S_RCOL3", S_RCOL[2]);
            KzDataType.KZConvert.ToDB(row, "S_SETUP_E", S_SETUP_E);
            KzDataType.KZConvert.ToDB(row, "S_SETUP_I", S_SETUP_I);
            KzDataType.KZConvert.ToDB(row, "S_SETUP_A", S_SETUP_A);
            KzDataType.KZConvert.ToDB(row, "S_DU", S_DU);
            KzDataType.KZConvert.ToDB(row, "S_TIDY_A", S_TIDY_A);
            KzDataType.KZConvert.ToDB(row, "S_TIDY_I", S_TIDY_I);
            KzDataType.KZConvert.ToDB(row, "S_TIDY_E", S_TIDY_E);
            KzDataType.KZConvert.ToDB(row, "S_WPN", S_WPN);
            KzDataType.KZConvert.ToDB(row, "S_RDU", S_RDU);
            KzDataType.KZConvert.ToDB(row, "S_CDU", S_CDU);
            KzDataType.KZConvert.ToDB(row, "S_PC", S_PC);
            KzDataType.KZConvert.ToDB(row, "S_CQTY", S_CQTY);
            KzDataType.KZConvert.ToDB(row, "S_QTY", S_QTY);
            KzDataType.KZConvert.ToDB(row, "S_CAPACITYPerUNIT", S_CAPACITYPerUNIT);
            KzDataType.KZConvert.ToDB(row, "S_NO_ANALYSE", S_NO_ANALYSE);
            KzDataType.KZConvert.ToDB(row, "S_LATEST", S_LATEST);
            KzDataType.KZConvert.ToDB(row, "S_TFLOAT", S_TFLOAT);
            KzDataType.KZConvert.ToDB(row, "S_NOTE1", S_NOTE[0]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE2", S_NOTE[1]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE3", S_NOTE[2]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE4", S_NOTE[3]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE5", S_NOTE[4]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE6", S_NOTE[5]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE7", S_NOTE[6]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE8", S_NOTE[7]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE9", S_NOTE[8]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE10", S_NOTE[9]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE11", S_NOTE[10]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE12", S_NOTE[11]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE13", S_NOTE[12]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE14", S_NOTE[13]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE15", S_NOTE[14]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE16", S_NOTE[15]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE17", S_NOTE[16]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE18", S_NOTE[17]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE19", S_NOTE[18]);
            KzDataType.KZConvert.ToDB(row, "S_NOTE20", S_NOTE[19]);
            KzDataType.KZConvert.ToDB(row, "S_PRIVATE", S_PRIVATE);
            // The read-only field bits are written as a 64-bit unsigned value.
            KzDataType.KZConvert.ToDB(row, "READONLY_FIELDS", READONLY_FIELDS);
            KzDataType.KZConvert.ToDB(row, "S_PRIVATE2", S_PRIVATE2);
            KzDataType.KZConvert.ToDB(row, "S_URL_DISPLAY_NAME1", S_URL_DISPLAY_NAME[0]);
            KzDataType.KZConvert.ToDB(row, "S_URL_URL1", S_URL_URL[0]);
            KzDataType.KZConvert.ToDB(row, "S_URL_DISPLAY_NAME2", S_URL_DISPLAY_NAME[1]);
            KzDataType.KZConvert.ToDB(row, "S_URL_URL2", S_URL_URL[1]);
            KzDataType.KZConvert.ToDB(row, "S_URL_DISPLAY_NAME3", S_URL_DISPLAY_NAME[2]);
            KzDataType.KZConvert.ToDB(row, "S_URL_URL3", S_URL_URL[2]);
            KzDataType.KZConvert.ToDB(row, "S_URL_DISPLAY_NAME4", S_URL_DISPLAY_NAME[3]);
            KzDataType.KZConvert.ToDB(row, "S_URL_URL4", S_URL_URL[3]);
            KzDataType.KZConvert.ToDB(row, "S_URL_DISPLAY_NAME5", S_URL_DISPLAY_NAME[4]);
            KzDataType.KZConvert.ToDB(row, "S_URL_URL5", S_URL_URL[4]);
            KzDataType.KZConvert.ToDB(row, "S_TEXT_ALIGN", S_TEXT_ALIGN);
        }

        /// <summary>
        /// Gets a string format of the value associated with the specified field of the <see cref="ActivityBar"/> class.
        /// </summary>
        /// <param name="field">The value.</param>
        /// <returns>A string format of the value.</returns>
        private string _GetFieldString(object? field)
        {
            // Non-date callers reach this overload; the date flags given here take effect only if
            // a DateTime is passed.
            return _GetFieldString(field, false, false, true, false);
        }
        private string _GetFieldString(object? field, bool bTypeOfDateTimeJapanese, bool bIncludeHourMinutes, bool bUse2400, bool bIncludeDayOfWeek)
        {
            if (field is null)
            {
                return "";
            }
            // An exact type check: only a boxed DateTime takes the date path, and every other
            // value uses its own ToString.
            if (field.GetType() == typeof(DateTime))
            {
                if (bTypeOfDateTimeJapanese)
                {
                    // Only the short weekday names are replaced, so "(ddd)" prints a single kanji,
                    // and the digits come from the fixed pattern.
                    System.Globalization.DateTimeFormatInfo dateTimeFormatInfo = new System.Globalization.DateTimeFormatInfo();
                    string[] szJapaneseShortWeekNames = { "日", "月", "火", "水", "木", "金", "土" };
                    dateTimeFormatInfo.AbbreviatedDayNames = szJapaneseShortWeekNames;
                    // A time of exactly 00:00 is shown as 24:00 of the day before, e.g. 2024/03/06
                    // 00:00 becomes "2024/03/05 24:00", so an end at midnight stays on the working
                    // day it closes.
                    if (bUse2400 && ((DateTime)field).Hour == 0 && ((DateTime)field).Minute == 0 && ((DateTime)field).Date > DateTime.MinValue)
                    {
                        // A default (unset) date has no day before it, so it keeps the 00:00
                        // form.
                        var modifiedField = ((DateTime)field).Subtract(TimeSpan.FromDays(1));
                        if (bIncludeHourMinutes)
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return modifiedField.ToString("yyyy/MM/dd(ddd) 24:00", dateTimeFormatInfo);
                            }
                            else
                            {
                                return modifiedField.ToString("yyyy/MM/dd 24:00", dateTimeFormatInfo);
                            }
                        }
                        else
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return modifiedField.ToString("yyyy/MM/dd(ddd)", dateTimeFormatInfo);
                            }
                            else
                            {
                                return modifiedField.ToString("yyyy/MM/dd", dateTimeFormatInfo);
                            }
                        }
                    }
                    else
                    {
                        if (bIncludeHourMinutes)
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return ((DateTime)field).ToString("yyyy/MM/dd(ddd) HH:mm", dateTimeFormatInfo);
                            }
                            else
                            {
                                return ((DateTime)field).ToString("yyyy/MM/dd HH:mm", dateTimeFormatInfo);
                            }
                        }
                        else
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return ((DateTime)field).ToString("yyyy/MM/dd(ddd)", dateTimeFormatInfo);
                            }
                            else
                            {
                                return ((DateTime)field).ToString("yyyy/MM/dd", dateTimeFormatInfo);
                            }
                        }
                    }
                }
                else
                {
                    // Same 24:00 rule with invariant English month names, e.g. 06-Mar-2024 00:00
                    // becomes "05-Mar-2024 24:00".
                    if (bUse2400 && ((DateTime)field).Hour == 0 && ((DateTime)field).Minute == 0 && ((DateTime)field).Date > DateTime.MinValue)
                    {
                        var modifiedField = ((DateTime)field).Subtract(TimeSpan.FromDays(1));
                        if (bIncludeHourMinutes)
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return modifiedField.ToString("dd-MMM-yyyy(ddd) 24:00", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                return modifiedField.ToString("dd-MMM-yyyy 24:00", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                        }
                        else
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return modifiedField.ToString("dd-MMM-yyyy(ddd)", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                return modifiedField.ToString("dd-MMM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                        }
                    }
                    else
                  {
                        if (bIncludeHourMinutes)
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return ((DateTime)field).ToString("dd-MMM-yyyy(ddd) HH:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                return ((DateTime)field).ToString("dd-MMM-yyyy HH:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                        }
                        else
                        {
                            if (bIncludeDayOfWeek)
                            {
                                return ((DateTime)field).ToString("dd-MMM-yyyy(ddd)", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else
                            {
                                return ((DateTime)field).ToString("dd-MMM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                        }
                    }
                }
            }
            else
            {
                // Numbers and flags use their own ToString, so a status prints as its flag names
                // or number and not as bits.
                return field.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets a string format of the value associated with the specified field of the <see cref="ActivityBar"/> class.
        /// </summary>
        /// <param name="szFieldName">The name of the field.</param>
        /// <returns>A string format of the value.</returns>
        public string GetFieldString(string szFieldName)
        {
            // The default form uses the invariant format with hours and minutes, no day of week
            // and no 24:00, e.g. "05-Mar-2024 08:00".
            return GetFieldString(szFieldName, false, true, false, false);
        }
        /// <summary>
        /// Gets a string format of the value associated with the specified field of the <see cref="ActivityBar"/> class.
        /// </summary>
        /// <param name="szFieldName">The name of the field.</param>
        /// <param name="bTypeOfDateTimeJapanese">True if the Date Time format is the Japanese.</param>
        /// <param name="bIncludeHourMinutes">True if include hour and minutes in the output.</param>
        /// <param name="bUse2400">True if include 24:00 in the output.</param>
        /// <param name="bIncludeDayOfWeek">True if include day of week in the output.</param>
        /// <returns>A string format of the value.</returns>
        public string GetFieldString(string szFieldName, bool bTypeOfDateTimeJapanese, bool bIncludeHourMinutes, bool bUse2400, bool bIncludeDayOfWeek)
        {
            // A date without hours and minutes is always shown in the 24:00 style, so a midnight
            // finish displays as the previous day.
            if (bIncludeHourMinutes == false)
            {
                bUse2400 = true;
            }

            if (szFieldName == "S_STORED_OBJID")
            {
                return _GetFieldString(S_STORED_OBJID);
            }
            else if (szFieldName == "S_STATUS")
            {
                return _GetFieldString(S_STATUS);
            }
            else if (szFieldName == "S_HOMETREEID")
            {
                return _GetFieldString(S_HOMETREEID);
            }
            else if (szFieldName == "S_CODE")
            {
                return _GetFieldString(S_CODE);
            }
            else if (szFieldName == "S_DES")
            {
                return _GetFieldString(S_DES);
            }
            else if (szFieldName == "S_ES1")
            {
                // Start dates are never given the 24:00 treatment, so a midnight start keeps its
                // own calendar day; only finish dates use bUse2400.
                return _GetFieldString(S_ES[0], bTypeOfDateTimeJapanese, bIncludeHourMinutes, false, bIncludeDayOfWeek);
            }
            else if (szFieldName == "S_EF1")
            {
                return _GetFieldString(S_EF[0], bTypeOfDateTimeJapanese, bIncludeHourMinutes, bUse2400, bIncludeDayOfWeek);
            }
            else if (szFieldName == "S_ES2")
            {
                return _GetFieldString(S_ES[1], bTypeOfDateTimeJapanese, bIncludeHourMinutes, false, bIncludeDayOfWeek);
            }
            else if (szFieldName == "S_EF2")
            {
                return _GetFieldString(S_EF[1], bTypeOfDateTimeJapanese, bIncludeHourMinutes, bUse2400, bIncludeDayOfWeek);
            }
            else if (szFieldName == "S_ES3")
            {
                return _GetFieldString(S_ES[2], bTypeOfDateTimeJapanese, bIncludeHourMinutes, false, bIncludeDayOfWeek);
            }
            else if (szFieldName == "S_EF3")
            {
                return _GetFieldString(S_EF[2], bTypeOfDateTimeJapanese, bIncludeHourMinutes, bUse2400, bIncludeDayOfWeek);
            }
            else if (szFieldName == "S_LSYM1")
            {
                return _GetFieldString(S_LSYM[0]);
            }
            else if (szFieldName == "S_LCOL1")
            {
                return _GetFieldString(S_LCOL[0]);
            }
            else if (szFieldName == "S_CSYM1")
            {
                return _GetFieldString(S_CSYM[0]);
            }
            else if (szFieldName == "S_CCOL1")
            {
                return _GetFieldString(S_CCOL[0]);
            }
            else if (szFieldName == "S_RSYM1")
            {
                return _GetFieldString(S_RSYM[0]);
            }
            else if (szFieldName == "S_RCOL1")
            {
                return _GetFieldString(S_RCOL[0]);
            }
            else if (szFieldName == "S_LSYM2")
            {
                return _GetFieldString(S_LSYM[1]);
            }
            else if (szFieldName == "S_LCOL2")
            {
                return _GetFieldString(S_LCOL[1]);
            }
            else if (szFieldName == "S_CSYM2")
            {
                return _GetFieldString(S_CSYM[1]);
            }
            else if (szFieldName == "S_CCOL2")
            {
                return _GetFieldString(S_CCOL[1]);
            }
            else if (szFieldName == "S_RSYM2")
            {
                return _GetFieldString(S_RSYM[1]);
            }
            else if (szFieldName == "S_RCOL2")
            {
                return _GetFieldString(S_RCOL[1]);
            }
            else if (szFieldName == "S_LSYM3")
            {
                return _GetFieldString(S_LSYM[2]);
            }
            else if (szFieldName == "S_LCOL3")
            {
                return _GetFieldString(S_LCOL[2]);
            }
            else if (szFieldName == "S_CSYM3")
            {
                return _GetFieldString(S_CSYM[2]);
            }
            else if (szFieldName == "S_CCOL3")
            {
                return _GetFieldString(S_CCOL[2]);
            }
            else if (szFieldName == "S_RSYM3")
            {
                return _GetFieldString(S_RSYM[2]);
            }
            else if (szFieldName == "S_RCOL3")
            {
                return _GetFieldString(S_RCOL[2]);
            }
            else if (szFieldName == "S_SETUP_E")
            {
                return _GetFieldString(S_SETUP_E);
            }
            else if (szFieldName == "S_SETUP_I")
            {
                return _GetFieldString(S_SETUP_I);
            }
            else if (szFieldName == "S_SETUP_A")
            {
                return _GetFieldString(S_SETUP_A);
            }
            else if (szFieldName == "S_DU")
            {
                return _GetFieldString(S_DU);
            }
            else if (szFieldName == "S_TIDY_A")
            {
                return _GetFieldString(S_TIDY_A);
            }
            else if (szFieldName == "S_TIDY_I")
            {
                return _GetFieldString(S_TIDY_I);
            }
            else if (szFieldName == "S_TIDY_E")
            {
                return _GetFieldString(S_TIDY_E);
            }
            else if (szFieldName == "S_WPN")
            {
                return _GetFieldString(S_WPN);
            }
            else if (szFieldName == "S_RDU")
            {
                return _GetFieldString(S_RDU);
            }
            else if (szFieldName == "S_CDU")
            {
                return _GetFieldString(S_CDU);
            }
            else if (szFieldName == "S_PC")
            {
                return _GetFieldString(S_PC);
            }
            else if (szFieldName == "S_CQTY")
            {
                return _GetFieldString(S_CQTY);
            }
            else if (szFieldName == "S_QTY")
            {
                return _GetFieldString(S_QTY);
            }
            else if (szFieldName == "S_CAPACITYPerUNIT")
            {
                return _GetFieldString(S_CAPACITYPerUNIT);
            }
            else if (szFieldName == "S_NO_ANALYSE")
            {
                return _GetFieldString(S_NO_ANALYSE);
            }
            else if (szFieldName == "S_LATEST")
            {
                return _GetFieldString(S_LATEST);
            }
            else if (szFieldName == "S_TFLOAT")
            {
                return _GetFieldString(S_TFLOAT);
            }
            else if (szFieldName == "S_NOTE1")
            {
                return _GetFieldString(S_NOTE[0]);
            }
            else if (szFieldName == "S_NOTE2")
            {
                return _GetFieldString(S_NOTE[1]);
            }
            else if (szFieldName == "S_NOTE3")
            {
                return _GetFieldString(S_NOTE[2]);
            }
            else if (szFieldName == "S_NOTE4")
            {
                return _GetFieldString(S_NOTE[3]);
            }
            else if (szFieldName == "S_NOTE5")
            {
                return _GetFieldString(S_NOTE[4]);
            }
            else if (szFieldName == "S_NOTE6")
            {
                return _GetFieldString(S_NOTE[5]);
            }
            else if (szFieldName == "S_NOTE7")
            {
                return _GetFieldString(S_NOTE[6]);
            }
            else if (szFieldName == "S_NOTE8")
            {
                return _GetFieldString(S_NOTE[7]);
            }
            else if (szFieldName == "S_NOTE9")
            {
                return _GetFieldString(S_NOTE[8]);
            }
            else if (szFieldName == "S_NOTE10")
            {
                return _GetFieldString(S_NOTE[9]);
            }
            else if (szFieldName == "S_NOTE11")
            {
                return _GetFieldString(S_NOTE[10]);
            }
            else if (szFieldName == "S_NOTE12")
            {
                return _GetFieldString(S_NOTE[11]);
            }
            else if (szFieldName == "S_NOTE13")
            {
                return _GetFieldString(S_NOTE[12]);
            }
            else if (szFieldName == "S_NOTE14")
            {
                return _GetFieldString(S_NOTE[13]);
            }
            else if (szFieldName == "S_NOTE15")
            {
                return _GetFieldString(S_NOTE[14]);
            }
            else if (szFieldName == "S_NOTE16")
            {
                return _GetFieldString(S_NOTE[15]);
            }
            else if (szFieldName == "S_NOTE17")
            {
                return _GetFieldString(S_NOTE[16]);
            }
            else if (szFieldName == "S_NOTE18")
            {
                return _GetFieldString(S_NOTE[17]);
            }
            else if (szFieldName == "S_NOTE19")
            {
                return _GetFieldString(S_NOTE[18]);
            }
            else if (szFieldName == "S_NOTE20")
            {
                return _GetFieldString(S_NOTE[19]);
            }
            else if (szFieldName == "S_PRIVATE")
            {
                return _GetFieldString(S_PRIVATE);
            }
            else if (szFieldName == "READONLY_FIELDS")
            {
                return _GetFieldString(READONLY_FIELDS);
            }
            else if (szFieldName == "S_PRIVATE2")
            {
                return _GetFieldString(S_PRIVATE2);
            }
            else if (szFieldName == "S_URL_DISPLAY_NAME1")
            {
                return _GetFieldString(S_URL_DISPLAY_NAME[0]);
            }
            else if (szFieldName == "S_URL_URL1")
            {
                return _GetFieldString(S_URL_URL[0]);
            }
            else if (szFieldName == "S_URL_DISPLAY_NAME2")
            {
                return _GetFieldString(S_URL_DISPLAY_NAME[1]);
            }
            else if (szFieldName == "S_URL_URL2")
            {
                return _GetFieldString(S_URL_URL[1]);
            }
            else if (szFieldName == "S_URL_DISPLAY_NAME3")
            {
                return _GetFieldString(S_URL_DISPLAY_NAME[2]);
            }
            else if (szFieldName == "S_URL_URL3")
            {
                return _GetFieldString(S_URL_URL[2]);
            }
            else if (szFieldName == "S_URL_DISPLAY_NAME4")
            {
                return _GetFieldString(S_URL_DISPLAY_NAME[3]);
            }
            else if (szFieldName == "S_URL_URL4")
            {
                return _GetFieldString(S_URL_URL[3]);
            }
            else if (szFieldName == "S_URL_DISPLAY_NAME5")
            {
                return _GetFieldString(S_URL_DISPLAY_NAME[4]);
            }
            else if (szFieldName == "S_URL_URL5")
            {
                return _GetFieldString(S_URL_URL[4]);
            }
            else if (szFieldName == "S_TEXT_ALIGN")
            {
                return _GetFieldString(S_TEXT_ALIGN);
            }
            else
            {
                // An unknown field name yields an empty string instead of an error, the same
                // result as a null field.
                return "";
            }
        }
        /// <summary>
        /// Set values of the fields of this instance from the row of the activity table in the database.
        /// </summary>
        /// <param name="row">The row of the activity table in the database.</param>
        /// <param name="mapOBJIDToActivityBar">A collection of the pairs of object id and the instance of <see cref="ActivityBar"/> class</param>
        /// <param name="mapOBJIDToResourceBar">A collection of the pairs of object id and the instance of <see cref="ResourceBar"/> class</param>
        /// <returns>true if success</returns>
        public bool ConvertFrom(DataRow row, IDictionary<KzDataType.UPString, ActivityBar> mapOBJIDToActivityBar, IDictionary<KzDataType.UPString, ResourceBar> mapOBJIDToResourceBar)
        {
            // The stored object id is read first so that a row without one is rejected before any
            // other field of this instance is overwritten.
            KzDataType.KZConvert.To(out S_STORED_OBJID, row["S_STORED_OBJID"]);

            if (S_STORED_OBJID == null || S_STORED_OBJID.Length == 0)
            {
                return false;
            }

            // The status is read as an unsigned 32-bit value and reinterpreted as int before the
            // cast to the flag type, so a stored value with the top bit set keeps its bit pattern.
            S_STATUS = (ARCS)(int)KzDataType.KZConvert.To<uint>(row["S_STATUS"]);
            KzDataType.KZConvert.To(out S_HOMETREEID, row["S_HOMETREEID"]);
            KzDataType.KZConvert.To(out S_CODE, row["S_CODE"]);
            KzDataType.KZConvert.To(out S_DES, row["S_DES"]);
            KzDataType.KZConvert.To(out S_ES[0], row["S_ES1"]);
            KzDataType.KZConvert.To(out S_EF[0], row["S_EF1"]);
            KzDataType.KZConvert.To(out S_ES[1], row["S_ES2"]);
            KzDataType.KZConvert.To(out S_EF[1], row["S_EF2"]);
            KzDataType.KZConvert.To(out S_ES[2], row["S_ES3"]);
            KzDataType.KZConvert.To(out S_EF[2], row["S_EF3"]);
            KzDataType.KZConvert.To(out S_LSYM[0], row["S_LSYM1"]);
            KzDataType.KZConvert.To(out S_LCOL[0], row["S_LCOL1"]);
            KzDataType.KZConvert.To(out S_CSYM[0], row["S_CSYM1"]);
            KzDataType.KZConvert.To(out S_CCOL[0], row["S_CCOL1"]);
            KzDataType.KZConvert.To(out S_RSYM[0], row["S_RSYM1"]);
            KzDataType.KZConvert.To(out S_RCOL[0], row["S_RCOL1"]);
            KzDataType.KZConvert.To(out S_LSYM[1], row["S_LSYM2"]);
            KzDataType.KZConvert.To(out S_LCOL[1], row["S_LCOL2"]);
            KzDataType.KZConvert.To(out S_CSYM[1], row["S_CSYM2"]);
            KzDataType.KZConvert.To(out S_CCOL[1], row["S_CCOL2"]);
            KzDataType.KZConvert.To(out S_RSYM[1], row["S_RSYM2"]);
            KzDataType.KZConvert.To(out S_RCOL[1], row["S_RCOL2"]);
            KzDataType.KZConvert.To(out S_LSYM[2], row["S_LSYM3"]);
            KzDataType.KZConvert.To(out S_LCOL[2], row["S_LCOL3"]);
            KzDataType.KZConvert.To(out S_CSYM[2], row["S_CSYM3"]);
            KzDataType.KZConvert.To(out S_CCOL[2], row["S_CCOL3"]);
            KzDataType.KZConvert.To(out S_RSYM[2], row["S_RSYM3"]);
            KzDataType.KZConvert.To(out S_RCOL[2], row["S_RCOL3"]);
            S_SETUP_E = KzDataType.KZConvert.ToNullable<int>(row["S_SETUP_E"]);
            S_SETUP_I = KzDataType.KZConvert.ToNullable<int>(row["S_SETUP_I"]);
            S_SETUP_A = KzDataType.KZConvert.ToNullable<int>(row["S_SETUP_A"]);
            S_DU = KzDataType.KZConvert.ToNullable<int>(row["S_DU"]);
            S_TIDY_A = KzDataType.KZConvert.ToNullable<int>(row["S_TIDY_A"]);
            S_TIDY_I = KzDataType.KZConvert.ToNullable<int>(row["S_TIDY_I"]);
            S_TIDY_E = KzDataType.KZConvert.ToNullable<int>(row["S_TIDY_E"]);
            // Read as nullable, so a null column leaves the work pattern number null; WorkPattern
            // still reports 0 for it.
            S_WPN = KzDataType.KZConvert.ToNullable<int>(row["S_WPN"]);
            S_RDU = KzDataType.KZConvert.ToNullable<int>(row["S_RDU"]);
            S_CDU = KzDataType.KZConvert.ToNullable<int>(row["S_CDU"]);
            S_PC = KzDataType.KZConvert.ToNullable<int>(row["S_PC"]);
            S_CQTY = KzDataType.KZConvert.ToNullable<double>(row["S_CQTY"]);
            S_QTY = KzDataType.KZConvert.ToNullable<double>(row["S_QTY"]);
            S_CAPACITYPerUNIT = KzDataType.KZConvert.ToNullable<double>(row["S_CAPACITYPerUNIT"]);
            KzDataType.KZConvert.To(out S_NO_ANALYSE, row["S_NO_ANALYSE"]);
            KzDataType.KZConvert.To(out S_LATEST, row["S_LATEST"]);
            S_TFLOAT = KzDataType.KZConvert.ToNullable<int>(row["S_TFLOAT"]);
            KzDataType.KZConvert.To(out S_NOTE[0], row["S_NOTE1"]);
            KzDataType.KZConvert.To(out S_NOTE[1], row["S_NOTE2"]);
            KzDataType.KZConvert.To(out S_NOTE[2], row["S_NOTE3"]);
            KzDataType.KZConvert.To(out S_NOTE[3], row["S_NOTE4"]);
            KzDataType.KZConvert.To(out S_NOTE[4], row["S_NOTE5"]);
            KzDataType.KZConvert.To(out S_NOTE[5], row["S_NOTE6"]);
            KzDataType.KZConvert.To(out S_NOTE[6], row["S_NOTE7"]);
            KzDataType.KZConvert.To(out S_NOTE[7], row["S_NOTE8"]);
            KzDataType.KZConvert.To(out S_NOTE[8], row["S_NOTE9"]);
            KzDataType.KZConvert.To(out S_NOTE[9], row["S_NOTE10"]);
            KzDataType.KZConvert.To(out S_NOTE[10], row["S_NOTE11"]);
            KzDataType.KZConvert.To(out S_NOTE[11], row["S_NOTE12"]);
            KzDataType.KZConvert.To(out S_NOTE[12], row["S_NOTE13"]);
            KzDataType.KZConvert.To(out S_NOTE[13], row["S_NOTE14"]);
            KzDataType.KZConvert.To(out S_NOTE[14], row["S_NOTE15"]);
            KzDataType.KZConvert.To(out S_NOTE[15], row["S_NOTE16"]);
            KzDataType.KZConvert.To(out S_NOTE[16], row["S_NOTE17"]);
            KzDataType.KZConvert.To(out S_NOTE[17], row["S_NOTE18"]);
            KzDataType.KZConvert.To(out S_NOTE[18], row["S_NOTE19"]);
            KzDataType.KZConvert.To(out S_NOTE[19], row["S_NOTE20"]);
            KzDataType.KZConvert.To(out S_PRIVATE, row["S_PRIVATE"]);
            KzDataType.KZConvert.To(out READONLY_FIELDS, row["READONLY_FIELDS"]);
            KzDataType.KZConvert.To(out S_PRIVATE2, row["S_PRIVATE2"]);
            KzDataType.KZConvert.To(out S_URL_DISPLAY_NAME[0], row["S_URL_DISPLAY_NAME1"]);
            KzDataType.KZConvert.To(out S_URL_URL[0], row["S_URL_URL1"]);
            KzDataType.KZConvert.To(out S_URL_DISPLAY_NAME[1], row["S_URL_DISPLAY_NAME2"]);
            KzDataType.KZConvert.To(out S_URL_URL[1], row["S_URL_URL2"]);
            KzDataType.KZConvert.To(out S_URL_DISPLAY_NAME[2], row["S_URL_DISPLAY_NAME3"]);
            KzDataType.KZConvert.To(out S_URL_URL[2], row["S_URL_URL3"]);
            KzDataType.KZConvert.To(out S_URL_DISPLAY_NAME[3], row["S_URL_DISPLAY_NAME4"]);
            KzDataType.KZConvert.To(out S_URL_URL[3], row["S_URL_URL4"]);
            KzDataType.KZConvert.To(out S_URL_DISPLAY_NAME[4], row["S_URL_DISPLAY_NAME5"]);
            KzDataType.KZConvert.To(out S_URL_URL[4], row["S_URL_URL5"]);
            KzDataType.KZConvert.To(out S_TEXT_ALIGN, row["S_TEXT_ALIGN"]);
            // When this method returns false after this point, every field has already been
            // overwritten from the row, and the instance is not added to the map.
            if (S_STORED_OBJID == null || S_STORED_OBJID.Length == 0)
            {
                return false;
            }
            else if (mapOBJIDToActivityBar.ContainsKey(S_STORED_OBJID))
            {
                return false;
            }
            else if (mapOBJIDToResourceBar.ContainsKey(S_STORED_OBJID))
            {
                return false;
            }
            // Registration is the last step, so only a fully read row with a unique id is added to
            // the map.
            mapOBJIDToActivityBar.Add(S_STORED_OBJID, this);
            return true;
        }

        /// <summary>
        /// Create a copy instanced from the source instance of the <see cref="ActivityBar"/> class, except reference to the constraints.
        /// </summary>
        /// <param name="barSrc">The source instance.</param>
        /// <returns>Newly created instance that is a copy of the source.</returns>
        public static ActivityBar NewCopyExceptReferenceToConstraints(ActivityBar barSrc)
        {
            // Copies every field and resource row first, then shares the source's tree node
            // references element by element; the nodes themselves are not duplicated, so both bars
            // point at the same nodes.
            ActivityBar newABar = NewCopyExceptReferenceToConstraintsAndTreeNodes(barSrc);
            for (int i = 0; i < barSrc.m_TreeNodes.Length; i++)
                newABar.m_TreeNodes[i] = barSrc.m_TreeNodes[i];
            return newABar;
        }

        /// <summary>
        /// Create a copy instanced from the source instance of the <see cref="ActivityBar"/> class, except reference to the constraints and except reference to the tree nodes.
        /// </summary>
        /// <param name="barSrc">The source instance.</param>
        /// <returns>Newly created instance that is a copy of the source.</returns>
        public static ActivityBar NewCopyExceptReferenceToConstraintsAndTreeNodes(ActivityBar barSrc)
        {
            // The parameterless constructor gives fresh empty constraint and resource lists and an
            // empty 8-slot tree node array, so neither constraints nor tree nodes reach the copy
            // unless copied afterwards.
            ActivityBar newABar = new ActivityBar();
            // Clears the 0x200 bit of the status on the copy while keeping every other flag,
            // including milestone, hide and rollup bits.
            newABar.S_STATUS = barSrc.S_STATUS & ~ARCS.ARCS_SELECTED;
            newABar.S_HOMETREEID = barSrc.S_HOMETREEID;
            newABar.S_CODE = barSrc.S_CODE;
            newABar.S_DES = barSrc.S_DES;
            for (int i = 0; i < 3; i++)
            {
                newABar.S_ES[i] = barSrc.S_ES[i];
                newABar.S_EF[i] = barSrc.S_EF[i];
                newABar.S_LSYM[i] = barSrc.S_LSYM[i];
                newABar.S_LCOL[i] = barSrc.S_LCOL[i];
                newABar.S_CSYM[i] = barSrc.S_CSYM[i];
                newABar.S_CCOL[i] = barSrc.S_CCOL[i];
                newABar.S_RSYM[i] = barSrc.S_RSYM[i];
                newABar.S_RCOL[i] = barSrc.S_RCOL[i];
            }
            newABar.S_SETUP_E = barSrc.S_SETUP_E;
            newABar.S_SETUP_I = barSrc.S_SETUP_I;
            newABar.S_SETUP_A = barSrc.S_SETUP_A;
            newABar.S_DU = barSrc.S_DU;
            newABar.S_TIDY_A = barSrc.S_TIDY_A;
            newABar.S_TIDY_I = barSrc.S_TIDY_I;
            newABar.S_TIDY_E = barSrc.S_TIDY_E;
            // Goes through WorkPattern, so a null work pattern number in the source becomes 0 in
            // the copy.
            newABar.WorkPattern = barSrc.WorkPattern;
            newABar.S_RDU = barSrc.S_RDU;
            newABar.S_CDU = barSrc.S_CDU;
            newABar.S_PC = barSrc.S_PC;
            newABar.S_CQTY = barSrc.S_CQTY;
            newABar.S_QTY = barSrc.S_QTY;
            newABar.S_CAPACITYPerUNIT = barSrc.S_CAPACITYPerUNIT;
            newABar.S_NO_ANALYSE = barSrc.S_NO_ANALYSE;
            newABar.S_LATEST = barSrc.S_LATEST;
            newABar.S_TFLOAT = barSrc.S_TFLOAT;
            for (int i = 0; i < 20; i++)
            {
                newABar.S_NOTE[i] = barSrc.S_NOTE[i];
            }
            newABar.S_PRIVATE = barSrc.S_PRIVATE;
            newABar.READONLY_FIELDS = barSrc.READONLY_FIELDS;
            newABar.S_PRIVATE2 = barSrc.S_PRIVATE2;
            for (int i = 0; i < 5; i++)
            {
                newABar.S_URL_DISPLAY_NAME[i] = barSrc.S_URL_DISPLAY_NAME[i];
                newABar.S_URL_URL[i] = barSrc.S_URL_URL[i];
            }
            newABar.S_TEXT_ALIGN = barSrc.S_TEXT_ALIGN;
            // Resource rows are rebuilt as new ResourceBar objects owned by the copy and appended
            // in source order; only the listed resource fields are carried over.
            for (int i = 0; i < barSrc.ResourceBars.Count; i++)
            {
                var barSrcResBar = barSrc.ResourceBars[i];
                var newResourceBar = newABar.InsertResourceBar(-1);
                newResourceBar.S_RES_CODE = barSrcResBar.S_RES_CODE;
                newResourceBar.S_STATUS = barSrcResBar.S_STATUS;
                newResourceBar.S_PROTYPE = barSrcResBar.S_PROTYPE;
                newResourceBar.S_QTY = barSrcResBar.S_QTY;
                newResourceBar.S_LEADR = barSrcResBar.S_LEADR;
                newResourceBar.S_DUR = barSrcResBar.S_DUR;
                newResourceBar.S_EXTR = barSrcResBar.S_EXTR;
                newResourceBar.S_BORDER_ES = barSrcResBar.S_BORDER_ES;
                newResourceBar.S_BORDER_EF = barSrcResBar.S_BORDER_EF;
                newResourceBar.S_RESULT = barSrcResBar.S_RESULT;
                newResourceBar.S_PRIVATE = barSrcResBar.S_PRIVATE;
                newResourceBar.READONLY_FIELDS = barSrcResBar.READONLY_FIELDS;
            }

            return newABar;
        }

        /// <summary>
        /// Set fields of this instance to the argument.
        /// </summary>
        /// <param name="newABar">The instance to be set values.</param>
        /// <param name="copyObjId">True to copy the object id of this instance to the argument.</param>
        public void CopyTo(ActivityBar newABar, bool copyObjId)
        {
            // Without copyObjId the target keeps its own stored object id, so an existing row can
            // take new values without changing identity.
            if (copyObjId)
                newABar.S_STORED_OBJID = S_STORED_OBJID;

            // Same status masking as the static copy: bit 0x200 is never carried over to the
            // target.
            newABar.S_STATUS = S_STATUS & ~ARCS.ARCS_SELECTED;
            // S_HOMETREEID is not copied here, so the target keeps its own home tree and group-bar
            // status; resource bars, constraints and tree nodes are also left as they are.
            newABar.S_CODE = S_CODE;
            newABar.S_DES = S_DES;
            for (int i = 0; i < 3; i++)
            {
                newABar.S_ES[i] = S_ES[i];
                newABar.S_EF[i] = S_EF[i];
                newABar.S_LSYM[i] = S_LSYM[i];
                newABar.S_LCOL[i] = S_LCOL[i];
                newABar.S_CSYM[i] = S_CSYM[i];
                newABar.S_CCOL[i] = S_CCOL[i];
                newABar.S_RSYM[i] = S_RSYM[i];
                newABar.S_RCOL[i] = S_RCOL[i];
            }
            newABar.S_SETUP_E = S_SETUP_E;
            newABar.S_SETUP_I = S_SETUP_I;
            newABar.S_SETUP_A = S_SETUP_A;
            newABar.S_DU = S_DU;
            newABar.S_TIDY_A = S_TIDY_A;
            newABar.S_TIDY_I = S_TIDY_I;
            newABar.S_TIDY_E = S_TIDY_E;
            // As in the static copy, a null work pattern number arrives as 0.
            newABar.WorkPattern = WorkPattern;
            newABar.S_RDU = S_RDU;
            newABar.S_CDU = S_CDU;
            newABar.S_PC = S_PC;
            newABar.S_CQTY = S_CQTY;
            newABar.S_QTY = S_QTY;
            newABar.S_CAPACITYPerUNIT = S_CAPACITYPerUNIT;
            newABar.S_NO_ANALYSE = S_NO_ANALYSE;
            newABar.S_LATEST = S_LATEST;
            newABar.S_TFLOAT = S_TFLOAT;
            for (int i = 0; i < 20; i++)
            {
                newABar.S_NOTE[i] = S_NOTE[i];
            }
            newABar.S_PRIVATE = S_PRIVATE;
            newABar.READONLY_FIELDS = READONLY_FIELDS;
            newABar.S_PRIVATE2 = S_PRIVATE2;
            for (int i = 0; i < 5; i++)
            {
                newABar.S_URL_DISPLAY_NAME[i] = S_URL_DISPLAY_NAME[i];
                newABar.S_URL_URL[i] = S_URL_URL[i];
            }
            newABar.S_TEXT_ALIGN = S_TEXT_ALIGN;
        }

        /// <summary>
        /// Calclate the progress percent from the arguments.
        /// </summary>
        /// <param name="du">The duration.</param>
        /// <param name="rdu">The remaining duration.</param>
        /// <param name="cdu">The consumed duration.</param>
        /// <param name="pc">Returned when the progress cannot be computed from the durations.</param>
        /// <returns>The progress percent.</returns>
        public static int? CalclatePC(int? du, int? rdu, int? cdu, int? pc = null)
        {
            // Without a duration nothing can be computed, so the caller's fallback percent is
            // returned unchanged, which may itself be null.
            if(du is null)
            {
                return pc;
            }
            if (rdu is not null)
            {
                // With a remaining duration and no positive duration the result is 0 percent,
                // whereas the consumed-only path below gives 100 for the same duration; this order
                // keeps a zero-length activity with a remaining value at 0.
                if(du <= 0)
                {
                    return 0;
                }
                // When a remaining duration is given it wins over any passed consumed duration:
                // consumed is recomputed as du minus rdu, floored at 0, e.g. du=480, rdu=600 gives
                // cdu=0 and so 0 percent.
                cdu = Math.Max(0, du.Value - rdu.Value);
            }
            if (cdu is not null)
            {
                // A zero or negative duration with a consumed value counts as fully done, which
                // also avoids dividing by zero below.
                if(du <= 0)
                {
                    return 100;
                }
                // Consumed time beyond the duration is capped so the result never exceeds 100,
                // e.g. du=60, cdu=90 gives 100.
                cdu = Math.Min(du.Value, cdu.Value);
                // Rounds half up to the nearest whole percent by adding du/2 before the integer
                // division, e.g. du=480, cdu=100 gives (10000+240)/480 = 21 (21.33 rounded), and
                // du=3, cdu=1 gives (100+1)/3 = 33.
                return (cdu * 100 + du / 2) / du;
            }
            // Reached only when the duration is known but neither remaining nor consumed is; the
            // fallback is passed through.
            return pc;
        }
    }
}
