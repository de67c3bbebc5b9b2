/*
 * Runs a modal editor that lets the user pick one filter type for a field and fill in its
 * settings. The constructor copies the incoming field, builds one tab per offered type, and embeds
 * a child form in each tab, prefilled from the copy. On OK, TryFinalizeSelection clears every
 * filter property on the copy and refills only those of the selected tab from that tab's form. It
 * also produces a one-line summary for that type. Callers then read SelectedFilterType and
 * SummaryText and call ApplyToField to copy the committed filter values onto a record of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TabWeaver
{
    /// <summary>
    /// Modal dialog that hosts one of the six filter forms inside tabs and
    /// returns the selected filter type plus its captured state.
    /// </summary>
    public partial class FilterEditorForm : Form
    {
        /// <summary>
        /// Passed unchanged to the embedded list form; this class does not read it otherwise.
        /// </summary>
        private readonly string _datasourceLuid;
        /// <summary>
        /// Kept only for its FieldCaption, which labels every embedded form; its properties are
        /// never written here.
        /// </summary>
        private readonly FieldRecord _originalField;
        /// <summary>
        /// Editable copy of the incoming field. Until an OK succeeds it holds the original filter
        /// values and prefills the tabs; after it, it holds only the selected type's values.
        /// </summary>
        private readonly FieldRecord _workingField;
        /// <summary>
        /// Item copies handed to the Top/Bottom form, separate from the caller's items; a
        /// ListViewItem can belong to only one ListView at a time.
        /// </summary>
        private readonly List<ListViewItem> _topBottomFieldItems;
        /// <summary>
        /// Tab order and the set of allowed types; a name that no case in BuildTabs handles still
        /// gets a tab, but that tab stays empty.
        /// </summary>
        private readonly List<string> _availableFilterTypes;

        /// <summary>
        /// Each embedded form is created only when its type is offered, so any of these may stay
        /// null.
        /// </summary>
        private FilterListForm _listForm;
        private FilterMatchForm _matchForm;
        private FilterQuantitativeNumericalForm _quantNumericalForm;
        private FilterQuantitativeDateForm _quantDateForm;
        private FilterRelativeDateForm _relativeDateForm;
        private FilterTopBottomForm _topBottomForm;
        /// <summary>
        /// Tag string of the selected tab, kept current by SetInitialTab and the
        /// SelectedIndexChanged handler; null when no tab is selected.
        /// </summary>
        private string _selectedFilterType;

        public string SelectedFilterType => _selectedFilterType;
        public string SummaryText => _summaryText;
        /// <summary>
        /// Stays empty until an OK succeeds, then holds the text built by the matching
        /// Build…Summary method.
        /// </summary>
        private string _summaryText = string.Empty;

        public FilterEditorForm(
            string datasourceLuid,
            FieldRecord field,
            IEnumerable<ListViewItem> topBottomFieldItems,
            IEnumerable<string> availableFilterTypes,
            string initialFilterType)
        {
            // Must run first: BuildTabs and SetInitialTab work on the tab control it creates.
            InitializeComponent();

            _datasourceLuid = datasourceLuid;
            _originalField = field ?? throw new ArgumentNullException(nameof(field));
            // The working copy means that edits and a cancelled dialog never touch the caller's
            // record.
            _workingField = CloneField(field);
            // A null sequence becomes an empty list, so the Top/Bottom form always receives a
            // list.
            _topBottomFieldItems = topBottomFieldItems?.Select(i => (ListViewItem)i.Clone()).ToList() ?? new List<ListViewItem>();
            _availableFilterTypes = availableFilterTypes?.ToList() ?? new List<string>();

            // Tabs must exist before SetInitialTab searches them for the requested type.
            BuildTabs();
            SetInitialTab(initialFilterType);
            // Under Mono, ShowDialog disables every open form, these embedded ones too, until it
            // closes; they are the dialog's own inputs.
            Shown += (s, e) =>
            {
                // Forms for types that were not offered are null and are skipped.
                foreach (var form in new Form[] { _listForm, _matchForm, _quantNumericalForm, _quantDateForm, _relativeDateForm, _topBottomForm })
                {
                    if (form != null) form.Enabled = true;
                }
            };
        }

        /// <summary>
        /// Copies only the filter properties of the working copy onto target; name, caption, type
        /// and other identity fields of target are left alone. After a successful OK, every
        /// property except the selected type's is null, so the other types' settings on target are
        /// cleared as well.
        /// </summary>
        public void ApplyToField(FieldRecord target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // A new list, so later changes to the working copy cannot reach target through a
            // shared reference.
            target.FilterListSelected = _workingField.FilterListSelected?.ToList();
            target.FilterListExclude = _workingField.FilterListExclude;
            target.FilterMatchStartsWith = _workingField.FilterMatchStartsWith;
            target.FilterMatchEndsWith = _workingField.FilterMatchEndsWith;
            target.FilterMatchContains = _workingField.FilterMatchContains;
            target.FilterMatchExclude = _workingField.FilterMatchExclude;
            target.FilterQNAggregation = _workingField.FilterQNAggregation;
            target.FilterQMin = _workingField.FilterQMin;
            target.FilterQMax = _workingField.FilterQMax;
            target.FilterQIncludeNulls = _workingField.FilterQIncludeNulls;
            target.FilterQType = _workingField.FilterQType;
            target.FilterRelPeriodType = _workingField.FilterRelPeriodType;
            target.FilterRelDateRangeType = _workingField.FilterRelDateRangeType;
            target.FilterRelRange = _workingField.FilterRelRange;
            target.FilterRelAnchorDate = _workingField.FilterRelAnchorDate;
            target.FilterRelIncludeNulls = _workingField.FilterRelIncludeNulls;
            target.FilterTBFieldToMeasure = _workingField.FilterTBFieldToMeasure;
            target.FilterTBAggregation = _workingField.FilterTBAggregation;
            target.FilterTBHowMany = _workingField.FilterTBHowMany;
            target.FilterTBDirection = _workingField.FilterTBDirection;
        }

        /// <summary>
        /// Creates one tab per offered type, in the given order, and embeds the matching form
        /// prefilled from _workingField. Each prefill dictionary gets only non-blank strings and
        /// set nullable values, so a blank or missing value shows up in the embedded form as an
        /// absent key.
        /// </summary>
        private void BuildTabs()
        {
            tabFilterTypes.TabPages.Clear();

            foreach (var type in _availableFilterTypes)
            {
                // Tag keeps the type name separately from the caption; selection and finalizing
                // match on Tag.
                var tab = new TabPage(type)
                {
                    Tag = type,
                    Padding = Padding.Empty
                };

                var host = CreateTabHostPanel(tab);

                // Case labels must equal the type names exactly; any other name falls through,
                // leaving the tab empty and its type rejected silently on OK.
                switch (type)
                {
                    case "List":
                        _listForm = new FilterListForm(
                            _datasourceLuid,
                            _originalField.FieldCaption,
                            _workingField.FilterListSelected,
                            _workingField.FilterListExclude,
                            embedMode: true);
                        AttachFormToContainer(host, _listForm);
                        break;

                    case "Match":
                        var matchState = new Dictionary<string, object>();
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterMatchStartsWith))
                        {
                            matchState["StartsWith"] = _workingField.FilterMatchStartsWith;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterMatchEndsWith))
                        {
                            matchState["EndsWith"] = _workingField.FilterMatchEndsWith;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterMatchContains))
                        {
                            matchState["Contains"] = _workingField.FilterMatchContains;
                        }
                        // Exclude is passed only when it is true; false and null both leave the
                        // key out.
                        if (_workingField.FilterMatchExclude == true)
                        {
                            matchState["Exclude"] = true;
                        }
                        _matchForm = new FilterMatchForm(
                            _originalField.FieldCaption,
                            matchState,
                            embedded: true);
                        AttachFormToContainer(host, _matchForm);
                        break;

                    case "Quantitative - Numerical":
                        var numericalState = new Dictionary<string, object>();
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQNAggregation))
                        {
                            numericalState["QNAggregation"] = _workingField.FilterQNAggregation;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQMin))
                        {
                            numericalState["Min"] = _workingField.FilterQMin;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQMax))
                        {
                            numericalState["Max"] = _workingField.FilterQMax;
                        }
                        if (_workingField.FilterQIncludeNulls.HasValue)
                        {
                            numericalState["IncludeNulls"] = _workingField.FilterQIncludeNulls.Value;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQType))
                        {
                            numericalState["QFilterType"] = _workingField.FilterQType;
                        }
                        _quantNumericalForm = new FilterQuantitativeNumericalForm(
                            _originalField.FieldCaption,
                            numericalState,
                            embedded: true);
                        AttachFormToContainer(host, _quantNumericalForm);
                        break;

                    case "Quantitative - Date":
                        // Reads the same Min, Max, IncludeNulls and QType properties as the
                        // numerical tab, so both tabs start from the same stored values.
                        var dateState = new Dictionary<string, object>();
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQMin))
                        {
                            dateState["Min"] = _workingField.FilterQMin;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQMax))
                        {
                            dateState["Max"] = _workingField.FilterQMax;
                        }
                        if (_workingField.FilterQIncludeNulls.HasValue)
                        {
                            dateState["IncludeNulls"] = _workingField.FilterQIncludeNulls.Value;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterQType))
                        {
                            dateState["QFilterType"] = _workingField.FilterQType;
                        }
                        _quantDateForm = new FilterQuantitativeDateForm(
                            _originalField.FieldCaption,
                            dateState,
                            embedded: true);
                        AttachFormToContainer(host, _quantDateForm);
                        break;

                    case "Relative Date":
                        var relativeState = new Dictionary<string, object>();
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterRelPeriodType))
                        {
                            relativeState["PeriodType"] = _workingField.FilterRelPeriodType;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterRelDateRangeType))
                        {
                            relativeState["DateRangeType"] = _workingField.FilterRelDateRangeType;
                        }
                        if (_workingField.FilterRelRange.HasValue)
                        {
                            relativeState["Range"] = _workingField.FilterRelRange.Value;
                        }
                        if (!string.IsNullOrWhiteSpace(_workingField.FilterRelAnchorDate))
                        {
                            relativeState["AnchorDate"] = _workingField.FilterRelAnchorDate;
                        }
                        if (_workingField.FilterRelIncludeNulls.HasValue)
                        {
                            relativeState["IncludeNulls"] = _workingField.FilterRelIncludeNulls.Value;
                        }
                        _relativeDateForm = new FilterRelativeDateForm(
                            _originalField.FieldCaption,
                            relativeState,
                            embedded: true);
                        AttachFormToContainer(host, _relativeDateForm);
                        break;

                    case "Top/Bottom N":
                        _topBottomForm = new FilterTopBottomForm(
                            _originalField.FieldCaption,
                            _topBottomFieldItems,
                            BuildTopBottomPrefill(),
                            embedMode: true);
                        AttachFormToContainer(host, _topBottomForm);
                        break;
                }

                // Added after its form is attached, so the page arrives fully built.
                tabFilterTypes.TabPages.Add(tab);
            }
        }
    

        /// <summary>
        /// The panel fills the tab and becomes the container each embedded form is docked into. A
        /// null tab throws.
        /// </summary>
        private static Panel CreateTabHostPanel(TabPage tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException(nameof(tab));
            }

            var panel = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };

            tab.Controls.Add(panel);
            return panel;
        }

        /// <summary>
        /// Builds the Top/Bottom prefill from the working copy. Strings are checked with
        /// IsNullOrEmpty, so unlike the other tabs a whitespace-only value is passed on.
        /// </summary>
        private Dictionary<string, object> BuildTopBottomPrefill()
        {
            var prefill = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(_workingField.FilterTBFieldToMeasure))
            {
                prefill["FieldToMeasure"] = _workingField.FilterTBFieldToMeasure;
            }

            if (!string.IsNullOrEmpty(_workingField.FilterTBAggregation))
            {
                prefill["Aggregation"] = _workingField.FilterTBAggregation;
            }

            if (_workingField.FilterTBHowMany.HasValue)
            {
                prefill["HowMany"] = _workingField.FilterTBHowMany.Value;
            }

            if (!string.IsNullOrEmpty(_workingField.FilterTBDirection))
            {
                prefill["Direction"] = _workingField.FilterTBDirection;
            }

            return prefill;
        }

        /// <summary>
        /// Turns a form into a borderless child control that fills container; with a null argument
        /// it does nothing.
        /// </summary>
        private static void AttachFormToContainer(Control container, Form form)
        {
            if (container == null || form == null)
            {
                return;
            }

            // A Form must stop being top-level before it can be added to another control's
            // Controls collection; WinForms throws otherwise.
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;

            container.Controls.Add(form);
            // A non-top-level form stays hidden until shown, so without this the tab would look
            // empty.
            form.Show();
        }

        /// <summary>
        /// Selects the tab for initialFilterType, falling back to the first offered type. Contains
        /// is case-sensitive, so "list" against an offered "List" fails that test and falls back to
        /// the first type, while the later Tag match ignores case. With no offered types nothing is
        /// selected and the field ends up null.
        /// </summary>
        private void SetInitialTab(string initialFilterType)
        {
            var targetType = initialFilterType;
            if (string.IsNullOrWhiteSpace(targetType) || !_availableFilterTypes.Contains(targetType))
            {
                targetType = _availableFilterTypes.FirstOrDefault();
            }

            if (!string.IsNullOrWhiteSpace(targetType))
            {
                foreach (TabPage tab in tabFilterTypes.TabPages)
                {
                    if (string.Equals(tab.Tag as string, targetType, StringComparison.OrdinalIgnoreCase))
                    {
                        tabFilterTypes.SelectedTab = tab;
                        break;
                    }
                }
            }

            // Read back from the control, so the field matches whatever tab actually ended up
            // selected, or null when none was.
            _selectedFilterType = tabFilterTypes.SelectedTab?.Tag as string;
        }

        private void tabFilterTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            _selectedFilterType = tabFilterTypes.SelectedTab?.Tag as string;
        }

        /// <summary>
        /// On failure the dialog stays open so the user can correct the input; only a successful
        /// finalize sets OK and closes.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!TryFinalizeSelection())
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Commits the selected tab's form values into _workingField and builds _summaryText;
        /// returns false when nothing is selected, the form is missing, its own validation fails,
        /// or the type is unknown. Only the blank-selection case shows a message here.
        /// </summary>
        private bool TryFinalizeSelection()
        {
            var selected = _selectedFilterType;
            if (string.IsNullOrWhiteSpace(selected))
            {
                MessageBox.Show("Select a filter type before saving.", "Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Clears every filter property first, so only the selected type's values survive;
            // choosing List after Match drops the match strings. The reset also runs when a later
            // check fails, leaving the copy cleared until an OK succeeds.
            ResetFieldState(_workingField);

            switch (selected)
            {
                case "List":
                    if (_listForm == null)
                    {
                        return false;
                    }
                    // Pulls the current UI state into the list form before its values and exclude
                    // flag are read.
                    _listForm.ApplySelectionsFromUI();
                    _workingField.FilterListSelected = _listForm.GetSelectedValues();
                    _workingField.FilterListExclude = _listForm.GetExcludeState();
                    _summaryText = BuildListSummary(_workingField);
                    break;

                case "Match":
                    if (_matchForm == null)
                    {
                        return false;
                    }

                    var matchResult = _matchForm.BuildFilterResult();
                    // A missing key becomes null; a stored object becomes its ToString text.
                    _workingField.FilterMatchStartsWith = matchResult.TryGetValue("StartsWith", out var starts) ? starts?.ToString() : null;
                    _workingField.FilterMatchEndsWith = matchResult.TryGetValue("EndsWith", out var ends) ? ends?.ToString() : null;
                    _workingField.FilterMatchContains = matchResult.TryGetValue("Contains", out var contains) ? contains?.ToString() : null;
                    // The as cast turns any non-boolean stored value into null.
                    _workingField.FilterMatchExclude = matchResult.TryGetValue("Exclude", out var exclude) ? exclude as bool? : null;
                    _summaryText = BuildMatchSummary(_workingField);
                    break;

                case "Quantitative - Numerical":
                    // CollectFilterResult is both the form's validation and what fills
                    // FilterResult, so it must run before FilterResult is read; a null result is
                    // treated as empty.
                    if (_quantNumericalForm == null || !_quantNumericalForm.CollectFilterResult())
                    {
                        return false;
                    }

                    var numericalResult = _quantNumericalForm.FilterResult ?? new Dictionary<string, object>();
                    _workingField.FilterQNAggregation = numericalResult.TryGetValue("QNAggregation", out var agg) ? agg?.ToString() : null;
                    // Invariant culture keeps the decimal point, so 1.5 is stored as "1.5" even
                    // under a comma-decimal culture.
                    _workingField.FilterQMin = numericalResult.TryGetValue("Min", out var minValue) ? Convert.ToString(minValue, CultureInfo.InvariantCulture) : null;
                    _workingField.FilterQMax = numericalResult.TryGetValue("Max", out var maxValue) ? Convert.ToString(maxValue, CultureInfo.InvariantCulture) : null;
                    _workingField.FilterQIncludeNulls = numericalResult.TryGetValue("IncludeNulls", out var includeNulls) ? includeNulls as bool? : null;
                    _workingField.FilterQType = numericalResult.TryGetValue("QFilterType", out var qType) ? qType?.ToString() : null;
                    _summaryText = BuildQuantitativeNumericalSummary(_workingField);
                    break;

                case "Quantitative - Date":
                    if (_quantDateForm == null || !_quantDateForm.CollectFilterResult())
                    {
                        return false;
                    }

                    var dateResult = _quantDateForm.FilterResult ?? new Dictionary<string, object>();
                    // Dates are normalized to year-month-day text by ConvertDateToString.
                    _workingField.FilterQMin = dateResult.TryGetValue("Min", out var dateMin) ? ConvertDateToString(dateMin) : null;
                    _workingField.FilterQMax = dateResult.TryGetValue("Max", out var dateMax) ? ConvertDateToString(dateMax) : null;
                    _workingField.FilterQIncludeNulls = dateResult.TryGetValue("IncludeNulls", out var dateIncludeNulls) ? dateIncludeNulls as bool? : null;
                    _workingField.FilterQType = dateResult.TryGetValue("QFilterType", out var dateType) ? dateType?.ToString() : null;
                    _summaryText = BuildQuantitativeDateSummary(_workingField);
                    break;

                case "Relative Date":
                    if (_relativeDateForm == null)
                    {
                        return false;
                    }

                    var relativeResult = _relativeDateForm.BuildFilterResult();
                    _workingField.FilterRelPeriodType = relativeResult.TryGetValue("PeriodType", out var period) ? period?.ToString() : null;
                    _workingField.FilterRelDateRangeType = relativeResult.TryGetValue("DateRangeType", out var rangeType) ? rangeType?.ToString() : null;
                    // Convert.ToInt32 maps a null value to 0 and throws on text that is not a
                    // number.
                    _workingField.FilterRelRange = relativeResult.TryGetValue("Range", out var rangeValue) ? (int?)Convert.ToInt32(rangeValue) : null;
                    _workingField.FilterRelAnchorDate = relativeResult.TryGetValue("AnchorDate", out var anchor) ? ConvertDateToString(anchor) : null;
                    _workingField.FilterRelIncludeNulls = relativeResult.TryGetValue("IncludeNulls", out var relIncludeNulls) ? relIncludeNulls as bool? : null;
                    _summaryText = BuildRelativeDateSummary(_workingField);
                    break;

                case "Top/Bottom N":
                    // For this form BuildFilterResult returns the validation result and fills
                    // FilterResult, so the result is read only after it returns true.
                    if (_topBottomForm == null || !_topBottomForm.BuildFilterResult())
                    {
                        return false;
                    }

                    var topBottomResult = _topBottomForm.FilterResult ?? new Dictionary<string, object>();
                    _workingField.FilterTBFieldToMeasure = topBottomResult.TryGetValue("FieldToMeasure", out var tbField) ? tbField?.ToString() : null;
                    _workingField.FilterTBAggregation = topBottomResult.TryGetValue("Aggregation", out var tbAgg) ? tbAgg?.ToString() : null;
                    _workingField.FilterTBHowMany = topBottomResult.TryGetValue("HowMany", out var tbHowMany) ? (int?)Convert.ToInt32(tbHowMany) : null;
                    _workingField.FilterTBDirection = topBottomResult.TryGetValue("Direction", out var direction) ? direction?.ToString() : null;
                    _summaryText = BuildTopBottomSummary(_workingField);
                    break;

                default:
                    return false;
            }

            // Written again so the committed type equals the one that was validated.
            _selectedFilterType = selected;
            return true;
        }

        /// <summary>
        /// Copies every property, including identity fields such as FieldName that
        /// BuildQuantitativeNumericalSummary uses; the selection list is copied so the clone and
        /// source never share it.
        /// </summary>
        private static FieldRecord CloneField(FieldRecord source)
        {
            return new FieldRecord
            {
                FieldName = source.FieldName,
                FieldCaption = source.FieldCaption,
                DataType = source.DataType,
                DefaultAggregation = source.DefaultAggregation,
                LogicalTableId = source.LogicalTableId,
                Alias = source.Alias,
                FilterListSelected = source.FilterListSelected?.ToList(),
                FilterListExclude = source.FilterListExclude,
                FilterMatchStartsWith = source.FilterMatchStartsWith,
                FilterMatchEndsWith = source.FilterMatchEndsWith,
                FilterMatchContains = source.FilterMatchContains,
                FilterMatchExclude = source.FilterMatchExclude,
                FilterQNAggregation = source.FilterQNAggregation,
                FilterQMin = source.FilterQMin,
                FilterQMax = source.FilterQMax,
                FilterQIncludeNulls = source.FilterQIncludeNulls,
                FilterQType = source.FilterQType,
                FilterRelPeriodType = source.FilterRelPeriodType,
                FilterRelDateRangeType = source.FilterRelDateRangeType,
                FilterRelRange = source.FilterRelRange,
                FilterRelAnchorDate = source.FilterRelAnchorDate,
                FilterRelIncludeNulls = source.FilterRelIncludeNulls,
                FilterTBFieldToMeasure = source.FilterTBFieldToMeasure,
                FilterTBAggregation = source.FilterTBAggregation,
                FilterTBHowMany = source.FilterTBHowMany,
                FilterTBDirection = source.FilterTBDirection
            };
        }

        /// <summary>
        /// Sets all twenty filter properties to null and leaves identity fields alone; a property
        /// added to the class must also be added here, in CloneField and in ApplyToField.
        /// </summary>
        private static void ResetFieldState(FieldRecord field)
        {
            field.FilterListSelected = null;
            field.FilterListExclude = null;
            field.FilterMatchStartsWith = null;
            field.FilterMatchEndsWith = null;
            field.FilterMatchContains = null;
            field.FilterMatchExclude = null;
            field.FilterQNAggregation = null;
            field.FilterQMin = null;
            field.FilterQMax = null;
            field.FilterQIncludeNulls = null;
            field.FilterQType = null;
            field.FilterRelPeriodType = null;
            field.FilterRelDateRangeType = null;
            field.FilterRelRange = null;
            field.FilterRelAnchorDate = null;
            field.FilterRelIncludeNulls = null;
            field.FilterTBFieldToMeasure = null;
            field.FilterTBAggregation = null;
            field.FilterTBHowMany = null;
            field.FilterTBDirection = null;
        }

        /// <summary>
        /// Joins the selected values with ", " and prefixes "(Exclude) " when excluding; ["A","B"]
        /// with exclude gives "(Exclude) A, B". A null or empty selection yields an empty string.
        /// </summary>
        private static string BuildListSummary(FieldRecord field)
        {
            if (field.FilterListSelected != null && field.FilterListSelected.Any())
            {
                var values = string.Join(", ", field.FilterListSelected);
                return field.FilterListExclude == true ? $"(Exclude) {values}" : values;
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists each non-blank pattern quoted, in starts, ends, contains order: StartsWith "ab"
        /// and Contains "x" give Starts: "ab", Contains: "x". The exclude prefix is added only when
        /// some pattern exists.
        /// </summary>
        private static string BuildMatchSummary(FieldRecord field)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(field.FilterMatchStartsWith))
            {
                parts.Add($"Starts: \"{field.FilterMatchStartsWith}\"");
            }
            if (!string.IsNullOrWhiteSpace(field.FilterMatchEndsWith))
            {
                parts.Add($"Ends: \"{field.FilterMatchEndsWith}\"");
            }
            if (!string.IsNullOrWhiteSpace(field.FilterMatchContains))
            {
                parts.Add($"Contains: \"{field.FilterMatchContains}\"");
            }

            if (parts.Count == 0)
            {
                // With no patterns a single glyph is returned instead, and Exclude is ignored.
                return "🖉";
            }

            var summary = string.Join(", ", parts);
            return field.FilterMatchExclude == true ? $"(Exclude) {summary}" : summary;
        }

        /// <summary>
        /// Joins the present parts with ", "; aggregation "Sum" with Min "10" gives "Sum of " plus
        /// FieldName plus ", Min: 10". Nothing present gives a fixed placeholder.
        /// </summary>
        private static string BuildQuantitativeNumericalSummary(FieldRecord field)
        {
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(field.FilterQNAggregation))
            {
                parts.Add($"{field.FilterQNAggregation} of {field.FieldName}");
            }

            if (!string.IsNullOrWhiteSpace(field.FilterQMin))
            {
                parts.Add($"Min: {field.FilterQMin}");
            }

            if (!string.IsNullOrWhiteSpace(field.FilterQMax))
            {
                parts.Add($"Max: {field.FilterQMax}");
            }

            // Only these two filter type values are shown; any other value adds nothing.
            if (field.FilterQType == "Only Null" || field.FilterQType == "Only Non-Null")
            {
                parts.Add(field.FilterQType ?? string.Empty);
            }

            if (field.FilterQIncludeNulls == true)
            {
                parts.Add("Incl. Nulls");
            }

            return parts.Count > 0 ? string.Join(", ", parts) : "Numerical Filter Set";
        }

        /// <summary>
        /// Same as the numerical summary without the aggregation part, and with its own placeholder
        /// text.
        /// </summary>
        private static string BuildQuantitativeDateSummary(FieldRecord field)
        {
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(field.FilterQMin))
            {
                parts.Add($"Min: {field.FilterQMin}");
            }

            if (!string.IsNullOrWhiteSpace(field.FilterQMax))
            {
                parts.Add($"Max: {field.FilterQMax}");
            }

            if (field.FilterQType == "Only Null" || field.FilterQType == "Only Non-Null")
            {
                parts.Add(field.FilterQType ?? string.Empty);
            }

            if (field.FilterQIncludeNulls == true)
            {
                parts.Add("Incl. Nulls");
            }

            return parts.Count > 0 ? string.Join(", ", parts) : "Date Filter Set";
        }

        /// <summary>
        /// Builds a phrase from range type, period and count, then appends the anchor and a nulls
        /// note, all joined by spaces. Both period and range type are needed for the first phrase,
        /// and unknown range types give none.
        /// </summary>
        private static string BuildRelativeDateSummary(FieldRecord field)
        {
            var parts = new List<string>();
            string firstPart = string.Empty;

            if (!string.IsNullOrWhiteSpace(field.FilterRelPeriodType) &&
                !string.IsNullOrWhiteSpace(field.FilterRelDateRangeType))
            {
                switch (field.FilterRelDateRangeType)
                {
                    case "Last":
                    case "Current":
                    case "Next":
                        // TrimEnd removes trailing s characters to make the period singular:
                        // "Last" with "Days" becomes "Last Day".
                        firstPart = field.FilterRelDateRangeType + " " + field.FilterRelPeriodType.TrimEnd('s');
                        break;
                    case "LastN":
                        // Range 3 with "Weeks" gives "Last 3 Weeks"; range 1 trims to "Last 1
                        // Week".
                        firstPart = $"Last {field.FilterRelRange} {field.FilterRelPeriodType}";
                        if (field.FilterRelRange == 1)
                        {
                            firstPart = firstPart.TrimEnd('s');
                        }
                        break;
                    case "NextN":
                        firstPart = $"Next {field.FilterRelRange} {field.FilterRelPeriodType}";
                        if (field.FilterRelRange == 1)
                        {
                            firstPart = firstPart.TrimEnd('s');
                        }
                        break;
                    case "ToDate":
                        // "Months" gives "Month to date".
                        firstPart = field.FilterRelPeriodType.TrimEnd('s') + " to date";
                        break;
                }
            }

            // The single-day phrases get their everyday words; "Last Day" becomes "Yesterday".
            switch (firstPart)
            {
                case "Last Day":
                    firstPart = "Yesterday";
                    break;
                case "Current Day":
                    firstPart = "Today";
                    break;
                case "Next Day":
                    firstPart = "Tomorrow";
                    break;
            }

            if (!string.IsNullOrEmpty(firstPart))
            {
                parts.Add(firstPart);
            }

            if (!string.IsNullOrWhiteSpace(field.FilterRelAnchorDate))
            {
                // The anchor is parsed with the current culture and shown as a short date;
                // unparseable text is shown as stored.
                if (DateTime.TryParse(field.FilterRelAnchorDate, out var anchor))
                {
                    parts.Add("relative to: " + anchor.ToShortDateString());
                }
                else
                {
                    parts.Add("relative to: " + field.FilterRelAnchorDate);
                }
            }

            if (field.FilterRelIncludeNulls == true)
            {
                parts.Add("(Incl. Nulls)");
            }

            // Example: "Yesterday (Incl. Nulls)"; with no parts, a fixed not-set message is
            // returned.
            return parts.Count > 0 ? string.Join(" ", parts) : "Relative Date Filter NOT Set";
        }

        /// <summary>
        /// All four properties are required; when any is missing the summary is empty. Direction
        /// "Top", count 5, "SUM" and "Sales" give "Top 5 by SUM of Sales".
        /// </summary>
        private static string BuildTopBottomSummary(FieldRecord field)
        {
            if (string.IsNullOrWhiteSpace(field.FilterTBDirection) ||
                !field.FilterTBHowMany.HasValue ||
                string.IsNullOrWhiteSpace(field.FilterTBAggregation) ||
                string.IsNullOrWhiteSpace(field.FilterTBFieldToMeasure))
            {
                return "";
            }

            return $"{field.FilterTBDirection} {field.FilterTBHowMany} by {field.FilterTBAggregation} of {field.FilterTBFieldToMeasure}";
        }

        /// <summary>
        /// Normalizes a date value to four-digit year, two-digit month and day joined by dashes,
        /// whatever culture is active.
        /// </summary>
        private static string ConvertDateToString(object value)
        {
            if (value is DateTime dateValue)
            {
                return dateValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }

            // Text is parsed with the current culture and then reformatted; null becomes empty
            // text, fails to parse and falls through.
            if (DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out var parsed))
            {
                return parsed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }

            // Unparseable values are returned as their own text; null stays null.
            return value?.ToString();
        }
    }
}
