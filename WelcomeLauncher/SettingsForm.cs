/*
 * Builds a settings dialog from the static properties of Settings by reflection. The Groups table
 * names each tab and its settings, and AddEditor gives each setting an editor suited to its type
 * and keeps it in _editors. On OK, OkButton_Click checks the default input folder, then reads
 * every editor back through GetEditorValue and writes only the values that differ. Nothing is
 * written before OK, so Cancel leaves all settings as they were, and the tab open at OK is shown
 * again next time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using OCL_UI;
using RapidRedact;

namespace WelcomeLauncher
{
    /// <summary>
    /// The settings dialog: one page a group of settings, one editor a setting (check box, list of
    /// values, text or number, after the setting's type). OK saves the changed settings to
    /// <see cref="Settings"/>; the page shown is the sticky "Selected settings group".
    /// </summary>
    public class SettingsForm : OdlForm
    {
        /// <summary>
        /// The first entry of each row is the tab title, which also becomes the page's Name and the
        /// value kept in _selectedGroup. The other entries are Settings property names, laid out
        /// top to bottom in this order.
        /// </summary>
        private static readonly string[][] Groups =
        {
            new[] { "General", nameof(Settings.LightTheme), nameof(Settings.LoggingLevel), nameof(Settings.RedactLanguageLocaleCode),
                nameof(Settings.RememberWindowPositions), nameof(Settings.ShowOpenDialogAfterRedaction) },
            new[] { "Default Folders", nameof(Settings.DefaultFoldersEnabled), nameof(Settings.DefaultFoldersInputFolderPath),
                nameof(Settings.DefaultFoldersRedactedOutputFolderPath), nameof(Settings.DefaultFoldersDeleteInputFiles) },
            new[] { "Output", nameof(Settings.AutoFinalise), nameof(Settings.OpenRedactedOutput) }
        };

        private readonly StickyString _selectedGroup = new StickyString("Selected settings group", "General");
        private readonly Dictionary<PropertyInfo, Control> _editors = new Dictionary<PropertyInfo, Control>();
        private readonly DocumentManagerInvocation _documentManager;
        private readonly TabControl _tabControl;

        public SettingsForm(Trapeze trapeze, TrapezePlugin trapezePlugin, DocumentManagerInvocation documentManager)
        {
            _documentManager = documentManager;

            Text = "Settings";
            Sizable = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 360);

            _tabControl = new TabControl { Name = "groupsTabControl", Location = new Point(12, 12), Size = new Size(536, 290) };
            foreach (var group in Groups)
            {
                var page = new TabPage(group[0]) { Name = group[0], BackColor = Theme.Current.Layer1BGC };
                for (int i = 1; i < group.Length; i++)
                {
                    // Rows are 34 pixels apart, starting at 12: the third setting of a group (i =
                    // 3) sits at 12 + 2 * 34 = 80.
                    AddEditor(page, typeof(Settings).GetProperty(group[i]), 12 + (i - 1) * 34);
                }
                _tabControl.TabPages.Add(page);
            }
            Controls.Add(_tabControl);

            // The string indexer gives null when no page has that Name, so an unknown stored group
            // leaves the first tab selected.
            var selected = _tabControl.TabPages[_selectedGroup.Value];
            if (selected != null)
            {
                _tabControl.SelectedTab = selected;
            }

            // Help and OK have DialogResult.None so that clicking them does not close the dialog;
            // OK closes it itself once its check passes.
            var help = AddButton("Help", DialogResult.None, 12, OdlButtonGroup.Secondary);
            help.Click += (sender, e) => _documentManager.ShowHelpTopics();
            var ok = AddButton("OK", DialogResult.None, 382, OdlButtonGroup.Primary);
            ok.Click += OkButton_Click;
            var cancel = AddButton("Cancel", DialogResult.Cancel, 468, OdlButtonGroup.Secondary);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>True if OK changed the theme (it is applied to windows when they are next started).</summary>
        public bool ThemeChanged { get; private set; }

        private void AddEditor(TabPage page, PropertyInfo property, int top)
        {
            var type = property.PropertyType;
            // GetValue(null) works only for static properties, so every name in Groups must be a
            // static property of Settings.
            var value = property.GetValue(null);
            Control editor;
            if (type == typeof(bool))
            {
                editor = new OdlCheckBox { Text = GetLabel(property), Checked = (bool)value, AutoSize = true };
            }
            else
            {
                page.Controls.Add(new OdlLabel { Text = GetLabel(property), Location = new Point(12, top + 3), Size = new Size(250, 20) });
                if (type.IsEnum)
                {
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
                    combo.Items.AddRange(Enum.GetNames(type).Cast<object>().ToArray());
                    // The list holds the enum's names as strings and selects the current value by
                    // its name; GetEditorValue parses the chosen name back.
                    combo.SelectedItem = value.ToString();
                    editor = combo;
                }
                else if (type == typeof(int))
                {
                    // NumericUpDown's default range is 0 to 100, so the maximum is raised; the
                    // minimum stays 0, so a stored value must not be negative.
                    editor = new NumericUpDown { Maximum = int.MaxValue, Value = (int)value, Width = 240 };
                }
                else
                {
                    editor = new TextBox { Text = (string)value, Width = 240 };
                }
            }

            editor.Name = property.Name;
            // Check boxes carry their own text and sit at the left margin; other editors sit at x
            // 270, to the right of their 250-pixel label at x 12.
            editor.Location = new Point(type == typeof(bool) ? 12 : 270, top);
            page.Controls.Add(editor);
            _editors.Add(property, editor);
        }

        /// <summary>The setting's name in words: "DefaultFoldersEnabled" is "Default folders enabled".</summary>
        private static string GetLabel(PropertyInfo property)
        {
            // A space goes at each lower-to-upper boundary, then everything after the first letter
            // is lowered: RedactLanguageLocaleCode gives "Redact language locale code".
            var words = Regex.Replace(property.Name, "(?<=[a-z])(?=[A-Z])", " ");
            return words[0] + words.Substring(1).ToLowerInvariant();
        }

        private OdlButton AddButton(string text, DialogResult result, int left, OdlButtonGroup group)
        {
            var button = new OdlButton
            {
                Text = text,
                DialogResult = result,
                OdlButtonGroup = group,
                Size = new Size(80, 28),
                Location = new Point(left, 318)
            };
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Each cast assumes the editor that AddEditor made for the same type, so both methods must
        /// branch on type in the same way.
        /// </summary>
        private static object GetEditorValue(Type type, Control editor)
        {
            if (type == typeof(bool))
            {
                return ((CheckBox)editor).Checked;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, (string)((ComboBox)editor).SelectedItem);
            }
            if (type == typeof(int))
            {
                // Value is a decimal; casting it to int lets Equals in OkButton_Click match the
                // stored boxed int.
                return (int)((NumericUpDown)editor).Value;
            }
            return editor.Text;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The default folders are used as they are set here, so the input folder must exist
            var inputFolder = _editors.First(p => p.Key.Name == nameof(Settings.DefaultFoldersInputFolderPath)).Value.Text;
            // The check uses the editors' current values, so unticking Enabled in the same dialog
            // skips it; an empty path fails Directory.Exists.
            var enabled = (CheckBox)_editors.First(p => p.Key.Name == nameof(Settings.DefaultFoldersEnabled)).Value;
            if (enabled.Checked && !Directory.Exists(inputFolder))
            {
                // Showing the page with the problem and returning without a DialogResult keeps the
                // dialog open with nothing saved.
                _tabControl.SelectedTab = _tabControl.TabPages["Default Folders"];
                OdlMessageBox.Show(this, $"The input folder \"{inputFolder}\" does not exist.", "Default Folders",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            foreach (var pair in _editors)
            {
                var value = GetEditorValue(pair.Key.PropertyType, pair.Value);
                // Boxed values are compared, so unchanged settings are neither logged nor written.
                if (Equals(value, pair.Key.GetValue(null)))
                {
                    continue;
                }

                Log.Info($"Setting {pair.Key.Name} changed to \"{value}\"");
                pair.Key.SetValue(null, value);
                if (pair.Key.Name == nameof(Settings.LightTheme))
                {
                    ThemeChanged = true;
                }
            }

            // Setting DialogResult is what closes the modal dialog; the open tab is stored first
            // so that it is reselected next time.
            _selectedGroup.Value = _tabControl.SelectedTab.Name;
            DialogResult = DialogResult.OK;
        }
    }
}
