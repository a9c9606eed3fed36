/*
 * A dialog that edits a working list of redaction targets and chooses a template. The constructor
 * lays out every control in code at fixed pixel positions, then loads the sticky targets and
 * template through ShowTargets. Add, Update, Remove and CSV import each change SearchTargets first
 * and then rebuild the list view with RefreshList. Selecting a row copies that target back into
 * the editors. MakeTarget turns the editors into a new target, keeping the old ID when updating.
 * Callers read SearchTargets and Template after OK. Edits go straight into the list and are not
 * undone when the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Trapeze;
using OCL_UI;
using RapidRedact;
using RapidRedact.SearchTargets;

namespace WelcomeLauncher
{
    /// <summary>
    /// Edits the redaction targets and the template used for automatic redaction. It opens with the sticky targets and
    /// template (<see cref="SearchTargetsHelper"/>); after OK, <see cref="SearchTargets"/> and <see cref="Template"/> hold
    /// what was chosen. A target is made from the kind chosen (text, regular expression, a built-in kind or bracketed
    /// text), its text or pattern, its exemption codes (separated by commas) and its options.
    /// </summary>
    public class AutomaticRedactionsForm : OdlForm
    {
        /// <summary>
        /// These two names head the kind combo box and are matched by MakeTarget, GetKind and
        /// EnableEditors. Every other kind string in the combo box is a key of OtherKinds, whose
        /// factory takes the ID, the parsed codes and the show-line flag.
        /// </summary>
        private const string TextKind = "Text";
        private const string RegexKind = "Regular expression";

        /// <summary>The kinds of target that need no text, by name, and how to make each.</summary>
        private static readonly Dictionary<string, Func<Guid, List<ExemptionCode>, bool, SearchTarget>> OtherKinds =
            new Dictionary<string, Func<Guid, List<ExemptionCode>, bool, SearchTarget>>
            {
                { SocialSecurityNumSearchTarget.CannedSearchTargetName, (id, codes, line) => new SocialSecurityNumSearchTarget(id, codes, line) },
                { CreditCardNumSearchTarget.CannedSearchTargetName, (id, codes, line) => new CreditCardNumSearchTarget(id, codes, line) },
                { EmailAddressSearchTarget.CannedSearchTargetName, (id, codes, line) => new EmailAddressSearchTarget(id, codes, line) },
                { FigiCardNumSearchTarget.CannedSearchTargetName, (id, codes, line) => new FigiCardNumSearchTarget(id, codes, line) },
                { TaxFileNumSearchTarget.CannedSearchTargetName, (id, codes, line) => new TaxFileNumSearchTarget(id, codes, line) },
                { PhoneNumSearchTarget.CannedSearchTargetName, (id, codes, line) => new PhoneNumSearchTarget(id, codes, line) },
                { BracketedTextSearchTarget.MakeName(Settings.BracketTypes.Square), (id, codes, line) => new BracketedTextSearchTarget(id, Settings.BracketTypes.Square, codes, line) },
                { BracketedTextSearchTarget.MakeName(Settings.BracketTypes.Curly), (id, codes, line) => new BracketedTextSearchTarget(id, Settings.BracketTypes.Curly, codes, line) },
                { BracketedTextSearchTarget.MakeName(Settings.BracketTypes.Round), (id, codes, line) => new BracketedTextSearchTarget(id, Settings.BracketTypes.Round, codes, line) },
                { BracketedTextSearchTarget.MakeName(Settings.BracketTypes.Angle), (id, codes, line) => new BracketedTextSearchTarget(id, Settings.BracketTypes.Angle, codes, line) }
            };

        private readonly Notifier _notifier;
        private readonly DocumentManagerInvocation _documentManager;
        /// <summary>
        /// Each row's Tag holds the SearchTarget object it shows, so the selection, Update and
        /// Remove handlers work on the target itself rather than on its displayed text.
        /// </summary>
        private readonly OdlListView _targetsListView;
        private readonly ComboBox _kindComboBox;
        private readonly TextBox _textTextBox;
        private readonly TextBox _codesTextBox;
        private readonly OdlCheckBox _matchCaseCheckBox;
        private readonly OdlCheckBox _wholeWordCheckBox;
        /// <summary>
        /// The first item is the no-template string, and every later item is a Template, shown by
        /// its Name through DisplayMember.
        /// </summary>
        private readonly ComboBox _templateComboBox;

        public AutomaticRedactionsForm(TrapezePlugin trapezePlugin, Notifier notifier, Trapeze trapeze,
            DocumentManagerInvocation documentManager)
        {
            _notifier = notifier;
            _documentManager = documentManager;

            Text = "Automatic Redactions";
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 440);

            Controls.Add(new OdlLabel { Text = "Redaction targets", Location = new Point(12, 12), AutoSize = true });
            _targetsListView = new OdlListView
            {
                Name = "targetsListView",
                View = View.Details,
                MultiSelect = false,
                Location = new Point(12, 34),
                Size = new Size(616, 200),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            _targetsListView.Columns.Add("Kind", 160);
            _targetsListView.Columns.Add("Text", 300);
            _targetsListView.Columns.Add("Exemption codes", 150);
            // Runs on every resize. The list is anchored to all four sides, so it grows and
            // shrinks with the form.
            _targetsListView.SizeChanged += (sender, e) => Utilities.AutoSizeLastColumn(_targetsListView);
            _targetsListView.SelectedIndexChanged += TargetsListView_SelectedIndexChanged;
            Controls.Add(_targetsListView);

            int top = 246;
            _kindComboBox = new ComboBox { Name = "kindComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 190 };
            _kindComboBox.Items.AddRange(new object[] { TextKind, RegexKind });
            // The two text kinds come first, followed by the OtherKinds keys, so SelectedIndex 0
            // below makes Text the starting kind.
            _kindComboBox.Items.AddRange(OtherKinds.Keys.Cast<object>().ToArray());
            _kindComboBox.SelectedIndex = 0;
            // The handler is attached after the starting selection is set, so EnableEditors does
            // not run for it. All editors start enabled, which is correct for the Text kind.
            _kindComboBox.SelectedIndexChanged += (sender, e) => EnableEditors();
            AddEditor("Kind", _kindComboBox, 12, top);
            _textTextBox = new TextBox { Name = "textTextBox", Width = 300 };
            AddEditor("Text or pattern", _textTextBox, 216, top);

            top += 50;
            _codesTextBox = new TextBox { Name = "codesTextBox", Width = 190 };
            AddEditor("Exemption codes", _codesTextBox, 12, top);
            _matchCaseCheckBox = new OdlCheckBox { Name = "matchCaseCheckBox", Text = "Match case", AutoSize = true, Location = new Point(216, top + 20) };
            _wholeWordCheckBox = new OdlCheckBox { Name = "wholeWordCheckBox", Text = "Whole word", AutoSize = true, Location = new Point(336, top + 20) };
            Controls.Add(_matchCaseCheckBox);
            Controls.Add(_wholeWordCheckBox);

            top += 56;
            AddButton("Add", DialogResult.None, 12, top, OdlButtonGroup.Secondary).Click += AddButton_Click;
            AddButton("Update", DialogResult.None, 98, top, OdlButtonGroup.Secondary).Click += UpdateButton_Click;
            AddButton("Remove", DialogResult.None, 184, top, OdlButtonGroup.Secondary).Click += RemoveButton_Click;
            AddButton("Import CSV...", DialogResult.None, 270, top, OdlButtonGroup.Secondary).Click += ImportCsvButton_Click;
            _templateComboBox = new ComboBox { Name = "templateComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 180, DisplayMember = "Name" };
            // The label sits at top - 20, and AddEditor puts the combo box 18 pixels lower at top
            // - 2, roughly level with the buttons in this row.
            AddEditor("Template", _templateComboBox, 448, top - 20);

            top += 44;
            AddButton("Help", DialogResult.None, 12, top, OdlButtonGroup.Secondary).Click += (sender, e) => _documentManager.ShowHelpTopics();
            var ok = AddButton("OK", DialogResult.OK, 462, top, OdlButtonGroup.Primary);
            var cancel = AddButton("Cancel", DialogResult.Cancel, 548, top, OdlButtonGroup.Secondary);
            // OK and Cancel close the dialog through their DialogResult values. The four list
            // buttons use None, so clicking them leaves the dialog open.
            AcceptButton = ok;
            CancelButton = cancel;

            // Loading comes last because ShowTargets fills the list view and combo box, which must
            // exist by then.
            ShowTargets(SearchTargetsHelper.GetStickySearchTargets(), SearchTargetsHelper.GetStickyTemplate());
        }

        /// <summary>
        /// The working list that every button edits in place. It is the value callers read after
        /// OK.
        /// </summary>
        public List<SearchTarget> SearchTargets { get; } = new List<SearchTarget>();

        /// <summary>The template chosen, or null for none.</summary>
        public Template Template => _templateComboBox.SelectedItem as Template;

        /// <summary>
        /// Replaces the working list and then refills the template combo box. If none of the stored
        /// templates has the given template's ID, that template is appended, so a sticky template
        /// that is no longer stored can still be selected and kept. Selection matches by ID,
        /// because the given object need not be the same instance as the one in the list.
        /// </summary>
        private void ShowTargets(List<SearchTarget> searchTargets, Template template)
        {
            SearchTargets.Clear();
            SearchTargets.AddRange(searchTargets);
            RefreshList();

            // A null result from GetAll is treated as an empty list.
            var templates = TemplateHelper.GetAll() ?? new List<Template>();
            if (template != null && templates.All(t => t.Id != template.Id))
            {
                templates.Add(template);
            }
            _templateComboBox.Items.Clear();
            // Index 0 is a plain string, so Template (an "as Template" cast) returns null whenever
            // it is selected.
            _templateComboBox.Items.Add(TemplateHelper.NoTemplateName);
            _templateComboBox.Items.AddRange(templates.Cast<object>().ToArray());
            // First cannot fail here, because a template missing by ID was added above. With a
            // null template, SelectedItem becomes null and the check below falls back to index 0,
            // the no-template entry.
            _templateComboBox.SelectedItem = template == null ? null : templates.First(t => t.Id == template.Id);
            if (_templateComboBox.SelectedItem == null)
            {
                _templateComboBox.SelectedIndex = 0;
            }
        }

        private void RefreshList()
        {
            // Clearing and re-adding every row keeps the rows in list order, but it also drops the
            // selection.
            _targetsListView.Items.Clear();
            foreach (var target in SearchTargets)
            {
                _targetsListView.Items.Add(new ListViewItem(new[] { GetKind(target), GetText(target), GetCodes(target) }) { Tag = target });
            }
        }

        /// <summary>
        /// Returns the kind name to show for a target: Text or Regular expression by type, and for
        /// every other kind its Name, which for targets made here is the OtherKinds key that
        /// created them.
        /// </summary>
        private static string GetKind(SearchTarget target)
        {
            if (target is PlainTextSearchTarget)
            {
                return TextKind;
            }
            return target is CustomRegexSearchTarget ? RegexKind : target.Name;
        }

        /// <summary>
        /// Only plain-text and custom-regex targets have text to show. A regex target shows its
        /// RegularExpression, and every other kind shows an empty string.
        /// </summary>
        private static string GetText(SearchTarget target)
        {
            if (target is PlainTextSearchTarget plainText)
            {
                return plainText.PlainTextTarget;
            }
            return target is CustomRegexSearchTarget ? target.RegularExpression : "";
        }

        /// <summary>
        /// Joins the codes with comma and space, for example codes A and B show as "A, B".
        /// MakeTarget splits that text on commas and trims it, so the codes survive a round trip,
        /// but their descriptions are not shown and come back empty.
        /// </summary>
        private static string GetCodes(SearchTarget target)
        {
            return string.Join(", ", target.ExemptionCodes.Select(code => code.Code));
        }

        /// <summary>The target described by the editors, or null (after telling the user) if it cannot be made.</summary>
        private SearchTarget MakeTarget(Guid id, bool showLine)
        {
            var kind = (string)_kindComboBox.SelectedItem;
            var text = _textTextBox.Text;
            // Splits on commas, trims each piece and drops empty ones, so " A, ,B," gives the two
            // codes A and B, and a blank box gives none. Each code gets an empty description.
            var codes = _codesTextBox.Text.Split(',').Select(code => code.Trim()).Where(code => code.Length > 0)
                                      .Select(code => new ExemptionCode(code, "")).ToList();
            // An ArgumentException from a constructor is shown to the user and turned into a null
            // result. Any other exception reaches the calling handler.
            try
            {
                switch (kind)
                {
                    case TextKind:
                        return new PlainTextSearchTarget(id, text, _matchCaseCheckBox.Checked, _wholeWordCheckBox.Checked, codes, showLine);
                    case RegexKind:
                        // The text is passed as both of the first two string arguments. The
                        // whole-word box is not used for this kind.
                        return new CustomRegexSearchTarget(id, text, text, _matchCaseCheckBox.Checked, codes, showLine);
                    default:
                        // Every combo box entry after the first two is an OtherKinds key. The
                        // factories take no text or case options, so the text box and both check
                        // boxes are ignored for these kinds.
                        return OtherKinds[kind](id, codes, showLine);
                }
            }
            catch (ArgumentException ex)
            {
                _notifier.ShowError(Text, ex, "Please give the text or a valid pattern of the redaction target.");
                return null;
            }
        }

        /// <summary>
        /// Puts the label at (left, top) and the editor 18 pixels below it. The constructor's row
        /// steps leave room for both.
        /// </summary>
        private void AddEditor(string label, Control editor, int left, int top)
        {
            Controls.Add(new OdlLabel { Text = label, Location = new Point(left, top), AutoSize = true });
            editor.Location = new Point(left, top + 18);
            Controls.Add(editor);
        }

        private OdlButton AddButton(string text, DialogResult result, int left, int top, OdlButtonGroup group)
        {
            var button = new OdlButton
            {
                Text = text,
                DialogResult = result,
                OdlButtonGroup = group,
                Size = new Size(80, 28),
                Location = new Point(left, top)
            };
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// OtherKinds targets take no text or options, so their editors are disabled. Any values
        /// left in them stay in place, but MakeTarget ignores them.
        /// </summary>
        private void EnableEditors()
        {
            var kind = (string)_kindComboBox.SelectedItem;
            _textTextBox.Enabled = kind == TextKind || kind == RegexKind;
            _matchCaseCheckBox.Enabled = _textTextBox.Enabled;
            _wholeWordCheckBox.Enabled = kind == TextKind;
        }

        /// <summary>
        /// Copies the selected target into the editors so that Update starts from its current
        /// values. With nothing selected, the editors keep what they had. Setting the kind here
        /// also runs EnableEditors whenever the index changes.
        /// </summary>
        private void TargetsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_targetsListView.SelectedItems.Count == 0)
            {
                return;
            }

            var target = (SearchTarget)_targetsListView.SelectedItems[0].Tag;
            _kindComboBox.SelectedItem = GetKind(target);
            _textTextBox.Text = GetText(target);
            _codesTextBox.Text = GetCodes(target);
            // Match case comes from whichever of the two text types the target is. Any other kind
            // clears both boxes.
            _matchCaseCheckBox.Checked = target is PlainTextSearchTarget plainText ? plainText.IsCaseSensitive
                : target is CustomRegexSearchTarget regex && regex.IsCaseSensitive;
            _wholeWordCheckBox.Checked = target is PlainTextSearchTarget wholeWord && wholeWord.MatchWholeWord;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // A new target gets a fresh ID with show-line turned on, whereas Update keeps both
            // from the old target.
            var target = MakeTarget(Guid.NewGuid(), true);
            if (target != null)
            {
                SearchTargets.Add(target);
                RefreshList();
            }
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            if (_targetsListView.SelectedItems.Count == 0)
            {
                return;
            }

            var old = (SearchTarget)_targetsListView.SelectedItems[0].Tag;
            // Keeping the old ID and show-line flag makes the replacement stand in for the old
            // target. It goes into the same list position, found with IndexOf on the row's Tag.
            var target = MakeTarget(old.Id, old.ShowLine);
            if (target != null)
            {
                SearchTargets[SearchTargets.IndexOf(old)] = target;
                RefreshList();
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            if (_targetsListView.SelectedItems.Count == 0)
            {
                return;
            }

            // Removes the target held in the selected row's Tag, then rebuilds the rows.
            SearchTargets.Remove((SearchTarget)_targetsListView.SelectedItems[0].Tag);
            RefreshList();
        }

        private void ImportCsvButton_Click(object sender, EventArgs e)
        {
            // The file dialog is disposed when the using block ends. Its filter offers CSV files
            // first, then all files.
            using (var dialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    ImportCsv(dialog.FileName);
                }
            }
        }

        /// <summary>Adds the targets of a CSV file of <c>text,code[,flags]</c> lines.</summary>
        private void ImportCsv(string filePath)
        {
            try
            {
                // The helper receives the notifier along with the reader, and the targets it
                // produces are appended after the existing ones without any check for duplicates.
                // A missing file or folder raises a subclass of IOException, so it is reported by
                // the catch below.
                var helper = new SearchTargetCsvHelper(new StreamReader(filePath), _notifier);
                SearchTargets.AddRange(helper.SearchTargets);
                Log.Info($"Imported {helper.SearchTargets.Count} redaction targets from \"{filePath}\"");
                RefreshList();
            }
            catch (IOException ex)
            {
                _notifier.ShowError(Text, ex, $"Failed to read \"{filePath}\".");
            }
        }
    }
}
