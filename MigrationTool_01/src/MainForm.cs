/*
 * Builds a fixed-layout Windows form that takes an export folder, a server address, a database
 * name, an image folder and two options, and starts one of two imports from its buttons. Each
 * click handler first resets the shared progress bar's Maximum. It then calls the import directly
 * with the field texts, the check states and the progress bar and label, which the import can
 * update. The finished text is set only once that call returns.
 */
using System;
using System.Windows.Forms;

namespace MigrationTool_01
{
    public class MainForm : Form
    {
        private TextBox xmlFilePath = new TextBox();
        private TextBox DataSource = new TextBox();
        private TextBox dbName = new TextBox();
        private TextBox imageSourcePath = new TextBox();
        private CheckBox clearDatabase = new CheckBox();
        private CheckBox delTempResources = new CheckBox();
        private ProgressBar progressBar = new ProgressBar();
        private Label progressLabel = new Label();
        private Button welsaRixButton = new Button();
        private Button rfButton = new Button();

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows are stacked downward through y, which starts at 10 and grows by 30 for each
        /// AddField or AddRow call. Its final value places the button row and sets the window
        /// height.
        /// </summary>
        private void InitializeComponent()
        {
            int y = 10;
            AddField("Export folder", xmlFilePath, ref y);
            AddField("Server", DataSource, ref y);
            AddField("Database (RF)", dbName, ref y);
            AddField("Image folder (RF)", imageSourcePath, ref y);
            DataSource.Text = "127.0.0.1,14330";
            dbName.Text = "gartevio";
            AddRow(clearDatabase, "Clear database and create temporary resources", ref y);
            AddRow(delTempResources, "Delete temporary resources when done", ref y);
            AddRow(progressBar, "", ref y);
            AddRow(progressLabel, "", ref y);
            welsaRixButton.Text = "Import WelsaRix 4370";
            welsaRixButton.SetBounds(10, y, 200, 25);
            welsaRixButton.Click += new EventHandler(welsaRixButton_Click);
            rfButton.Text = "Import RF";
            rfButton.SetBounds(220, y, 200, 25);
            rfButton.Click += new EventHandler(rfButton_Click);
            Controls.Add(welsaRixButton);
            Controls.Add(rfButton);
            Text = "Migration Tool";
            ClientSize = new System.Drawing.Size(540, y + 40);
        }

        private void AddField(string caption, TextBox box, ref int y)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(10, y + 3, 120, 20);
            box.SetBounds(140, y, 390, 20);
            Controls.Add(label);
            Controls.Add(box);
            y += 30;
        }

        private void AddRow(Control control, string text, ref int y)
        {
            control.Text = text;
            control.SetBounds(10, y, 520, 22);
            Controls.Add(control);
            y += 30;
        }

        private void welsaRixButton_Click(object sender, EventArgs e)
        {
            progressBar.Maximum = 100; // the last stage of an earlier import may have left a Maximum below 5
            new ImportWelsaRix().ImportSourceWelsaRix(xmlFilePath.Text, DataSource.Text, progressBar, progressLabel, clearDatabase.Checked, delTempResources.Checked);
            progressLabel.Text = "Import finished.";
        }

        private void rfButton_Click(object sender, EventArgs e)
        {
            progressBar.Maximum = 100;
            new ImportRF().ImportSourceRF(xmlFilePath.Text, DataSource.Text, dbName.Text, progressBar, progressLabel, clearDatabase.Checked, delTempResources.Checked, imageSourcePath.Text);
            progressLabel.Text = "Import finished.";
        }
    }
}
