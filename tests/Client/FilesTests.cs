using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class FilesTests
	{
		internal static readonly string[] FileListArguments = DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/FIL1" }).ToArray();
		private static int stage;

		// the same in the test's and the program's domain
		private static readonly string folder = Path.Combine(Path.GetTempPath(), "allalio-files-test");
		private static readonly string big = Path.Combine(folder, "big.bin");
		private static readonly string small = Path.Combine(folder, "notes.txt");
		private static readonly string saved = Path.Combine(folder, "saved.txt");
		private static readonly string savedRenamed = Path.Combine(folder, "saved renamed.txt");
		// where the program's file watcher writes the files it opens
		private static readonly string OpenedFolder = Path.Combine(Path.GetTempPath(), "AllalioOpenedFiles");

		/// <summary>The open file dialog (under Mono a modal form of its own).</summary>
		internal static Form FileDialog()
		{
			return ProgramDomain.VisibleForms().LastOrDefault(i => i.Modal && i.GetType().Name == "DialogForm");
		}

		/// <summary>
		/// Types the path into the file dialog and clicks its button, once the step has returned; false while the button
		/// cannot take the click (the dialog is still being laid out).
		/// </summary>
		internal static bool Choose(Form dialog, string path)
		{
			var button = ProgramDomain.AllControls(dialog).OfType<Button>().First(i => i.Text == "Open" || i.Text == "Save");
			if (!button.CanSelect)
				return false;
			ProgramDomain.Shown(ProgramDomain.AllControls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown)).Text = path;
			ProgramDomain.Later(dialog, button.PerformClick);
			return true;
		}

		// CC5, CC6, CC24: Create → File asks for a file; one larger than MaxFileSize (10 MB) is refused with the code's
		// message, a small one is stored; a Filter that hid the first file, cleared, shows it in its place again. Open File
		// writes its bytes into the copy it opens (no program opens it here: its error shows), Save File... into the path the
		// user chooses. A stored file renamed in its form keeps its content; a new file renamed before OK is refused.
		[Fact]
		public void AFileIsAttachedOpenedAndSaved()
		{
			Directory.CreateDirectory(folder);
			if (Directory.Exists(OpenedFolder))
				Directory.Delete(OpenedFolder, true);
			using (var stream = File.Create(big))
				stream.SetLength(11 * 1048576);
			File.WriteAllText(small, "Small notes");
			try
			{
				using (var program = new ProgramDomain())
				{
					program.Run("Allalio.Bf.Client.App.exe", FileListArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						var grid = DetailViewTests.Grid();
						var dialog = DetailViewTests.Dialog();
						var files = FileDialog();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && window != null && window.Text == "File" && grid != null && ProgramDomain.Item(window, "Create") != null)
						{
							CreateFile(window);
							stage = 2;
						}
						else if (stage == 2 && files != null && Choose(files, big))
						{
							ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("refused", MainWindowTests.Texts(form)));
							stage = 3;
						}
						else if (stage == 3 && files != null && Refused() && Choose(files, small))
							stage = 4;
						else if (stage == 4 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
						{
							ProgramDomain.Record("attached", dialog.Text + " " + DetailViewTests.Editor(dialog, "Name").Text);
							ProgramDomain.ClickButton("OK");
							stage = 5;
						}
						else if (stage == 5 && DetailViewTests.DialogEnded && grid.RowCount == 2 && MainViewSwitchTests.Filter(window, "[Name] = 'notes.txt'"))
						{
							ProgramDomain.Record("listed", string.Join(", ", ProgramDomain.Column(grid, "Name")));
							stage = 50;
						}
						else if (stage == 50 && grid.RowCount == 1 && MainViewSwitchTests.Filter(window, ""))
							stage = 51;
						else if (stage == 51 && grid.RowCount == 2)
						{
							ProgramDomain.Record("widened", string.Join(", ", ProgramDomain.Column(grid, "Name")));
							ProgramDomain.Shown(grid).CurrentCell = grid.Rows[1].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
							stage = 6;
						}
						else if (stage == 6 && ProgramDomain.Item(window, "Open File") != null)
						{
							// no program here opens a .txt file: the user is told why
							ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("open error", MainWindowTests.Texts(form)));
							ProgramDomain.Click(window, "Open File");
							stage = 7;
						}
						else if (stage == 7 && Opened() != null && AppDomain.CurrentDomain.GetData("recorded:open error") != null)
						{
							ProgramDomain.Record("opened", File.ReadAllText(Opened()));
							window.BeginInvoke((Action)(() => ProgramDomain.Click(window, "Save File...")));
							stage = 8;
						}
						else if (stage == 8 && files != null && Choose(files, saved))
							stage = 9;
						else if (stage == 9 && File.Exists(saved))
						{
							ProgramDomain.Record("saved", File.ReadAllText(saved));
							ProgramDomain.OnRow(grid, 0);
							stage = 10;
						}
						else if (stage == 10 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "readme.txt")
						{
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "readme renamed.txt";
							stage = 11;
						}
						else if (stage == 11 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.ClickButton("OK"))
							stage = 12;
						else if (stage == 12 && DetailViewTests.DialogEnded && ProgramDomain.Column(grid, "Name")[0] == "readme renamed.txt")
						{
							ProgramDomain.Shown(grid).CurrentCell = grid.Rows[0].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
							window.BeginInvoke((Action)(() => ProgramDomain.Click(window, "Save File...")));
							stage = 13;
						}
						else if (stage == 13 && files != null && Choose(files, savedRenamed))
							stage = 14;
						else if (stage == 14 && File.Exists(savedRenamed))
						{
							ProgramDomain.Record("renamed", File.ReadAllText(savedRenamed));
							CreateFile(window);
							stage = 15;
						}
						else if (stage == 15 && files != null && Choose(files, small))
							stage = 16;
						else if (stage == 16 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
						{
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "other.txt";
							stage = 17;
						}
						else if (stage == 17 && ProgramDomain.ClickButton("OK"))
							stage = 18;
						// the message over the form
						else if (stage == 18 && ProgramDomain.VisibleForms().Length == 3 && ProgramDomain.ClickButton("OK", form => ProgramDomain.Record("new renamed", MainWindowTests.Texts(form))))
							stage = 19;
						else if (stage == 19 && ProgramDomain.VisibleForms().Length == 2 && ProgramDomain.ClickButton("Cancel"))
							stage = 20;
						else if (stage == 20 && DetailViewTests.DialogEnded && ProgramDomain.Click(window, "Refresh"))
							stage = 21;
						else if (stage == 21 && ProgramDomain.VisibleForms().Length == 1)
						{
							ProgramDomain.Record("kept", string.Join(", ", ProgramDomain.Column(grid, "Name")));
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});

					Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
					Assert.Equal("App InvalidFileSizeFileSize 10", program.Recorded<string>("refused"));
					Assert.Equal("File [EditMode_New] notes.txt", program.Recorded<string>("attached"));
					Assert.Equal("readme.txt, notes.txt", program.Recorded<string>("listed"));
					// the row a filter hid comes back in its own place
					Assert.Equal("readme.txt, notes.txt", program.Recorded<string>("widened"));
					Assert.Equal("Small notes", program.Recorded<string>("opened"));
					Assert.Equal("App Access denied", program.Recorded<string>("open error"));
					Assert.Equal("Small notes", program.Recorded<string>("saved"));
					// a stored file renamed in its form keeps its content; a new one renamed before its first save is refused
					Assert.Equal("Read me.", program.Recorded<string>("renamed"));
					Assert.Equal("App FileName: FileNameIsEmptyOrFileDoesntExists", program.Recorded<string>("new renamed"));
					Assert.Equal("readme renamed.txt, notes.txt", program.Recorded<string>("kept"));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>Create → File, once the step has returned (the file dialog it opens is modal).</summary>
		private static void CreateFile(Form window)
		{
			var create = (ToolStripDropDownItem)ProgramDomain.Item(window, "Create");
			create.ShowDropDown();
			create.HideDropDown();
			window.BeginInvoke((Action)create.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "File").PerformClick);
		}

		/// <summary>The copy of the stored notes.txt that Open File wrote for its program, else null.</summary>
		private static string Opened()
		{
			return Directory.Exists(OpenedFolder) ? Directory.GetFiles(OpenedFolder, "notes.txt", SearchOption.AllDirectories).FirstOrDefault() : null;
		}

		/// <summary>True once the refusal of the large file has been answered.</summary>
		private static bool Refused()
		{
			return AppDomain.CurrentDomain.GetData("recorded:refused") != null;
		}
	}
}
