// Stand-in for DevExpress XtraWizard: a WizardControl panel showing one page at a time with a header (page title and
// description) and Back / Next (Finish on the last page) / Cancel buttons. Buttons raise PrevClick / NextClick
// (set Handled to keep the page), FinishClick / CancelClick (set Cancel to stay); unhandled clicks move between
// pages or close the owning form. Changing SelectedPage raises SelectedPageChanging and SelectedPageChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraWizard
{
    /// <summary>
    /// Pages added to the collection become child panels of the control, and only the selected page
    /// stays visible while UpdateChrome rewrites the header and button states from its Allow flags.
    /// BeginInit/EndInit put off picking the first page until initialization ends.
    /// </summary>
    public enum NavigationMode { Sequential, Stacked }
    public enum WizardStyle { Wizard97, WizardAero }
    public enum Direction { Forward, Backward }

    public class WizardCommandButtonClickEventArgs : EventArgs
    {
        public WizardCommandButtonClickEventArgs(BaseWizardPage page) { Page = page; }
        public BaseWizardPage Page { get; private set; }
        public bool Handled { get; set; }
    }
    public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);

    public class WizardPageChangedEventArgs : EventArgs
    {
        public WizardPageChangedEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction) { PrevPage = prevPage; Page = page; Direction = direction; }
        public BaseWizardPage PrevPage { get; private set; }
        public BaseWizardPage Page { get; private set; }
        public Direction Direction { get; private set; }
    }
    public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);

    public class WizardPageChangingEventArgs : WizardPageChangedEventArgs
    {
        public WizardPageChangingEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction) : base(prevPage, page, direction) { }
        public bool Cancel { get; set; }
    }
    public delegate void WizardPageChangingEventHandler(object sender, WizardPageChangingEventArgs e);

    /// <summary>A page of the wizard; AllowBack / AllowNext / AllowCancel enable the matching buttons while it is shown.</summary>
    public class BaseWizardPage : Panel
    {
        bool allowBack = true, allowNext = true, allowCancel = true, allowFinish = true;
        string descriptionText = string.Empty;

        public BaseWizardPage() { Visible = false; }

        public WizardControl Owner { get { return Parent as WizardControl; } }
        public bool AllowBack { get { return allowBack; } set { allowBack = value; Notify(); } }
        public bool AllowNext { get { return allowNext; } set { allowNext = value; Notify(); } }
        public bool AllowCancel { get { return allowCancel; } set { allowCancel = value; Notify(); } }
        public bool AllowFinish { get { return allowFinish; } set { allowFinish = value; Notify(); } }
        public string DescriptionText { get { return descriptionText; } set { descriptionText = value ?? string.Empty; Notify(); } }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Notify(); }

        void Notify() { var w = Owner; if (w != null && w.SelectedPage == this) w.UpdateChrome(); }
    }

    public class WizardPage : BaseWizardPage { }

    public class WelcomeWizardPage : BaseWizardPage
    {
        /// <summary>
        /// IntroductionText and ProceedText are only stored in this stub, while DevExpress shows
        /// them in the welcome page body.
        /// </summary>
        public string IntroductionText { get; set; }
        public string ProceedText { get; set; }
    }

    public class CompletionWizardPage : BaseWizardPage
    {
        /// <summary>
        /// FinishText and ProceedText are only stored in this stub, while DevExpress shows them in
        /// the completion page body.
        /// </summary>
        public string FinishText { get; set; }
        public string ProceedText { get; set; }
    }

    public class WizardPageCollection : System.Collections.ObjectModel.Collection<BaseWizardPage>
    {
        readonly WizardControl owner;
        internal WizardPageCollection(WizardControl owner) { this.owner = owner; }

        public void AddRange(BaseWizardPage[] pages) { foreach (var p in pages) Add(p); }

        protected override void InsertItem(int index, BaseWizardPage item)
        {
            base.InsertItem(index, item);
            owner.OnPageAdded(item);
        }
        protected override void RemoveItem(int index)
        {
            var page = this[index];
            base.RemoveItem(index);
            owner.OnPageRemoved(page);
        }
    }

    public class WizardControl : Panel, ISupportInitialize
    {
        readonly WizardPageCollection pages;
        readonly Panel header = new Panel { Height = 58 };
        readonly Label titleLabel = new Label { AutoSize = false };
        readonly Label descriptionLabel = new Label { AutoSize = false };
        readonly Panel buttonBar = new Panel { Height = 44 };
        readonly Button backButton = new Button { Text = "< Back", Width = 75, Height = 23 };
        readonly Button nextButton = new Button { Text = "Next >", Width = 75, Height = 23 };
        readonly Button cancelButton = new Button { Text = "Cancel", Width = 75, Height = 23 };
        BaseWizardPage selectedPage;
        int initializing;

        public WizardControl()
        {
            pages = new WizardPageCollection(this);
            NextText = "Next >"; PreviousText = "< Back"; FinishText = "Finish"; CancelText = "Cancel";
            titleLabel.Font = new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold);
            header.BackColor = SystemColors.Window;
            header.Controls.Add(titleLabel);
            header.Controls.Add(descriptionLabel);
            buttonBar.Controls.Add(backButton);
            buttonBar.Controls.Add(nextButton);
            buttonBar.Controls.Add(cancelButton);
            backButton.Click += (s, e) => OnBackClick();
            nextButton.Click += (s, e) => OnNextClick();
            cancelButton.Click += (s, e) => OnCancelClick();
            Controls.Add(header);
            Controls.Add(buttonBar);
        }

        public WizardPageCollection Pages { get { return pages; } }
        /// <summary>
        /// Stored only: Back always steps to the previous index here, whereas DevExpress in Stacked
        /// mode returns to the page that was shown before.
        /// </summary>
        public NavigationMode NavigationMode { get; set; }
        /// <summary>
        /// WizardStyle, ImageLayout, Image and HeaderImage are stored but never drawn in this stub,
        /// while DevExpress paints the images and changes its look for WizardAero.
        /// </summary>
        public WizardStyle WizardStyle { get; set; }
        public ImageLayout ImageLayout { get; set; }
        public Image Image { get; set; }
        public Image HeaderImage { get; set; }
        public string NextText { get; set; }
        public string PreviousText { get; set; }
        public string FinishText { get; set; }
        public string CancelText { get; set; }

        public event WizardCommandButtonClickEventHandler NextClick;
        public event WizardCommandButtonClickEventHandler PrevClick;
        public event CancelEventHandler FinishClick;
        public event CancelEventHandler CancelClick;
        public event WizardPageChangedEventHandler SelectedPageChanged;
        public event WizardPageChangingEventHandler SelectedPageChanging;

        /// <summary>The shown page. Setting it raises SelectedPageChanging (which may cancel) and SelectedPageChanged.</summary>
        public BaseWizardPage SelectedPage
        {
            get { return selectedPage; }
            set
            {
                if (value == selectedPage || value == null) return;
                if (!pages.Contains(value)) pages.Add(value);
                var prev = selectedPage;
                var direction = prev == null || pages.IndexOf(value) >= pages.IndexOf(prev) ? Direction.Forward : Direction.Backward;
                var changing = new WizardPageChangingEventArgs(prev, value, direction);
                if (SelectedPageChanging != null) SelectedPageChanging(this, changing);
                if (changing.Cancel) return;
                selectedPage = value;
                foreach (var p in pages) p.Visible = p == value;
                UpdateChrome();
                PerformLayout();
                if (SelectedPageChanged != null) SelectedPageChanged(this, new WizardPageChangedEventArgs(prev, value, direction));
            }
        }

        public int SelectedPageIndex { get { return selectedPage == null ? -1 : pages.IndexOf(selectedPage); } }
        bool IsLastPage { get { return selectedPage is CompletionWizardPage || (pages.Count > 0 && selectedPage == pages[pages.Count - 1]); } }

        internal void OnPageAdded(BaseWizardPage page)
        {
            if (page.Parent != this) Controls.Add(page);
            page.Visible = page == selectedPage;
            if (selectedPage == null && initializing == 0) SelectedPage = pages[0];
            else UpdateChrome();
        }

        internal void OnPageRemoved(BaseWizardPage page)
        {
            if (page == selectedPage)
            {
                selectedPage = null;
                if (pages.Count > 0) SelectedPage = pages[0];
            }
            UpdateChrome();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            var page = e.Control as BaseWizardPage;
            if (page != null) page.Visible = page == selectedPage;
        }

        /// <summary>Brings the header texts and the button states in line with the shown page.</summary>
        internal void UpdateChrome()
        {
            var page = selectedPage;
            titleLabel.Text = page != null ? page.Text : string.Empty;
            descriptionLabel.Text = page != null ? page.DescriptionText : string.Empty;
            int index = SelectedPageIndex;
            backButton.Text = PreviousText;
            cancelButton.Text = CancelText;
            nextButton.Text = IsLastPage ? FinishText : NextText;
            backButton.Visible = !(page is WelcomeWizardPage);
            backButton.Enabled = page != null && page.AllowBack && index > 0;
            nextButton.Enabled = page != null && (IsLastPage ? page.AllowFinish && page.AllowNext : page.AllowNext);
            cancelButton.Enabled = page == null || page.AllowCancel;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            var r = ClientRectangle;
            header.SetBounds(0, 0, r.Width, header.Height);
            titleLabel.SetBounds(12, 8, Math.Max(1, r.Width - 24), titleLabel.Font.Height + 4);
            descriptionLabel.SetBounds(24, titleLabel.Bottom + 2, Math.Max(1, r.Width - 36), Math.Max(1, header.Height - titleLabel.Bottom - 4));
            buttonBar.SetBounds(0, r.Height - buttonBar.Height, r.Width, buttonBar.Height);
            int y = (buttonBar.Height - cancelButton.Height) / 2;
            cancelButton.Location = new Point(r.Width - cancelButton.Width - 12, y);
            nextButton.Location = new Point(cancelButton.Left - nextButton.Width - 12, y);
            backButton.Location = new Point(nextButton.Left - backButton.Width - 4, y);
            var pageBounds = new Rectangle(0, header.Height, r.Width, Math.Max(1, r.Height - header.Height - buttonBar.Height));
            foreach (var p in pages) p.Bounds = pageBounds;
        }

        void OnNextClick()
        {
            var page = selectedPage;
            if (page == null) return;
            if (IsLastPage) { OnFinishClick(); return; }
            var args = new WizardCommandButtonClickEventArgs(page);
            if (NextClick != null) NextClick(this, args);
            if (args.Handled || page != selectedPage) return;
            int index = pages.IndexOf(page);
            if (index + 1 < pages.Count) SelectedPage = pages[index + 1];
        }

        void OnBackClick()
        {
            var page = selectedPage;
            if (page == null) return;
            var args = new WizardCommandButtonClickEventArgs(page);
            if (PrevClick != null) PrevClick(this, args);
            if (args.Handled || page != selectedPage) return;
            int index = pages.IndexOf(page);
            if (index > 0) SelectedPage = pages[index - 1];
        }

        void OnFinishClick()
        {
            var args = new CancelEventArgs();
            if (FinishClick != null) FinishClick(this, args);
            if (!args.Cancel) CloseForm(DialogResult.OK);
        }

        void OnCancelClick()
        {
            var args = new CancelEventArgs();
            if (CancelClick != null) CancelClick(this, args);
            if (!args.Cancel) CloseForm(DialogResult.Cancel);
        }

        /// <summary>Closes the owning form unless a handler already did (a modal form closes once DialogResult is set).</summary>
        void CloseForm(DialogResult result)
        {
            var form = FindForm();
            if (form == null || form.IsDisposed) return;
            if (form.Modal)
            {
                if (form.DialogResult == DialogResult.None) form.DialogResult = result;
            }
            else form.Close();
        }

        public void BeginInit() { initializing++; }
        public void EndInit()
        {
            if (--initializing > 0) return;
            initializing = 0;
            if (selectedPage == null && pages.Count > 0) SelectedPage = pages[0];
            UpdateChrome();
        }
    }
}
