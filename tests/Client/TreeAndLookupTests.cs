/*
 * Drives the client program through folder tree, folder list and Folder lookup scenarios, each
 * test checking what the program recorded. Each test starts the program in a ProgramDomain and
 * hands Run a callback that is built to be called over and over. Each call re-reads the main
 * window, tree, grid and dialog, then takes at most one step. A step runs only when its stage
 * matches and the program shows what that step waits for; it then advances the static stage. The
 * last step closes the window, sets stage back to 0 and returns true. Values passed to Record
 * along the way are compared with the expected text once Run returns.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Xunit;

namespace AllalioBf.Tests.Client
{
	/// <summary>
	/// Tree helpers and scenario tests sharing one stage counter, so the tests in this class depend
	/// on each setting it back to 0 at its final step.
	/// </summary>
	public class TreeAndLookupTests
	{
		/// <summary>
		/// Step the running test has reached. Every test of the class shares it because it is
		/// static, and each final step resets it to 0.
		/// </summary>
		private static int stage;
		/// <summary>
		/// Time of the last Refresh click that Click reported. A further click waits until two
		/// seconds have passed; the default DateTime.MinValue lets the first click through at once.
		/// </summary>
		private static DateTime refreshed;
		/// <summary>
		/// The TreeList instance seen when Reload View was clicked. The next step waits for Tree to
		/// return a different instance, which marks the rebuilt view.
		/// </summary>
		private static TreeList shownTree;
		/// <summary>
		/// Log-on arguments plus a findentity url for FLD1, so the program comes up on the Folder
		/// list.
		/// </summary>
		private static readonly string[] FolderListArguments = DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/FLD1" }).ToArray();

		private static TreeList Tree(Form window)
		{
			// Null without a main window. Otherwise it is the first TreeList among the window's
			// controls that has top-level nodes, so a tree not yet filled counts as none.
			return window == null ? null : ProgramDomain.AllControls(window).OfType<TreeList>().FirstOrDefault(i => i.Nodes.Count > 0);
		}

		/// <summary>The folders of the tree in their shown order, the children of a folder in brackets.</summary>
		private static string Order(TreeListNodes nodes)
		{
			// Recurses into each node's children. For example, General holding Meetings followed
			// by Projects gives "General (Meetings), Projects". A node without children adds
			// nothing after its name.
			return string.Join(", ", nodes.Select(i => i.GetDisplayText("Name") + (i.Nodes.Count > 0 ? " (" + Order(i.Nodes) + ")" : "")));
		}

		private static TreeListNode Node(TreeList tree, string name)
		{
			// First throws InvalidOperationException when no node shows that name. With duplicate
			// names, the first in AllNodes order is taken.
			return tree.AllNodes().First(i => i.GetDisplayText("Name") == name);
		}

		/// <summary>Drops the node in the middle of the target node (below it), as a drag with the mouse ends.</summary>
		private static void Drop(TreeList tree, TreeListNode node, TreeListNode target)
		{
			// Centre of the target's Bounds, which are in tree client coordinates, turned into
			// screen coordinates as DragEventArgs expects.
			var point = tree.PointToScreen(new System.Drawing.Point(target.Bounds.X + target.Bounds.Width / 2, target.Bounds.Y + target.Bounds.Height / 2));
			// The data is the array holding the dragged node. Allowed and chosen effects are both
			// Move, and key state 0 means no key or button is held.
			var args = new DragEventArgs(new DataObject(new[] { node }), 0, point.X, point.Y, DragDropEffects.Move, DragDropEffects.Move);
			// OnDragDrop is protected on Control, so it is called by reflection. BeginInvoke
			// queues it on the tree's thread so that it runs after this callback returns.
			tree.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { args })));
		}

		// CC32, CC23: Views switches the Folder list to its tree; in manual order two folders move down together, one moves
		// up, a folder dragged onto another goes below it, Sort Alphabetically orders a level; after Reload View the manual
		// order is the same, and the manual mode once its layout is saved (SaveLayout). A right click on a folder opens the
		// menu for it, whose Add Sub Item stores a new folder under it.
		[Fact]
		public void FoldersAreOrderedByHandInTheirTree()
		{
			using (var program = new ProgramDomain())
			{
				// The callback returns false until the last step, which returns true.
				program.Run("Allalio.Bf.Client.App.exe", FolderListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var tree = Tree(window);
					var dialog = DetailViewTests.Dialog();
					// The first visible ContextMenuStrip of any control in the window. It is
					// looked up on every call, so it appears only once the right click has opened
					// it.
					var popup = window == null ? null : ProgramDomain.AllControls(window).Select(i => i.ContextMenuStrip).FirstOrDefault(i => i != null && i.Visible);
					// The menu's enabled item whose text begins with AddSubItemCaption; it stays
					// null while the menu is closed.
					var subItem = popup == null ? null : popup.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text.StartsWith("AddSubItemCaption") && i.Enabled);
					// Every test begins by taking the trial. The stage advances only if
					// ClickButton reports that the button was clicked.
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && window != null && window.Text == "Folder" && DetailViewTests.Grid() != null)
					{
						// The Folder (Tree) item's siblings are the views offered. The assertion
						// wants exactly "Folder, Folder (Tree)".
						var item = ProgramDomain.Item(window, "Folder (Tree)");
						ProgramDomain.Record("views", string.Join(", ", item.Owner.Items.Cast<ToolStripItem>().Select(i => i.Text)));
						// Queued so that the view switch happens after this callback has returned.
						window.BeginInvoke((Action)item.PerformClick);
						stage = 2;
					}
					else if (stage == 2 && window.Text == "Folder (Tree)" && tree != null && ProgramDomain.Click(window, "Sort Manually"))
						stage = 3;
					else if (stage == 3 && Order(tree.Nodes) == "General, Projects, Meetings")
					{
						// Focusing General and adding Projects to the selection selects both. Move
						// Down then takes the pair below Meetings: General, Projects, Meetings
						// becomes Meetings, General, Projects, which stage 5 waits for.
						tree.FocusedNode = Node(tree, "General");
						tree.Selection.Add(Node(tree, "Projects"));
						stage = 4;
					}
					else if (stage == 4 && ProgramDomain.Click(window, "Move Down"))
						stage = 5;
					else if (stage == 5 && Order(tree.Nodes) == "Meetings, General, Projects")
					{
						// Projects alone moves up one place: Meetings, General, Projects becomes
						// Meetings, Projects, General. Stage 7 waits for that order before
						// SaveLayout.
						tree.FocusedNode = Node(tree, "Projects");
						stage = 6;
					}
					else if (stage == 6 && ProgramDomain.Click(window, "Move Up"))
						stage = 7;
					else if (stage == 7 && Order(tree.Nodes) == "Meetings, Projects, General" && ProgramDomain.Click(window, "SaveLayout"))
						stage = 8;
					else if (stage == 8 && ProgramDomain.Click(window, "Reload View"))
					{
						// Kept so that the reloaded tree can be told apart from this one.
						shownTree = tree;
						stage = 9;
					}
					else if (stage == 9 && tree != null && tree != shownTree && tree.Columns.Any(i => i.SortIndex >= 0))
					{
						// Runs only on the new tree once one of its columns has a SortIndex. The
						// order after reload must still be Meetings, Projects, General.
						ProgramDomain.Record("moved", Order(tree.Nodes));
						// Dropping Meetings on General makes it General's child, so the top level
						// reads Projects, General (Meetings).
						Drop(tree, Node(tree, "Meetings"), Node(tree, "General"));
						stage = 10;
					}
					else if (stage == 10 && Order(tree.Nodes) == "Projects, General (Meetings)")
					{
						// With Projects focused, Sort Alphabetically orders the top level, giving
						// General (Meetings), Projects.
						tree.FocusedNode = Node(tree, "Projects");
						stage = 11;
					}
					else if (stage == 11 && ProgramDomain.Click(window, "Sort Alphabetically"))
						stage = 12;
					else if (stage == 12 && Order(tree.Nodes) == "General (Meetings), Projects" && ProgramDomain.Click(window, "Reload View"))
					{
						// The stage goes from 12 straight to 14 here.
						shownTree = tree;
						stage = 14;
					}
					else if (stage == 14 && tree != null && tree != shownTree && tree.Columns.Any(i => i.SortIndex >= 0))
					{
						// The alphabetical order must survive the reload.
						ProgramDomain.Record("sorted", Order(tree.Nodes));
						// a right click on a folder not focused opens the menu for it: Add Sub Item adds a folder under it
						tree.FocusedNode = Node(tree, "Projects");
						// The point lies 5 pixels in from General's left edge at its vertical
						// middle, in tree client coordinates.
						var bounds = Node(tree, "General").Bounds;
						MainViewSwitchTests.RightClick(tree, new System.Drawing.Point(bounds.X + 5, bounds.Y + bounds.Height / 2));
						stage = 15;
					}
					else if (stage == 15 && subItem != null)
					{
						// Projects was focused before the right click, so a focused General shows
						// that the click moved focus to the folder under the pointer.
						ProgramDomain.Record("clicked", tree.FocusedNode.GetDisplayText("Name"));
						// Queued, so that the dialog this opens is handled on later calls rather
						// than inside this one.
						window.BeginInvoke((Action)subItem.PerformClick);
						stage = 16;
					}
					else if (stage == 16 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						// The new-folder dialog counts as ready once its Code editor is filled;
						// Name is set to Minutes before OK.
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Minutes";
						ProgramDomain.ClickButton("OK");
						stage = 17;
					}
					else if (stage == 17 && DetailViewTests.DialogEnded && tree.AllNodes().Any(i => i.GetDisplayText("Name") == "Minutes"))
					{
						// Minutes is expected as General's last child: General (Meetings,
						// Minutes), Projects.
						ProgramDomain.Record("sub item", Order(tree.Nodes));
						window.Close();
						stage = 0;
						return true;
					}
					// When no condition holds, the stage stays the same and the step is tried
					// again on a later call.
					return false;
				});

				// An error recorded by the program fails the test, with that error text as the
				// message.
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Folder, Folder (Tree)", program.Recorded<string>("views"));
				Assert.Equal("Meetings, Projects, General", program.Recorded<string>("moved"));
				Assert.Equal("General (Meetings), Projects", program.Recorded<string>("sorted"));
				Assert.Equal("General", program.Recorded<string>("clicked"));
				Assert.Equal("General (Meetings, Minutes), Projects", program.Recorded<string>("sub item"));
			}
		}

		// CC34: General > Delete of the focused folder in the Folder list, answered Yes, takes its row away; a click on
		// another row then shows that folder in the detail pane, and no other dialog opens.
		[Fact]
		public void AFolderDeletedInTheFolderListLeavesIt()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", FolderListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && window != null && window.Text == "Folder" && grid != null && grid.RowCount == 3 && grid.CanSelect)
					{
						// Column 0 of row 2, the third of the three rows. Stage 2 waits for the
						// detail pane to show Meetings for it.
						ProgramDomain.Shown(grid).CurrentCell = grid[0, 2];
						stage = 2;
					}
					else if (stage == 2 && DetailViewTests.Editor(window, "Name").Text == "Meetings" && MainViewSwitchTests.ClickMenu((Allalio.Bf.Client.Mvc.Common.MvcRibbonForm)window, "General", "Delete"))
					{
						// Set up after the Delete click for the confirmation that follows. The
						// dialog's texts are recorded so the question can be checked for Meetings.
						ProgramDomain.AnswerNextDialog("Yes", form => ProgramDomain.Record("question", MainWindowTests.Texts(form)));
						stage = 3;
					}
					else if (stage == 3 && grid.RowCount == 2 && grid.CanSelect)
					{
						// With Meetings gone, the codes left are FLD1, FLD2. Row 1 is then chosen,
						// and stage 4 expects Projects in the pane.
						ProgramDomain.Record("codes", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						ProgramDomain.Shown(grid).CurrentCell = grid[0, 1];
						stage = 4;
					}
					else if (stage == 4 && grid.CanSelect && DetailViewTests.Editor(window, "Name").Text == "Projects")
					{
						// Expected to be 1: only the main window is visible, so no further dialog
						// opened.
						ProgramDomain.Record("forms", ProgramDomain.VisibleForms().Length);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("DoYouWantToDeleteEntity Meetings", program.Recorded<string>("question"));
				Assert.Equal("FLD1, FLD2", program.Recorded<string>("codes"));
				Assert.Equal(1, program.Recorded<int>("dialogs"));
				Assert.Equal(1, program.Recorded<int>("forms"));
			}
		}

		/// <summary>The first folder the tree shows and whether its focused folder is in sight.</summary>
		private static string Place(TreeList tree)
		{
			var focused = tree.FocusedNode;
			// TopNode is the first row shown. The focused node counts as in sight only when its
			// Bounds lie wholly inside the client height; for example, Top 380 and Bottom 398 in a
			// 390-high tree is out of sight.
			return "top " + ((TreeListNode)tree.TopNode).GetDisplayText("Name") + ", " + focused.GetDisplayText("Name") + (focused.Bounds.Top >= 0 && focused.Bounds.Bottom <= tree.ClientSize.Height ? " in sight" : " out of sight");
		}

		/// <summary>Presses the mouse on the node, drags it onto the middle of the target node and lets it go there.</summary>
		private static void Drag(TreeList tree, TreeListNode node, TreeListNode target)
		{
			// Both points sit 5 pixels in from the node's left edge at its vertical middle.
			var from = tree.PointToScreen(new System.Drawing.Point(node.Bounds.X + 5, node.Bounds.Y + node.Bounds.Height / 2));
			var to = tree.PointToScreen(new System.Drawing.Point(target.Bounds.X + 5, target.Bounds.Y + target.Bounds.Height / 2));
			// xdotool moves the real pointer: it presses on the node, moves 5 pixels up to start
			// the drag, moves to the target and releases, pausing in between. Process.Start does
			// not wait for it, and Dispose only releases the Process object.
			System.Diagnostics.Process.Start("xdotool", string.Format("mousemove {0} {1} mousedown 1 sleep 0.3 mousemove {0} {2} sleep 0.3 mousemove {3} {4} sleep 0.5 mouseup 1", from.X, from.Y, from.Y - 5, to.X, to.Y)).Dispose();
		}

		// CC23: a folder added in the manually ordered tree comes last, and Move Up moves it above the one before it. In the
		// tree scrolled to its end Move Up and a drag (of the folder pressed, not the one focused before) keep its place, with
		// the moved folder in sight.
		[Fact]
		public void ANewFolderMovesUpOneRow()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", FolderListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var tree = Tree(window);
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && window != null && window.Text == "Folder" && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Folder (Tree)") != null)
					{
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Folder (Tree)").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && window.Text == "Folder (Tree)" && tree != null && ProgramDomain.Click(window, "Sort Manually"))
						stage = 3;
					else if (stage == 3 && Order(tree.Nodes) == "General, Projects, Meetings")
					{
						// PerformButtonClick clicks the button part of the Add split button, not
						// its drop-down.
						window.BeginInvoke((Action)((ToolStripSplitButton)ProgramDomain.Item(window, "Add")).PerformButtonClick);
						stage = 4;
					}
					else if (stage == 4 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Invoices";
						ProgramDomain.ClickButton("OK");
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.DialogEnded && tree.AllNodes().Any(i => i.GetDisplayText("Name") == "Invoices"))
					{
						// A folder added in manual order is expected last. Stage 7 waits for the
						// order to differ from what Told returns under this key.
						ProgramDomain.Record("added", Order(tree.Nodes));
						tree.FocusedNode = Node(tree, "Invoices");
						stage = 6;
					}
					else if (stage == 6 && ProgramDomain.Click(window, "Move Up"))
						stage = 7;
					else if (stage == 7 && Order(tree.Nodes) != ProgramDomain.Told<string>("added") && ProgramDomain.Item(window, "Add test entities") != null)
					{
						// Move Up is expected to put Invoices above Meetings before the test
						// folders are added.
						ProgramDomain.Record("moved", Order(tree.Nodes));
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Add test entities").PerformClick);
						stage = 8;
					}
					else if (stage == 8 && ProgramDomain.ClickButton("Go", form => ProgramDomain.Shown(ProgramDomain.AllControls(form).OfType<DevExpress.XtraEditors.TextEdit>().First()).Text = "40"))
						stage = 9;
					// Refresh (every 2 s, a read has its time) until the test folders (made once the count is given) are read
					else if (stage == 9 && !tree.AllNodes().Any(i => i.GetDisplayText("Name") == "Test Name 40") && ProgramDomain.VisibleForms().Length == 1 && DateTime.Now > refreshed.AddSeconds(2))
					{
						// what the step saw, for the message of a test that does not end
						ProgramDomain.Record("seen", Order(tree.Nodes) + " in " + ProgramDomain.AllControls(window).OfType<TreeList>().Count() + " trees, Refresh " + (ProgramDomain.Item(window, "Refresh") != null) + " at " + DateTime.Now.ToString("HH:mm:ss"));
						// refreshed is set only when Click reports the click, so a failed try is
						// repeated on the next call without the two-second wait.
						if (ProgramDomain.Click(window, "Refresh"))
							refreshed = DateTime.Now;
					}
					else if (stage == 9 && tree.AllNodes().Any(i => i.GetDisplayText("Name") == "Test Name 40"))
					{
						// the test folders follow the manual order
						ProgramDomain.Record("filled", Order(tree.Nodes));
						// Making the last top-level node the top row shows the tree at its end.
						// Test Name 39 becomes the folder to move.
						ProgramDomain.Shown(tree).TopNode = tree.Nodes.LastNode;
						tree.FocusedNode = Node(tree, "Test Name 39");
						stage = 10;
					}
					else if (stage == 10 && ProgramDomain.Item(window, "Move Up") != null)
					{
						// The place before Move Up. The assertions want a top row other than
						// General and the same text after the move.
						ProgramDomain.Record("scrolled", Place(tree));
						ProgramDomain.Click(window, "Move Up");
						stage = 11;
					}
					else if (stage == 11 && Order(tree.Nodes).EndsWith("Test Name 39, Test Name 38, Test Name 40"))
					{
						// After Move Up the tail reads Test Name 39, Test Name 38, Test Name 40.
						ProgramDomain.Record("moved up", Place(tree));
						// Test Name 40 is pressed while Test Name 39 is focused. Stage 12 waits
						// until Test Name 37 has a child.
						Drag(tree, Node(tree, "Test Name 40"), Node(tree, "Test Name 37"));
						stage = 12;
					}
					else if (stage == 12 && Node(tree, "Test Name 37").Nodes.Count > 0)
					{
						// The order from Test Name 36 onward, then the place. The assertion
						// expects the scrolled place with 39 replaced by 40, so the dragged folder
						// ends up focused and in sight under the same top row.
						ProgramDomain.Record("dragged", Order(tree.Nodes).Substring(Order(tree.Nodes).IndexOf("Test Name 36")) + ", " + Place(tree));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("General, Projects, Meetings, Invoices", program.Recorded<string>("added"));
				Assert.Equal("General, Projects, Invoices, Meetings", program.Recorded<string>("moved"));
				Assert.Equal("General, Projects, Invoices, Meetings, " + string.Join(", ", Enumerable.Range(1, 40).Select(i => "Test Name " + i)), program.Recorded<string>("filled"));
				Assert.DoesNotContain("top General", program.Recorded<string>("scrolled"));
				Assert.Equal(program.Recorded<string>("scrolled"), program.Recorded<string>("moved up"));
				Assert.Contains("Test Name 39 in sight", program.Recorded<string>("moved up"));
				Assert.Equal("Test Name 36, Test Name 37 (Test Name 40), Test Name 39, Test Name 38, " + program.Recorded<string>("scrolled").Replace("39", "40"), program.Recorded<string>("dragged"));
			}
		}

			// CC25: the Folder lookup of a new Task lists the folders; its Add button opens a new Folder, whose saved title is
		// written back into the field, and the Task saves with it.
		[Fact]
		public void AFolderAddedFromTheLookupIsWrittenBack()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Create") != null)
					{
						var create = (ToolStripDropDownItem)ProgramDomain.Item(window, "Create");
						create.ShowDropDown();
						create.HideDropDown();
						window.BeginInvoke((Action)create.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Task").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "" && AddButton(dialog) != null)
					{
						// The ComboBox inside the Folder editor. Its items begin with an empty
						// entry, which is why the assertion starts with ", ".
						var folder = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Folder")).OfType<ComboBox>().First();
						ProgramDomain.Record("folders", string.Join(", ", folder.Items.Cast<object>()));
						// The Add button is visible only while the Folder field is empty, which
						// stage 2 also requires.
						dialog.BeginInvoke((Action)AddButton(dialog).PerformClick);
						stage = 3;
					}
					else if (stage == 3 && dialog != null && dialog.Text.StartsWith("Folder") && ProgramDomain.AllControls(dialog).OfType<DevExpress.XtraEditors.BaseEdit>().Any(i => i.Name == "Code" && i.Text != ""))
					{
						// Stage 3 matches the Folder dialog opened from the lookup once its Code
						// is filled.
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Invoices";
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && dialog != null && dialog.Text.StartsWith("Task") && DetailViewTests.Editor(dialog, "Folder").Text == "Invoices")
					{
						// Stage 4 runs only after the Task dialog is back with Invoices written
						// into Folder.
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Pay the bills";
						ProgramDomain.ClickButton("OK");
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.DialogEnded && grid.RowCount == 4)
					{
						// Row 3 is the fourth row, taken as the new Task. Its Name and Folder must
						// read "Pay the bills Invoices".
						ProgramDomain.Record("task", ProgramDomain.Column(grid, "Name")[3] + " " + ProgramDomain.Column(grid, "Folder")[3]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(", General, Meetings, Projects", program.Recorded<string>("folders"));
				Assert.Equal("Pay the bills Invoices", program.Recorded<string>("task"));
			}
		}

		// CC24: a Folder renamed in its own window shows its new name in the tree once the tree has refreshed only the
		// records changed since its last read (their ModifiedStamp).
		[Fact]
		public void AFolderChangedInItsWindowIsReadAgainByTheTree()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", FolderListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var tree = Tree(window);
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && window != null && window.Text == "Folder" && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Folder (Tree)") != null)
					{
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Folder (Tree)").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && window.Text == "Folder (Tree)" && tree != null && ProgramDomain.Item(window, "Edit") != null)
					{
						// The Projects folder is opened for editing from the tree.
						tree.FocusedNode = Node(tree, "Projects");
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Edit").PerformClick);
						stage = 3;
					}
					else if (stage == 3 && dialog != null && ProgramDomain.AllControls(dialog).OfType<DevExpress.XtraEditors.BaseEdit>().Any(i => i.Name == "Name" && i.Text == "Projects"))
					{
						// Stage 4 saves only once the dialog title ends with [EditMode_Edit], the
						// state this edit leads to.
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Plans";
						stage = 4;
					}
					else if (stage == 4 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 5;
					else if (stage == 5 && DetailViewTests.DialogEnded && Order(tree.Nodes).Contains("Plans"))
					{
						// Plans must take Projects' place: General, Plans, Meetings.
						ProgramDomain.Record("tree", Order(tree.Nodes));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("General, Plans, Meetings", program.Recorded<string>("tree"));
			}
		}

		// CC25: the menu button of a Task's filled Folder field offers Open Entity and Find Entity (there only, not on the
		// Task's toolbar): Open shows the Folder's detail view, Find focuses the Folder in its list.
		[Fact]
		public void AFolderOfATaskIsOpenedAndFoundFromItsLookup()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					// The visible ContextMenuStrip of any control in the dialog, or null while no
					// menu is open.
					var menu = dialog == null ? null : ProgramDomain.AllControls(dialog).Select(i => i.ContextMenuStrip).FirstOrDefault(i => i != null && i.Visible);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text == "Task")
					{
						// Return on row 1 opens that Task, whose Folder field is filled.
						ProgramDomain.OnRow(grid, 1, Keys.Return);
						stage = 2;
					}
					else if ((stage == 2 || stage == 5) && dialog != null && dialog.Text.StartsWith("Task") && MenuButton(dialog) != null)
					{
						// Only on the first pass are the lookup items of the Task's toolbar
						// recorded; they are expected to be empty.
						if (stage == 2)
							ProgramDomain.Record("toolbar", ServerManager.LicenseAndMailTests.LookupItems(dialog));
						dialog.BeginInvoke((Action)MenuButton(dialog).PerformClick);
						// Turns 2 into 3 and 5 into 6, the stages that read the open menu.
						stage++;
					}
					else if ((stage == 3 || stage == 6) && menu != null)
					{
						ProgramDomain.Record("menu", string.Join(", ", menu.Items.Cast<ToolStripItem>().Where(i => i.Available && !(i is ToolStripSeparator)).Select(i => i.Text)));
						// Stage 3 picks Open Entity and stage 6 picks Find Entity; the increment
						// then makes them 4 and 7.
						var item = menu.Items.Cast<ToolStripItem>().First(i => i.Text == (stage == 3 ? "Open Entity" : "Find Entity"));
						menu.BeginInvoke((Action)item.PerformClick);
						stage++;
					}
					else if (stage == 4 && dialog != null && dialog.Text.StartsWith("Folder") && ProgramDomain.AllControls(dialog).OfType<DevExpress.XtraEditors.BaseEdit>().Any(i => i.Name == "Code" && i.Text != ""))
					{
						// The opened Folder must be FLD2 Projects.
						ProgramDomain.Record("opened", DetailViewTests.Editor(dialog, "Code").Text + " " + DetailViewTests.Editor(dialog, "Name").Text);
						// Back to stage 5, so the menu button of the still-open Task dialog is
						// clicked again for Find Entity.
						dialog.Close();
						stage = 5;
					}
					else if (stage == 7 && window.Text == "Folder" && grid != null && grid.CurrentCell != null)
					{
						// Find switches the main window to the Folder list with the Folder's row
						// current; that row's Name is recorded.
						ProgramDomain.Record("found", ProgramDomain.Column(grid, "Name")[grid.CurrentCell.RowIndex]);
						dialog.Close();
						stage = 8;
					}
					else if (stage == 8 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("", program.Recorded<string>("toolbar"));
				Assert.Equal("Open Entity, Find Entity, CreateNew Folder", program.Recorded<string>("menu"));
				Assert.Equal("FLD2 Projects", program.Recorded<string>("opened"));
				Assert.Equal("Projects", program.Recorded<string>("found"));
			}
		}

		/// <summary>The menu button of the detail view's Folder field (shown while the field is filled).</summary>
		private static Button MenuButton(Form dialog)
		{
			// Among the buttons inside the Folder editor, the visible one whose EditorButton is
			// tagged EntityMenuButton. It is null while none is visible.
			return ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Folder")).OfType<Button>()
				.FirstOrDefault(i => i.Tag is DevExpress.XtraEditors.Controls.EditorButton && Equals(((DevExpress.XtraEditors.Controls.EditorButton)i.Tag).Tag, "EntityMenuButton") && i.Visible);
		}

		/// <summary>The Add button of the detail view's Folder field (shown while the field is empty).</summary>
		private static Button AddButton(Form dialog)
		{
			// Same lookup as MenuButton, but for the button tagged AddNewObject.
			return ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Folder")).OfType<Button>()
				.FirstOrDefault(i => i.Tag is DevExpress.XtraEditors.Controls.EditorButton && Equals(((DevExpress.XtraEditors.Controls.EditorButton)i.Tag).Tag, "AddNewObject") && i.Visible);
		}
	}
}
