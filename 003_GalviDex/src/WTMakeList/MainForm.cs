/*
 * Edits the header of an imported tool list before it is stored in ToolLists, sharing all data
 * through the static modmain. Form1Init reads the configuration and imports the file named on the
 * command line into modmain's fields; PopulateControls copies those fields into the boxes and
 * resolves the material, so it belongs after the import; btnOK_Click writes the edited texts back
 * to modmain and inserts or updates the ToolLists row.
 */
namespace WTMakeList
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using GalviDex.Base;

	/// <summary>
	/// Shows the tool list header of the imported file. OK creates or updates the ToolLists row,
	/// Cancel stops the import.
	/// </summary>
	public class MainForm : Form
	{
		private readonly WTLanguage _lang;
		private readonly TextBox txtIdent = new TextBox();
		private readonly TextBox txtDescript = new TextBox();
		private readonly TextBox txtNCP = new TextBox();
		private readonly TextBox txtWho = new TextBox();
		private readonly TextBox txtOrder = new TextBox();
		private readonly TextBox txtMachine = new TextBox() { ReadOnly = true };
		private readonly TextBox txtMaterial = new TextBox() { ReadOnly = true };
		/// <summary>
		/// OK carries no DialogResult of its own; the dialog closes only at the end of btnOK_Click,
		/// so a return before that leaves it open.
		/// </summary>
		public readonly Button btnOK = new Button();
		private readonly Button btnCancel = new Button() { DialogResult = DialogResult.Cancel };

		public MainForm(WTLanguage lang)
		{
			_lang = lang;
			Text = GetText(40, "mainform_title");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			// Two columns, so each AddRow fills one row with its label and box in call order, and
			// the two buttons end up side by side in the last row.
			var layout = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			AddRow(layout, 41, "mainform_ident", txtIdent);
			AddRow(layout, 42, "mainform_descript", txtDescript);
			AddRow(layout, 43, "mainform_ncp", txtNCP);
			AddRow(layout, 44, "mainform_who", txtWho);
			AddRow(layout, 45, "mainform_order", txtOrder);
			AddRow(layout, 46, "mainform_machine", txtMachine);
			AddRow(layout, 47, "mainform_material", txtMaterial);
			btnOK.Text = GetText(48, "mainform_ok");
			btnCancel.Text = GetText(49, "mainform_cancel");
			btnOK.Click += btnOK_Click;
			layout.Controls.Add(btnOK);
			layout.Controls.Add(btnCancel);
			Controls.Add(layout);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Takes message msgId of _lang and falls back to the resource text of resKey when that
		/// message is missing or empty.
		/// </summary>
		private string GetText(int msgId, string resKey) => _lang.GetMsgSafe(msgId, modmain.GetResMessage(resKey));

		private void AddRow(TableLayoutPanel layout, int msgId, string resKey, TextBox box)
		{
			box.Width = 300;
			layout.Controls.Add(new Label() { Text = GetText(msgId, resKey), AutoSize = true, Anchor = AnchorStyles.Left });
			layout.Controls.Add(box);
		}

		/// <summary>
		/// Reads WT-MakeList.cfg and imports the .tls file named on the command line.
		/// </summary>
		public void Form1Init()
		{
			modmain.GetCfgSettings();
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length < 2)
			{
				return;
			}

			modmain.ImpFile = args[1];
			// The full path resolves a relative argument against the current folder, e.g. list.tls
			// started in C:\Work gives C:\Work.
			modmain.ImpPfad = Path.GetDirectoryName(Path.GetFullPath(args[1]));
			modmain.import(modmain.ImpFile);
		}

		/// <summary>
		/// A missing lookup value stays null, which btnOK_Click sends as NULL; any other value is
		/// converted to int.
		/// </summary>
		private static int? ToNr(object value) => value == null ? (int?)null : Convert.ToInt32(value);

		/// <summary>
		/// Shows the list header read from the file; the material is found by its DATOS material
		/// code, else by its norm value.
		/// </summary>
		public void PopulateControls()
		{
			txtIdent.Text = modmain.L_ID;
			txtDescript.Text = modmain.ToolListsDescript;
			txtNCP.Text = modmain.ToolListsNCP;
			txtWho.Text = modmain.ToolListsWho;
			txtOrder.Text = modmain.ToolListsOrder;
			txtMachine.Text = string.IsNullOrEmpty(modmain.MachineName) ? modmain.MachineNR : modmain.MachineName;

			// The DATOS code wins over the norm; with neither, MaterialNr and MaterialClassNr keep
			// the values they had.
			if (!string.IsNullOrEmpty(modmain.DATOSMaterialCode))
			{
				modmain.MaterialNr = ToNr(modmain.GetMat(modmain.DATOSMaterialCode, "NR"));
				modmain.MaterialClassNr = ToNr(modmain.GetMat(modmain.DATOSMaterialCode, "MATCLASSNR"));
			}
			else if (!string.IsNullOrEmpty(modmain.MaterialNorm))
			{
				modmain.MaterialNr = ToNr(modmain.GetMatValueFromNormValue(modmain.MaterialNorm, modmain.MaterialNormValue, "NR"));
				modmain.MaterialClassNr = ToNr(modmain.GetMatValueFromNormValue(modmain.MaterialNorm, modmain.MaterialNormValue, "MATCLASSNR"));
			}

			// Trim drops the joining space when one part is empty, so a material with only the
			// description C45 shows C45.
			txtMaterial.Text = $"{modmain.GetMatValue(modmain.MaterialNr, "DESCRIPTION")} {modmain.GetMatValue(modmain.MaterialNr, "NORMVALUE")}".Trim();
		}

		/// <summary>
		/// Takes the fields back, cut to their column sizes, and creates the ToolLists row when the
		/// ident is new or updates it.
		/// </summary>
		public void btnOK_Click(object sender, EventArgs e)
		{
			modmain.L_ID = modmain.CheckLength(txtIdent.Text, modmain.ToolListsColumnSizes["Ident"]);
			modmain.ToolListsDescript = modmain.CheckLength(txtDescript.Text, modmain.ToolListsColumnSizes["Descript"]);
			modmain.ToolListsNCP = modmain.CheckLength(txtNCP.Text, modmain.ToolListsColumnSizes["NCP"]);
			modmain.ToolListsWho = modmain.CheckLength(txtWho.Text, modmain.ToolListsColumnSizes["Who"]);
			modmain.ToolListsOrder = modmain.CheckLength(txtOrder.Text, modmain.ToolListsColumnSizes["Order"]);

			string sql;
			if (modmain.GetToolListsNrByIdent(modmain.L_ID, out int nr))
			{
				// order is quoted because ORDER is a reserved word in SQL.
				sql = "UPDATE ToolLists SET Descript=@Descript, NCP=@NCP, Who=@Who, \"order\"=@Order, MachineNr=@MachineNr, MaterialNr=@MaterialNr, MatClassNr=@MatClassNr WHERE Nr=@Nr;";
			}
			else
			{
				// Only a user allowed to create tool lists gets a new row; otherwise the dialog
				// stays open with nothing saved.
				if (!modmain.WTUserCanCreateToolList())
				{
					return;
				}

				// COALESCE gives the first list of an empty table Nr 1; otherwise it is the
				// largest Nr plus one.
				nr = modmain.WTDP.GetScalar<int>("SELECT COALESCE(MAX(Nr), 0) + 1 FROM ToolLists;");
				sql = "INSERT INTO ToolLists (Nr, Ident, Descript, NCP, Who, \"order\", MachineNr, MaterialNr, MatClassNr) VALUES (@Nr, @Ident, @Descript, @NCP, @Who, @Order, @MachineNr, @MaterialNr, @MatClassNr);";
			}

			// One parameter set serves both statements; the UPDATE does not reference @Ident, so
			// an existing list keeps its ident, and a non-numeric MachineNR goes in as NULL.
			modmain.WTDP.ExecuteNonQuery(sql,
				new string[] { "@Nr", "@Ident", "@Descript", "@NCP", "@Who", "@Order", "@MachineNr", "@MaterialNr", "@MatClassNr" },
				new object[] { nr, modmain.L_ID, modmain.ToolListsDescript, modmain.ToolListsNCP, modmain.ToolListsWho, modmain.ToolListsOrder,
					int.TryParse(modmain.MachineNR, out int machineNr) ? machineNr : (int?)null, modmain.MaterialNr, modmain.MaterialClassNr });
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
