namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityReferenceNavigation
{
  using System;
  using System.Drawing;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;

  using DevExpress.Data.Filtering;
  using DevExpress.LookAndFeel;
  using DevExpress.XtraGrid.Columns;
  using DevExpress.XtraGrid.Views.Base;
  using DevExpress.XtraGrid.Views.Grid;
  using DevExpress.XtraTreeList;

  using Ninject.Core;

  using Allalio.Bf.Client.Connection;
  using Allalio.Bf.Client.Mvc;
  using Allalio.Bf.Client.Mvc.Actions;
  using Allalio.Bf.Client.Mvc.Views;
  using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
  using Allalio.Bf.Client.Mvc.Views.GridView;
  using Allalio.Bf.Client.Mvc.Views.TreeView;

  using Allalio.Bf.Configuration;
  using Allalio.Bf.Configuration.DataModel;
  using Allalio.Bf.Dtl.Data;
  using Allalio.Bf.Server.EntityManager.Configuration;

  using Allalio.Configuration;

  using Allalio.Components;
  using Allalio.Components.Data;
  using Allalio.Components.DataObject;
  using Allalio.Components.MessageBroker;

using Allalio.TableManager.Configuration;
  
  [MvcController]
  public class BfcEntityReferenceContextActionController : MvcBaseController
  {
    private HotContext hot;

    private Font font;

    #region Dependency injections

    /// <summary>
    ///   Gets or sets the connection.
    /// </summary>
    /// <value>The connection.</value>
    [Inject]
    public IBfcConnection Connection { get; set; }

    #endregion Dependency injections


    #region Actions

    /// <summary>
    ///   Gets or sets the action find entity by reference.
    /// </summary>
    /// <value>The action find entity by reference.</value>
    [Inject, MvcAction("General view commands", "Find Entity"), AllalioImage("entity_find")]
    public MvcSimpleAction ActionFindEntityByReference { get; set; }

    /// <summary>
    ///   Gets or sets the action view entity by reference.
    /// </summary>
    /// <value>The action view entity by reference.</value>
    [Inject, MvcAction("General view commands", "Open Entity"), AllalioImage("entity_view")]
    public MvcSimpleAction ActionViewEntityByReference { get; set; }

    #endregion Actions


    #region Overriding

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public override void Initialize()
    {
      base.Initialize();

      this.SetupSimpleAction(this.ActionFindEntityByReference, this.DoActionFindEntityByReferenceExecute, this.DoActionFindEntityByReferenceUpdate);
      this.SetupSimpleAction(this.ActionViewEntityByReference, this.DoActionViewEntityByReferenceExecute, this.DoActionViewEntityByReferenceUpdate);

      UserLookAndFeel.Default.StyleChanged += this.Default_StyleChanged;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"></see> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        UserLookAndFeel.Default.StyleChanged -= this.Default_StyleChanged;
      }

      base.Dispose(disposing);
    }

    #endregion Overriding



    #region Handlers

    /// <summary>
    ///   Does the view_ activate.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="ea"> The <see cref="System.EventArgs" /> instance containing the event data. </param>
    [Subscribe(MvcEventKeys.ViewActivate)]
    private void DoView_Activate(object sender, EventArgs ea)
    {
      (this.View as IMvcTreeView).With(i => i.TreeListControl.NodeCellStyle += this.TreeListControl_NodeCellStyle);
    }

    /// <summary>
    ///   Does the view_ deactivate.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="ea"> The <see cref="System.EventArgs" /> instance containing the event data. </param>
    [Subscribe(MvcEventKeys.ViewDeactivate)]
    private void DoView_Deactivate(object sender, EventArgs ea)
    {
      (this.View as IMvcTreeView).With(i => i.TreeListControl.NodeCellStyle -= this.TreeListControl_NodeCellStyle);
    }

    private void Default_StyleChanged(object sender, EventArgs e)
    {
      this.font = null;
    }

    private HotContext Hot
    {
      get { return this.hot; }
      set
      {
        // Equality is by value, so a mouse move within the same cell, which builds a new
        // HotContext each time, returns here without refreshing rows or resetting the cursor.
        if(Object.Equals(this.hot, value))
        {
          return;
        }

        // The previous context is kept so that both the newly hot row and the row that lost the
        // link are repainted; otherwise the old underline would stay drawn.
        HotContext prev = this.hot;

        this.hot = value;

        (this.View as IMvcGridView).With
        (
          i =>
          {
            this.hot.With(j => i.ControlGridView.RefreshRow(i.GetGridRowHandle(j.Id)));

            prev.With(j => i.ControlGridView.RefreshRow(i.GetGridRowHandle(j.Id)));
          }
        );

        (this.View as IMvcTreeView).With
        (
          i =>
          {
            this.hot.With(j => i.TreeListControl.RefreshNode(i.GetNodeByKey(j.Id)));

            prev.With(j => i.TreeListControl.RefreshNode(i.GetNodeByKey(j.Id)));
          }
        );

        // Cursor.Current changes the cursor at once, while the control's Cursor property keeps it
        // while the pointer stays over the view.
        Cursor.Current = (hot == null ? Cursors.Default : Cursors.Hand);

        this.View.ViewControl.Cursor = (hot == null ? Cursors.Default : Cursors.Hand);
      }
    }

    /// <summary>
    ///   Does the view_ mouse click.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="ea"> The <see cref="MouseEventArgs" /> instance containing the event data. </param>
    [Subscribe(MvcEventKeys.MouseClick)]
    private void DoView_MouseClick(object sender, MouseEventArgs ea)
    {
      // Only a left click on a hot cell acts; right clicks are left to the context menu, whose
      // commands find the value again from the popup location.
      if(ea.Button != MouseButtons.Left || this.Hot == null)
      {
        return;
      }

      Keys keys = Control.ModifierKeys;

      // Any other combination, such as Shift or Ctrl+Alt, falls through and does nothing.
      switch(keys)
      {
        case Keys.None:
        case Keys.Control:

          // The value is read again from the row's data object by key and column, not from the
          // screen, so a click acts on the data behind the hot cell.
          AllalioLookupValue val = (((IMvcTableView)this.View).GetDataObjectByKey(this.Hot.Id) as AllalioBaseDataObject).With(i => i.Get(this.Hot.ItemName)).As<AllalioLookupValue>();

          string code = this.GetCode(this.Hot.EntityItemInfo, val);

          if(keys == Keys.None)
          {
            ViewEntity(code);
          }

          // Ctrl+click searches instead of opening, except for references whose meta name is that
          // of IDBfArea, where Ctrl+click does nothing.
          if(keys == Keys.Control && this.Hot.EntityItemInfo.MetaName != AllalioMetaNameAttribute.GetMetaName<IDBfArea>())
          {
            FindEntity(code);
          }

          break;
      }
    }

    [Subscribe(MvcEventKeys.Idle)]
    private void DoView_Idle(object sender, EventArgs ea)
    {
      // Mouse move events stop once the pointer leaves the control, so the hot cell is cleared on
      // idle when the pointer is outside the client area.
      if(this.Hot != null && this.View.IsInitialized)
      {
        if(!this.View.ViewControl.ClientRectangle.Contains(this.View.ViewControl.PointToClient(Control.MousePosition)))
        {
          this.Hot = null;
        }
      }
    }

    /// <summary>
    ///   Does the view_ mouse move.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="ea"> The <see cref="MouseEventArgs" /> instance containing the event data. </param>
    [Subscribe(MvcEventKeys.MouseMove)]
    private void DoView_MouseMove(object sender, MouseEventArgs ea)
    {
      ICfgEntityItemInfo entityItemInfo;
      Guid id;
      string itemName;

      // GetReferenceValue takes screen coordinates, so the client point from the event is
      // converted first and converted back inside.
      var val = GetReferenceValue(this.View.ViewControl.PointToScreen(ea.Location), out entityItemInfo, out id, out itemName);

      // An empty value covers both a column that is not a reference and a reference cell with no
      // value, so neither shows as a link.
      if(val.IsEmpty)
      {
        this.Hot = null;
        return;
      }

      this.Hot = new HotContext(id, itemName, entityItemInfo);
    }

    [Subscribe(MvcEventKeys.GridView_RowCellStyle)]
    private void DoGridView_RowCellStyle(object sender, RowCellStyleEventArgs ea)
    {
      if(this.Hot == null)
      {
        return;
      }

      // Cheap checks come first, column name then row key, because this handler runs for every
      // visible cell on each repaint.
      if (ea.Column.With(i => i.FieldName) != this.Hot.ItemName)
      {
        return;
      }

      Guid id = ((IMvcGridView)this.View).GetDataObject(ea.RowHandle).With(i => i as AllalioBaseDataObject).With(i => i.Get(this.View.KeyFieldName)).As<Guid>();

      if (id != this.Hot.Id)
      {
        return;
      }

      // The underlined font is built once from the first matching cell's font and cached; it is
      // dropped when the skin style changes so a new one is built from the new base font.
      ea.Appearance.Font = this.font ?? (this.font = new Font(ea.Appearance.Font, FontStyle.Underline));
      ea.Appearance.ForeColor = AllalioColors.LinkTextColor;
    }

    private void TreeListControl_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs ea)
    {
      if (this.Hot == null)
      {
        return;
      }

      if(ea.Column.With(i => i.FieldName) != this.Hot.ItemName)
      {
        return;
      }

      Guid id = ((IMvcTreeView)this.View).GetDataRowByNode(ea.Node).With(i => i as AllalioBaseDataObject).With(i => i.Get(this.View.KeyFieldName)).As<Guid>();

      if(id != this.Hot.Id)
      {
        return;
      }

      // Uses the same cached font as the grid view, so both views share one underlined font.
      ea.Appearance.Font = this.font ?? (this.font = new Font(ea.Appearance.Font, FontStyle.Underline));
      ea.Appearance.ForeColor = AllalioColors.LinkTextColor;
    }


    private AllalioLookupValue GetReferenceValue(Point point, out ICfgEntityItemInfo entityItemInfo, out Guid id, out string itemName)
    {
      IMvcTableView view = (IMvcTableView)this.View;

      entityItemInfo = null;
      id = Guid.Empty;

      // The item name is the field name of the column under the point; an empty name means the
      // point is not over a column cell.
      itemName = MvcQuickFilterGeneralController.GetItemName(view, point);

      if (itemName.IsNullOrEmpty())
      {
        return AllalioLookupValue.Empty;
      }

      string name = itemName;

      // A column counts as a link only when its field path ends in a table that belongs to a
      // configured entity item.
      entityItemInfo = GetReferenceInfo(((ICfgTableView)this.View.ViewInfo).Item(name));

      if (entityItemInfo == null)
      {
        return AllalioLookupValue.Empty;
      }

      // The row lookup needs client coordinates, unlike the column lookup above.
      point = this.View.ViewControl.PointToClient(point);

      AllalioBaseDataObject obj = view.GetDataObject(point.X, point.Y) as AllalioBaseDataObject;

      // With no row under the point, obj is null and id and the value fall back to defaults, so
      // the value comes back empty.
      id = obj.With(i => i.Get(this.View.KeyFieldName)).As<Guid>();

      return obj.With(i => i.Get(name)).As<AllalioLookupValue>();
    }

    private AllalioLookupValue GetReferenceValue(out ICfgEntityItemInfo entityItemInfo)
    {
      entityItemInfo = null;

      // For menu commands the cell is the one under the point where the context menu was opened,
      // not the current mouse position.
      var popup = this.View.Template.Services.Service<IMvcPopupMenuService>();

      if(!popup.PopupMenuVisble)
      {
        return AllalioLookupValue.Empty;
      }

      Guid id;
      string itemName;

      return GetReferenceValue(popup.PopupMenuLocation, out entityItemInfo, out id, out itemName);
    }

    /// <summary>
    /// The result depends only on the configuration item, so it is cached per item.
    /// </summary>
    [AllalioConfigurationCache]
    private static ICfgEntityItemInfo GetReferenceInfo(ICfgTableViewItem item)
    {
      ICfgTableInfo table = item.TableView().EntityItemInfo().TableInfo;

      // A dotted field name such as "A.B" is followed one reference at a time, from the view's
      // table through A's referenced table to B's referenced table; any step that is not a
      // reference ends with null.
      foreach (string name in item.FieldName.Split('.'))
      {
        ICfgTableInfo temp = table.FindFieldByName(name).With(k => k.Reference()).With(k => k.ReferenceTableInfo);

        if(temp == null)
        {
          return null;
        }

        table = temp;
      }

      // Returns the first entity item whose table is the final referenced table, or null when no
      // entity item uses that table.
      return item.Configuration.EntityItemInfos().FirstOrDefault(e => e.TableInfo == table);
    }

    /// <summary>
    ///   Gets a value indicating whether this instance can action view entity by reference.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can action view entity by reference; otherwise, <c>false</c>.
    /// </value>
    private bool BaseCanAction
    {
      get
      {
        // When no context menu is open the commands count as available, so toolbar or shortcut use
        // is not blocked; their execute handlers then find no value and do nothing.
        if (!this.View.Template.Services.Service<IMvcPopupMenuService>().With(i => i.PopupMenuVisble))
        {
          return true;
        }

        ICfgEntityItemInfo entityItemInfo;

        return !this.GetReferenceValue(out entityItemInfo).IsEmpty;
      }
    }

    private string GetCode(ICfgEntityItemInfo entityItemInfo, AllalioLookupValue val)
    {
      // Stays empty when the query returns no row, so callers skip navigation.
      string code = string.Empty;

      this.Connection.WrapSendCommand
      (
        this.Configuration.DatabaseId(),
        packet =>
        {
          // The query asks for the Code of the record whose Id equals the lookup value, using the
          // provider of the referenced table.
          using (var manager = packet.DatabaseServices(true).DatabaseManager(entityItemInfo.GetTableProviderId()))
          {
            manager.Result.Select(typeof(IBfEntityCodeSupport))
                          .StartCriteria()
                          .Add<IBfEntityCodeSupport>(i => i.Property("Id").Eq(val))
                          .EndCriteria()
                          .Columns<IBfEntityCodeSupport>(i => i.Property(j => j.Code))
                          .Execute()
                          .With(i => { code = i.Table.FirstOrDefault().With(j => j[0].As<string>()); });
          }
        }
      );

      return code;
    }

    private string GetCode()
    {
      ICfgEntityItemInfo entityItemInfo;
      AllalioLookupValue val = this.GetReferenceValue(out entityItemInfo);

      if(val.IsEmpty || entityItemInfo == null)
      {
        return null;
      }

      return this.GetCode(entityItemInfo, val);
    }

    private void UpdateActionCaptionByValue(object action, string caption)
    {
      if(!this.View.Template.Services.Service<IMvcPopupMenuService>().With(i => i.PopupMenuVisble))
      {
        return;
      }

      ICfgEntityItemInfo entityItemInfo;
      ((MvcBaseAction)action).Caption = this.GetString(caption).FormatEx(this.GetReferenceValue(out entityItemInfo).ToStringSafe().Cut(40));
    }

    #endregion Handlers


    #region Actions Handlers

    public bool CanActionViewEntityByReference
    {
      get { return this.BaseCanAction; }
    }
    
    private void DoActionViewEntityByReferenceUpdate(object sender, EventArgs ea)
    {
      bool can = this.CanActionViewEntityByReference;

      ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, can);
      ((MvcBaseAction)sender).Visible.SetItemValue(this.ThisClassId, can);

      if (can)
      {
        this.UpdateActionCaptionByValue(sender, "STR_OpenEntityByReference");
      }
    }

    private void DoActionViewEntityByReferenceExecute(object sender, EventArgs ea)
    {
      if(!this.CanActionViewEntityByReference)
      {
        return;
      }

      string code = this.GetCode();

      ViewEntity(code);
    }

    private static void ViewEntity(string code)
    {
      if(code.IsNullOrEmpty())
      {
        return;
      }

      // Opening goes through the kernel's URL handler with a URL built from the code.
      AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.ViewEntity(code));
    }
    
    public bool CanActionFindEntityByReference
    {
      get { return this.BaseCanAction; }
    }
    
    private void DoActionFindEntityByReferenceUpdate(object sender, EventArgs ea)
    {
      bool can = this.CanActionFindEntityByReference;

      ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, can);
      ((MvcBaseAction)sender).Visible.SetItemValue(this.ThisClassId, can);

      if(can)
      {
        this.UpdateActionCaptionByValue(sender, "STR_FindEntityByReference");
      }
    }

    private void DoActionFindEntityByReferenceExecute(object sender, EventArgs ea)
    {
      if(!this.CanActionFindEntityByReference)
      {
        return;
      }

      string code = this.GetCode();

      FindEntity(code);
    }

    private static void FindEntity(string code)
    {
      if(code.IsNullOrEmpty())
      {
        return;
      }

      // Search also goes through the URL handler, with a find URL built from the same code.
      AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.FindEntity(code));
    }

    #endregion Actions Handlers



    #region Checker

    private class Checker : IChecker
    {
      #region IChecker Members

      /// <summary>
      /// Determines whether the specified view is attachable to view.
      /// </summary>
      /// <param name="view">The view.</param>
      /// <param name="template">The template.</param>
      /// <returns>
      ///   <c>true</c> if the specified view is attachable to view; otherwise, <c>false</c>.
      /// </returns>
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // The controller attaches only to grid or tree views whose entity item has at least one
        // reference property, since no other view can show link cells.
        if(view.IsTreeView() || view.IsGridView())
        {
          return view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().EntityItemProperties().Any(i => i.EntityItemReferenceInfo != null);
        }

        return false;
      }

      #endregion IChecker Members
    }

    #endregion Checker
    
    #region Nested type: HotContext

    /// <summary>
    /// Identifies the cell under the pointer by row key, column field name and target entity item.
    /// </summary>
    private class HotContext : IEquatable<HotContext>
    {
      public HotContext(Guid id, string itemName, ICfgEntityItemInfo entityItemInfo)
      {
        this.EntityItemInfo = entityItemInfo;
        this.ItemName = itemName;
        this.Id = id;
      }

      public Guid Id { get; private set; }

      public string ItemName { get; private set; }

      public ICfgEntityItemInfo EntityItemInfo { get; private set; }

      #region IEquatable<HotContext> Members

      /// <summary>
      /// Indicates whether the current object is equal to another object of the same type.
      /// </summary>
      /// <returns>
      /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
      /// </returns>
      /// <param name="other">An object to compare with this object.</param>
      public bool Equals(HotContext other)
      {
        if (ReferenceEquals(null, other))
        {
          return false;
        }


        // EntityItemInfo is compared by reference.
        return other.Id == this.Id && other.ItemName == this.ItemName && other.EntityItemInfo == this.EntityItemInfo;
      }

      #endregion IEquatable<HotContext> Members

      /// <summary>
      /// Serves as a hash function for a particular type. 
      /// </summary>
      /// <returns>
      /// A hash code for the current <see cref="T:System.Object"/>.
      /// </returns>
      public override int GetHashCode()
      {
        // GetHashCodeSafe is used so a null item name or entity item does not throw.
        return this.Id.GetHashCode() ^ this.ItemName.GetHashCodeSafe() ^ this.EntityItemInfo.GetHashCodeSafe();
      }

      /// <summary>
      /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
      /// </summary>
      /// <returns>
      /// true if the specified object  is equal to the current object; otherwise, false.
      /// </returns>
      /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param>
      public override bool Equals(object obj)
      {
        return this.Equals(obj as HotContext);
      }

    }

    #endregion
  }
}
