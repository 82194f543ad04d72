/*
 * Each test runs the client inside a ProgramDomain and drives it with a staged step. On every call
 * the step checks the static stage, does at most one action, and returns true only once it has
 * recorded what the assertions read afterwards. The first test expects the views file to exist
 * while the main window is still open. The second runs the client twice, in two domains built from
 * the same first domain, and expects a language picked in one run to be the UI culture of the
 * next.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SavingTests
	{
		private static readonly string[] LogOnArguments = { "/multiple", "user:admin", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" };
		private static int stage;

		private static string ViewsFile
		{
			// The file name is built from the same id as the dbid log-on argument. Path.Combine
			// throws if ALLALIO_APPDATA is not set.
			get { return Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), "6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10.views.xml"); }
		}

		// CL8: saving a layout forces the auto-save, which writes the database's views configuration while the program
		// runs.
		[Fact]
		public void SavingALayoutWritesTheConfigurationAtOnce()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					// stage is static, so the step keeps its place between calls. Every successful
					// run puts it back to 0, so the next run's step starts again at its TrialTryIt
					// check.
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && window != null && ProgramDomain.Click(window, "SaveLayout"))
						stage = 2;
					else if (stage == 2 && File.Exists(ViewsFile))
					{
						// This is reached only while the window is still open. If the file
						// appeared only when the program ended, "saved" would stay unrecorded and
						// the Equal below would fail on null.
						ProgramDomain.Record("saved", "while running");
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("while running", program.Recorded<string>("saved"));
			}
		}

		// CL21: the language chosen in the application menu is used at once and kept; Exit ends the program, which saves
		// its settings on the way out, and the next start uses the language.
		[Fact]
		public void TheChosenLanguageIsKeptAfterExit()
		{
			using (var first = new ProgramDomain())
			{
				using (var second = new ProgramDomain(first))
				{
					second.Run("Allalio.Bf.Client.App.exe", LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && window != null && ProgramDomain.Click(window, CultureInfo.GetCultureInfo("ru-RU").NativeName))
							stage = 2;
						else if (stage == 2)
						{
							// The culture is read on the call after the click, so "ru-RU" shows
							// that the choice took effect without a restart.
							ProgramDomain.Record("language", CultureInfo.CurrentUICulture.Name);
							// Exit is clicked instead of closing the window, because the assertion
							// on the third run depends on what this exit saves.
							ProgramDomain.Click(window, "Exit");
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("ru-RU", second.Recorded<string>("language"));
				}

				using (var third = new ProgramDomain(first))
				{
					third.Run("Allalio.Bf.Client.App.exe", LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && window != null)
						{
							// This run picks no language, so "ru-RU" here can only come from what
							// the previous run kept after Exit.
							ProgramDomain.Record("language", CultureInfo.CurrentUICulture.Name);
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(third.Recorded<string>("error") == null, third.Recorded<string>("error"));
					Assert.Equal("ru-RU", third.Recorded<string>("language"));
				}
			}
		}
	}
}
