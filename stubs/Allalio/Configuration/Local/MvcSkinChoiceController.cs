// Stand-in for the maker's framework: choice of the look-and-feel skin (an action listing the known skins, and a popup
// gallery of the same skins); the chosen skin is applied and kept in the local application settings (SkinName).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Components.UsageMonitor;
using Ninject.Core;

namespace Allalio.Bf.Client.Configuration
{
	[MvcController]
	public class MvcSkinChoiceController : MvcBaseController
	{
		static readonly MvcSkinsGallery skinsGalery = new MvcSkinsGallery();

		/// <summary>The popup gallery of skins (shared by all views).</summary>
		public static MvcSkinsGallery SkinsGalery { get { return skinsGalery; } }

		[MvcAction("General", "Skins"), Inject]
		public MvcChoiceAction ActionSkins { get; set; }

		[Inject, Optional]
		public IBfcLocalApplicationSettingsProvider LocalApplicationSettingsProvider { get; set; }

		public override void Initialize()
		{
			base.Initialize();
			if (ActionSkins == null) return;
			ActionSkins.BeginUpdate();
			ActionSkins.Clear();
			foreach (var name in MvcSkinsGallery.SkinNames)
				ActionSkins.AddItem(name, name).Checked = name == MvcSkinsGallery.CurrentSkinName;
			ActionSkins.EndUpdate();
			SetupChoiceAction(ActionSkins, (o, e) => Choose((string)e.Item.Value));
			skinsGalery.SkinChosen += DoSkinChosen;
		}

		void DoSkinChosen(object sender, EventArgs e)
		{
			if (ActionSkins == null) return;
			foreach (var item in ActionSkins.Items) item.Checked = (string)item.Value == MvcSkinsGallery.CurrentSkinName;
		}

		void Choose(string skinName)
		{
			skinsGalery.Choose(skinName);
			if (LocalApplicationSettingsProvider != null && LocalApplicationSettingsProvider.LocalApplicationSettings != null)
				LocalApplicationSettingsProvider.LocalApplicationSettings.SkinName = skinName;
		}

		protected override void Dispose(bool disposing)
		{
			skinsGalery.SkinChosen -= DoSkinChosen;
			base.Dispose(disposing);
		}

		/// <summary>The skin is chosen in the main window.</summary>
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.IsMainView();
			}
		}
	}

	/// <summary>A popup listing the skins; a click applies the skin.</summary>
	public class MvcSkinsGallery
	{
		public event EventHandler SkinChosen;

		public static string[] SkinNames { get { return DevExpress.Skins.SkinManager.Default.SkinNames.ToArray(); } }

		public static string CurrentSkinName { get { return AllalioVisualStylesConfigurator.CurrentSkinName; } }

		/// <summary>Applies the skin and tells the listeners.</summary>
		public void Choose(string skinName)
		{
			AllalioVisualStylesConfigurator.CurrentSkinName = skinName;
			var handler = SkinChosen;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>Shows the skins as a menu at the screen point.</summary>
		public void ShowPopup(Point screenPoint)
		{
			var menu = new ContextMenuStrip();
			foreach (var name in SkinNames)
			{
				var skinName = name;
				var item = new ToolStripMenuItem(skinName) { Checked = skinName == CurrentSkinName };
				item.Click += (o, e) => Choose(skinName);
				menu.Items.Add(item);
			}
			menu.Closed += (o, e) => menu.BeginInvoke(new Action(menu.Dispose));
			menu.Show(screenPoint);
		}
	}
}
