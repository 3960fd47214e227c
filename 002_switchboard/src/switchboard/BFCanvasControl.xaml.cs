/*
 * Runs one tab of a switchboard busy-field canvas, which holds user entries, free-text labels and
 * dial shortcuts on a grid. They can be selected, dragged, sorted, called, moved to other tabs,
 * and saved to or restored from XML. Each object lives in three places that Canvas_AddEntry and
 * Canvas_RemoveEntry keep in step: the guid-keyed entries table, the sortedPositions grid index
 * and the canvas's visual children, with group and count bookkeeping handled through DBs_AddEntry
 * and DBs_RemoveEntry. Pixel positions come from rasterParams, which hold the cell pitch and items
 * per row for the current layout, so CalcRasterParams must run after a layout change and before
 * objects are placed again. Mouse preview handlers drive the shared dragState through click
 * selection, rubber-band selection and snapped group drags, and most changes end in
 * InsertPos_Reset, which moves the insertion point behind the occupied cells and resizes the
 * canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Xml;
using pelvovo.pbx;
using pelvovo.idx;
using pelvovo.util;
using pelvovo.ldap;

namespace switchboard
{
  public partial class BFCanvasControl : UserControl
  {
    /// <summary>
    /// Shared drag state: the object under the last left press, the start point that drag offsets
    /// count from, the dragging and rubber-band flags, and the selection rectangle shown on the
    /// canvas.
    /// </summary>
    private BFDragState dragState = new BFDragState ();
    /// <summary>
    /// Object under the most recent right-button release, or null when the click hit empty canvas;
    /// the Label and Shortcut context menu handlers add an item only while this is null.
    /// </summary>
    private IBFObject hitRButtonUp;

    /// <summary>
    /// These lowercase handlers forward to internal counterparts, which other code in the assembly
    /// can also call directly.
    /// </summary>
    private void canvas_PreviewMouseLeftButtonDown (object sender, MouseButtonEventArgs e)
    {
      Canvas_PreviewMouseLeftButtonDown (sender, e);
    }

    private void canvas_PreviewMouseLeftButtonUp (object sender, MouseButtonEventArgs e)
    {
      Canvas_PreviewMouseLeftButtonUp (sender, e);
    }

    private void canvas_PreviewMouseRightButtonUp (object sender, MouseButtonEventArgs e)
    {
      Canvas_PreviewMouseRightButtonUp (sender, e);
    }

    private void canvas_PreviewMouseMove (object sender, MouseEventArgs e)
    {
      Canvas_PreviewMouseMove (sender, e);
    }

    private void canvas_SizeChanged (object sender, SizeChangedEventArgs e)
    {
      Canvas_SizeChanged (sender, e);
    }

    /// <summary>
    /// Starts click selection, drag preparation or rubber-band selection on a left press, depending
    /// on what was hit and whether a drag is already running.
    /// </summary>
    internal void Canvas_PreviewMouseLeftButtonDown (object sender, MouseButtonEventArgs e)
    {
      bool handled = false;

      // Recorded before the label edit check, so a press inside a label's text box still counts as
      // a hit on that label.
      dragState.hitLButtonDown = e.Source as IBFObject;

      BFLabelControl label = e.Source as BFLabelControl;
      // Presses inside a label's edit box are left to the text box: no timer, selection change or
      // drag starts.
      if (label != null  &&  label.editControl.IsMouseOver)
      {
        return;
      }

      // A press on empty canvas starts the hold timer; if the mouse is still at exactly the same
      // point when it fires four seconds later, a label is added there.
      if (dragState.hitLButtonDown == null)
      {
        AddLabelTimerStart ();
      }

      if (!dragState.IsDragging)
      {
        // startPoint is the baseline for both the drag threshold check in Canvas_PreviewMouseMove
        // and the snapped offsets in SelectionDrag.
        dragState.startPoint = e.GetPosition (canvas);
        if (dragState.hitLButtonDown != null)
        {
          // When more than one object is selected and Ctrl is up, the group is kept so that a
          // following drag moves all of it; reducing the selection to the clicked object is
          // deferred to button up.
          if (!IsKeyCtrlPressed ()  &&  selection.Count <= 1)
          {
            SelectionClear ();
            SelectionAdd (dragState.hitLButtonDown);
          }
        }
        else
        {
          SelectionClear ();

          // A press on empty canvas begins a rubber-band selection, which sets IsDragging and
          // captures the mouse, so the matching button up ends in DraggingStop.
          DraggingStartRectSelection ();
        }
      }

      // handled is never set to true here, so the event keeps routing to child controls such as a
      // label's edit box.
      e.Handled = handled;
    }

    /// <summary>
    /// Finishes a drag or rubber band if one is running; otherwise it completes click selection,
    /// with Ctrl toggling.
    /// </summary>
    internal void Canvas_PreviewMouseLeftButtonUp (object sender, MouseButtonEventArgs e)
    {
      bool handled = false;
 
      AddLabelTimerStop ();
 
      // Clearing the hit object prevents a later move with the button held from starting a drag
      // from a stale object.
      dragState.hitLButtonDown = null;

      IBFObject bfsource = e.Source as IBFObject;

      BFLabelControl label = e.Source as BFLabelControl;
      if (label != null  &&  label.editControl.IsMouseOver)
      {
        return;
      }

      // While a drag or rubber band is running, the release only ends it and the click selection
      // rules below are skipped.
      if (dragState.IsDragging)
      {
        dragState.startPoint = e.GetPosition (canvas);
        DraggingStop ();
      }
      else
      {
        if (bfsource != null)
        {
          if (IsKeyCtrlPressed ())
          {
            SelectionToggle (bfsource);
          }
          else
          {
            // A plain click on one of several selected objects reduces the selection to that
            // object here; a single selection was already set at button down.
            if (selection.Count > 1)
            {
              SelectionClear ();
              SelectionAdd (bfsource);
            }
          }
        }
        else
        {
          SelectionClear ();
        }
      }

      e.Handled = handled;
    }
    
    // Note: this handler gets fired before the CommandBinding with Key=Commands.BFEntryCmd-Executed
    internal void Canvas_PreviewMouseRightButtonUp (object sender, MouseButtonEventArgs e)
    {
      bool  handled = false;

      // Stored for the context menu click handlers, which run after this preview handler.
      hitRButtonUp = e.Source as IBFObject;

      BFLabelControl label = hitRButtonUp as BFLabelControl;
      // Labels open their own context menu here; canvas_ContextMenuOpening suppresses the canvas
      // menu for them.
      if (label != null  &&  !(label.ContextMenu.IsOpen))
      {
        label.ContextMenu.IsOpen = true;  
      }
      
      e.Handled = handled;
    }

    /// <summary>
    /// Adds a label at the mouse position only when the right-click hit empty canvas; AddLabel also
    /// refuses occupied cells.
    /// </summary>
    private void BFCanvasContextMenu_Click_Label (object sender, RoutedEventArgs e)
    {
      e.Handled = true;

      if (hitRButtonUp == null)
      {
        AddLabel ();
      }
    }

    /// <summary>
    /// Same rule as the label item, but adds a shortcut with a default name and number.
    /// </summary>
    private void BFCanvasContextMenu_Click_Shortcut (object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      
      if (hitRButtonUp == null)
      {
        AddShortcut ();
      }
    }

    /// <summary>
    /// Moves the selection or resizes the rubber band while the mouse is captured, and otherwise
    /// decides whether a press on a selected object has turned into a drag.
    /// </summary>
    internal void Canvas_PreviewMouseMove (object sender, MouseEventArgs e)
    {
      // Capture is taken when a drag or rubber band starts, so every move goes here and is
      // consumed, even outside the canvas bounds.
      if (canvas.IsMouseCaptured)
      {
        if (dragState.IsDragging)
        {
          DraggingDrag (sender, e);
        }
        
        e.Handled = true;
        return;
      }
      
      // A drag starts only with the left button held on an object that is already selected (click
      // selection happened at press) and only once the movement exceeds the system drag threshold
      // on either axis.
      if (e.LeftButton == MouseButtonState.Pressed  &&  !dragState.IsDragging  &&
          dragState.hitLButtonDown != null  &&  dragState.hitLButtonDown.IBFObject_Selected)
      {
        Point  curDragPoint = e.GetPosition (canvas);

        if (Math.Abs (curDragPoint.X - dragState.startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs (curDragPoint.Y - dragState.startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          // The baseline moves to the point where the threshold was crossed, so the snapped drag
          // offsets count from here rather than from the original press.
          dragState.startPoint = curDragPoint;

          DraggingStart ();
        }

        e.Handled = true;
      }
    }
    
    // Note: this handler gets fired before the CommandBinding with Key=Commands.BFEntryCmd-Executed
    private void canvas_ContextMenuOpening (object sender, ContextMenuEventArgs e)
    {
      // Labels open their own menu in Canvas_PreviewMouseRightButtonUp, so the canvas menu is
      // cancelled for them.
      BFLabelControl label = e.Source as BFLabelControl;
      if (label != null)
      {
        e.Handled = true;
        return;
      }
      
      bfContextMenu.Populate_ContextMenu (sender as FrameworkElement);
    }

    private void MoveBFEntries_Command_Executed (object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;

      // The parameter is the name of the target tab, resolved through parent.bfTabs.GetTabByName.
      var param = e.Parameter as string;
      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine ("CMD: Move BF Entries: param='{0}'", param != null ? param : "");
      }

      MoveSelectedEntriesToOtherBF (param);
    }

    private void EditBFEntries_Command_Executed (object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;

      var param = e.Parameter as string;
      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine ("CMD: Edit BF Entries: param='{0}'", param != null ? param : "");
      }

      // Deletion is delegated to parent.bfTabs rather than this canvas, then keyboard focus
      // returns to the search input.
      if (param != null  &&  param.Contains ("PARAM_Delete"))
      {
        parent.bfTabs.SelectionDeleteFromDB ();

        swApp.TrySearchSetInputFocus ();
      }
    }

    /// <summary>
    /// Scope passed to SelectionAdd(Select, string); byGroup expects a group name as its parameter.
    /// </summary>
    public enum Select
    {
      all,
      byGroup,
      byLocation
    };

    private void SelectBFEntries_Command_Executed (object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      
      var param  = e.Parameter as string;
      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine ("CMD: Select BF Entries: param='{0}'", param != null ? param : "");
      }

      if (param != null)
      {
        // Bit tests on Keyboard.Modifiers: holding Ctrl or Alt adds to the current selection
        // instead of replacing it.
        bool  keepSelection = (((long)Keyboard.Modifiers) & ((long)ModifierKeys.Control)) > 0  ||  
                              (((long)Keyboard.Modifiers) & ((long)ModifierKeys.Alt))     > 0;
        if (param.Contains ("PARAM_SelectAll"))
        {
          if (!keepSelection)
          {
            SelectionClear ();
          }

          // The add goes through parent.bfTabs; only the clearing above is done on this canvas
          // directly.
          parent.bfTabs.SelectionAdd (Select.all, null);
          
          swApp.TrySearchSetInputFocus ();

          return;
        }
        if (param.Contains ("PARAM_SelectGroup;"))
        {
          // The prefix is stripped to leave the group name, for example "PARAM_SelectGroup;Sales"
          // gives "Sales".
          var grpName  = param.Replace ("PARAM_SelectGroup;", "");
          if (grpName != null)
          {
            if (!keepSelection)
            {
              SelectionClear ();
            }

            parent.bfTabs.SelectionAdd (Select.byGroup, grpName);
          }

          swApp.TrySearchSetInputFocus ();
        }
      }
    }

    /// <summary>
    /// Unknown results from an unrecognised sort parameter and makes SortEntries do nothing.
    /// </summary>
    public enum CanvasSortOrder
    {
      Unknown, 
      DisplayName,
      Number
    };

    /// <summary>
    /// Dispatches to the sort for the chosen order; hasDoublettes comes back true when two selected
    /// objects share one grid cell, in which case that sort applied nothing.
    /// </summary>
    private void SortEntries (CanvasSortOrder so, ref bool hasDoublettes)
    {
      hasDoublettes = false;

      switch (so)
      {
      case CanvasSortOrder.DisplayName:
        SortEntriesByDisplayName (ref hasDoublettes);
        break;
      
      case CanvasSortOrder.Number:
        SortEntriesByNumber (ref hasDoublettes);
        break;

      default:
        break;
      }
    }

    /// <summary>
    /// Clears any old warning, sorts, and if a shared cell blocked the sort, moves the surplus
    /// entries out of the shared cells and reports how many were moved.
    /// </summary>
    private void SortEntries (CanvasSortOrder so)
    {
      swApp.GuiClearWarningStatus ();

      bool hasDoublettes = false;
      SortEntries (so, ref hasDoublettes);
      if (hasDoublettes)
      {
        ResolvePosDoublettes ();
      }
    }

    /// <summary>
    /// Maps the parameter to a sort order; "PARAM_DisplayName" is tested first, and neither match
    /// leaves Unknown. Exceptions are logged rather than propagated.
    /// </summary>
    private void Sort_Command_Executed (object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        e.Handled = true;
        var param = e.Parameter as string;
        if (Tracer.traceToBuf)
        {
          Tracer.WriteLine ("CMD: Sort: param='{0}'", param != null ? param : "");
        }

        if (param != null)
        {
          var  order  = CanvasSortOrder.Unknown;

          if (param.Contains ("PARAM_DisplayName"))
          {
            order = CanvasSortOrder.DisplayName;
          }
          else if (param.Contains ("PARAM_Number"))
          {
            order = CanvasSortOrder.Number;
          } 

          SortEntries (order);
        }
        
        swApp.TrySearchSetInputFocus ();
      }
      catch (Exception ex)
      {
        swApp.GuiLogException ("BF: Sorting failed!", ex);
      }
    }

    /// <summary>
    /// Calls or shows details for an entry identified by guid, or calls a shortcut number when no
    /// entry control matches.
    /// </summary>
    private void BFEntryCmd_Command_Executed (object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      
      var param = e.Parameter as string;
      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine ("CMD: BFEntryCmd: param='{0}'", param != null ? param : "");
      }

      string  guid    = null;
      string  e164    = null;
      if (param != null)
      {
        BFEntryControl bfeControl = null;
        // The parameter has the form "<action>;guid=<id>" or "<action>;e164=<number>"; only the
        // first two fields are read.
        var split = param.Split (';');
        if (split != null  &&  split.Length >= 2)
        {
          // Both values come from the same second field, for example "PARAM-Call;guid=abc" gives
          // guid "abc", while "PARAM-Call;e164=0301234" gives e164 "0301234" and a guid string
          // that matches no entries key, so the shortcut branch runs.
          guid    = split [1].Replace ("guid=", "");
          e164    = split [1].Replace ("e164=", "");
          
          if (!String.IsNullOrEmpty (guid))
          {
            bfeControl = entries [guid] as BFEntryControl;
          }

          if (bfeControl != null)
          {
            // "PARAM-CallNoCF" contains "PARAM-Call", so it must be tested first or a
            // no-forwarding call would be placed as an ordinary call.
            if (split [0].Contains ("PARAM-CallNoCF"))
            {
              Call_BFEntry (bfeControl.viewModel.BFEntry, "PARAM-CallNoCF");
            }
            else if (split [0].Contains ("PARAM-Call"))
            {
              Call_BFEntry (bfeControl.viewModel.BFEntry, null);
            }
            else if (split [0].Contains ("PARAM-Details"))
            {
              BFEntryCommand_Details (bfeControl);
            }
          }
          else
          {
            if (!String.IsNullOrEmpty (e164))
            {
              if (split [0].Contains ("PARAM-CallNoCF"))
              {
                Call_BFShortcut (e164, "PARAM-CallNoCF");
              }
              else
              {
                Call_BFShortcut (e164, null);
              }
            }
          }
        }
      }
      
      swApp.TrySearchSetInputFocus ();
    }
    
    /// <summary>
    /// Switches to the PBX search screen and asks the current search handler to show details for
    /// the entry's location and internal name.
    /// </summary>
    private void BFEntryCommand_Details (BFEntryControl bfeControl)
    {
      BFEntry bfEntry = bfeControl.viewModel.BFEntry;
      if (bfEntry != null)
      {
        swApp.ShowSearchScreen (ISearchScreen.PbxSearch);
        
        ISwitchboardSearchHandler  ssh  = swApp.currentSearchHandler;
        if (ssh != null)
        {
          ssh.SwSearchSingleObjectDetails (bfEntry.location, null
                                          ,bfEntry._name, null);
        }
      }
    }

    private void AddItem_Command_Executed (object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      
      var param = e.Parameter as string;
      if (Tracer.traceToBuf)
      {
        Tracer.WriteLine ("CMD: AddItem: param='{0}'", param != null ? param : "");
      }

      if (param != null)
      {
        if (param.Contains ("PARAM-AddLabel"))
        {
          // lastCanAddLabelPoint is the grid-snapped mouse point recorded by the last CanAddLabel
          // call, not the current mouse position.
          AddLabel (lastCanAddLabelPoint);
        }
        else if (param.Contains ("PARAM-AddShortcut"))
        {
          AddShortcut (lastCanAddLabelPoint);
        }
      }
      
      swApp.TrySearchSetInputFocus ();
    }

//-------------------------------------------------------------------------

    internal BFLayoutParameter[]  bfLayouts;

    /// <summary>
    /// The layout at bfLayouts[bfEntryLayOutSelector]; CalcRasterParams and IBFObject_LayoutChanged
    /// read it, so it must be set before either is used.
    /// </summary>
    internal BFLayoutParameter    curBFLayout = null;
    /// <summary>
    /// Index into bfLayouts; it also matches the position of the checked item in the layout
    /// button's menu and is written to the persistence file as "layout".
    /// </summary>
    private int                   bfEntryLayOutSelector = 0;

    /// <summary>
    /// Builds bfLayouts from the child nodes of a layouts element, one BFLayoutParameter per child,
    /// with each attribute optional.
    /// </summary>
    internal void SetEntryLayoutData (XmlNode layouts)
    {
      int        nENum     = 0;
      // Once layouts came from the persistence file, later calls are ignored, so file layouts win
      // over the resource defaults.
      if (layouts == null  ||  hasLayoutsReadFromFile)
      {
        return;
      }
      
      bfLayouts = new BFLayoutParameter [layouts.ChildNodes.Count];
      foreach (XmlNode node in layouts.ChildNodes)
      {
        int     template = 0;
        // Defaults used when a node lacks an attribute: width 58, height 32, font size 9, template
        // 0. Values are parsed with the current culture's number format.
        double  width    = 58;
        double  height   = 32;
        double  fontSize = 9;
        foreach (XmlAttribute attr in node.Attributes)
        {
          // Attribute names are compared case-insensitively, so "Width" and "width" both match.
          if (0 == string.Compare ("width", attr.Name, true))
          {
            width = double.Parse (attr.Value);
          }
          else if (0 == string.Compare ("height", attr.Name, true))
          {
            height = double.Parse (attr.Value);
          }
          else if (0 == string.Compare ("fontsize", attr.Name, true))
          {
            fontSize = double.Parse (attr.Value);
          }
          else if (0 == string.Compare ("template", attr.Name, true))
          {
            template = int.Parse (attr.Value);
          }
        }
        // The index is taken before the increment and the argument after it, so the first node is
        // stored at index 0 with number 1, the second at index 1 with number 2.
        bfLayouts [nENum++]  = new BFLayoutParameter (nENum, template, width, height, fontSize);
      }
    }

    /// <summary>
    /// Setting it selects curBFLayout and moves the check mark in the layout menu; it does not
    /// recalculate the raster or move objects, which SetBFEntryLayOut does.
    /// </summary>
    internal int BFEntryLayOutSelector
    {
      get
      {
        return bfEntryLayOutSelector;
      }
      set
      {
        bfEntryLayOutSelector = value;
        // An index outside bfLayouts throws here. The menu item at the same index is then checked,
        // so menu items are expected in layout order.
        curBFLayout = bfLayouts [bfEntryLayOutSelector];

        // set layout menu check for layout
        if (parent != null  &&
            parent.layoutButton != null  &&
            parent.layoutButton.ContextMenu != null  &&
            parent.layoutButton.ContextMenu.Items != null)
        {
          //clear all layout menu checks. 
          foreach (MenuItem item in parent.layoutButton.ContextMenu.Items)
          {
            item.IsChecked = false;
          }

          //reset layout menu check for layout 
          MenuItem  mi  = parent.layoutButton.ContextMenu.Items [bfEntryLayOutSelector] as MenuItem;
          if (mi != null)
          {
            mi.IsChecked = true;
          }
        }
      }
    }

    /// <summary>
    /// Switches layout and re-places every object at its same grid cell using the new cell pitch,
    /// then moves the insertion point.
    /// </summary>
    internal void SetBFEntryLayOut (int layout)
    {
      BFEntryLayOutSelector  = layout;

      // Must run before the loop so that the positions below use the new layout's pitch.
      CalcRasterParams ();

      List<IBFObject>  entries = sortedPositions.QueryAll ();
      if (entries != null)
      {
        foreach (IBFObject bfo in entries)
        {
          // Column and row stay the same while pixels change, for example column 3 at a 60 px
          // pitch moves from 180 px to 210 px when the pitch becomes 70.
          sortedPositions.Update (bfo, bfo.IBFObject_Col * rasterParams.itemAlignX,
                                       bfo.IBFObject_Row * rasterParams.itemAlignY,
                                  rasterParams);
          bfo.IBFObject_LayoutChanged (curBFLayout);
        }
        entries.Clear ();
      }

      InsertPos_Reset ();
    }

    /// <summary>
    /// Cycles through layouts and wraps around, for example with 3 layouts, index 2 becomes (2 + 1)
    /// % 3 = 0.
    /// </summary>
    internal void ToggleBFEntryLayOut ()
    {
      var numLayouts = bfLayouts != null ? bfLayouts.Length : 2;
      var layout     = (BFEntryLayOutSelector + 1) % (numLayouts);
      SetBFEntryLayOut (layout);
    }

    //------------------------------------

    private ulong insertX = 0;
    /// <summary>
    /// Pixel coordinates of the next free cell, where Canvas_AddEntry without a position places
    /// objects.
    /// </summary>
    private ulong insertY = 0;

    #region Raster and Canvas calculations

    /// <summary>
    /// Draws a 2×2 px green dot at the insertion point while debug is true; it is created once and
    /// moved on later calls.
    /// </summary>
    private void ShowInsertMarker ()
    {
      if (debug == false)
      {
        return;
      }

      if (circle == null)
      {
        circle = new Ellipse ();
        circle.Width = 2;
        circle.Height = 2;
        circle.Fill = Brushes.LimeGreen;
        Panel.SetZIndex (circle, 3);
        circle.ToolTip = "just debugging";
        canvas.Children.Add (circle);
      }

      Canvas.SetLeft (circle, insertX);
      Canvas.SetTop (circle, insertY);
    }

    /// <summary>
    /// Grows the canvas when the insertion point comes within two rows of its bottom, for example
    /// ActualHeight 400 and row height 36 give h = 328, so insertY 360 sets Height to 360 + 5 × 36
    /// = 540. The vertical scroll bar appears only when the canvas is taller than the parent.
    /// </summary>
    private void AdaptCanvasSize ()
    {
      int  h = (int)canvas.ActualHeight - 2 * (int)rasterParams.itemAlignY;
      if ((int)insertY > h)
      {
        canvas.Height = insertY + 5 * rasterParams.itemAlignY;
      }

      if (canvas.Height > parent.ActualHeight)
      {
        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
      }
      else
      {
        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
      }
    }

    //----------------------------------------

    private Ellipse circle      = null;
    /// <summary>
    /// Gates the insertion marker in ShowInsertMarker.
    /// </summary>
    private bool    debug       = true;

    /// <summary>
    /// Advances a position by one cell in reading order and wraps to the start of the next row once
    /// the column reaches itemsPerRow, for example with pitch 60 and 5 per row, X 240 becomes 300,
    /// column 5 wraps, and X becomes 0 with Y one row lower.
    /// </summary>
    private void Pos_Proceed (ref ulong X, ref ulong Y)
    {
      X += rasterParams.itemAlignX;
      ulong c = X / rasterParams.itemAlignX;
      if (c >= rasterParams.itemsPerRow)
      {
        Y += rasterParams.itemAlignY;
        X = 0;
      }
    }

    /// <summary>
    /// Moves the insertion point to the cell after (left, top), but only forward: both are turned
    /// into row-major cell indices, and a position earlier than the current insertion point is
    /// ignored.
    /// </summary>
    private void InsertPos_SetBehind (ulong left, ulong top)
    {
      Pos_Proceed (ref left, ref top);

      // Cell index = row × itemsPerRow + column, for example row 2 and column 3 with 10 per row
      // give 23.
      ulong  i1 = ((insertY / rasterParams.itemAlignY) * rasterParams.itemsPerRow +
                    insertX / rasterParams.itemAlignX);

      ulong  i2 = ((top     / rasterParams.itemAlignY) * rasterParams.itemsPerRow +
                    left    / rasterParams.itemAlignX);

      if (i2 >= i1)
      {
        insertX = left;
        insertY = top;
      }
    }

    /// <summary>
    /// Recomputes the insertion point from the position sortedPositions reports as last, then
    /// updates the marker and canvas height; most add, remove, move and resize paths end here.
    /// </summary>
    private void InsertPos_Reset ()
    {
      insertX = 0;
      insertY = 0;

      sortedPositions.GetLastTopLeft (out insertX, out insertY);

      // With an empty entries table the reported position is used as is instead of being advanced
      // by a cell.
      if (entries.Count > 0)
      {
        InsertPos_SetBehind (insertX, insertY);
      }

      ShowInsertMarker ();
      AdaptCanvasSize ();
    }

    #endregion

    #region BF Entry add/remove

    /// <summary>
    /// All objects on this tab keyed by their guid string; labels and shortcuts are included, so
    /// lookups cast to the wanted control type.
    /// </summary>
    private Hashtable entries = new Hashtable (4000);
    /// <summary>
    /// Selected objects keyed by guid; IBFObject_Selected on each object mirrors membership, and
    /// the Selection methods keep both in step.
    /// </summary>
    internal Hashtable selection = new Hashtable (4000);
    /// <summary>
    /// Grid index of object positions; it answers cell, line and rectangle queries and drives
    /// insertion and persistence order.
    /// </summary>
    private SortedCanvasPositions sortedPositions = new SortedCanvasPositions ();
    /// <summary>
    /// Cell pitch and items per row derived from curBFLayout and the control width.
    /// </summary>
    private RasterParameters rasterParams = new RasterParameters ();

    /// <summary>
    /// Registers an object in this tab's tables, sets its back-reference to this tab and notifies
    /// the tab collection.
    /// </summary>
    private void DBs_AddEntry (IBFObject bfo)
    {
      // Hashtable.Add throws on a duplicate key, so an object whose guid is already on this tab
      // cannot be added twice.
      entries.Add (bfo.IBFObject_GetGuid (), bfo);
      bfo.IBFObject_Tab = this;

      parent.bfTabs.EntryAdded (bfo);

      var  bfe  = bfo               as BFEntryControl;
      var  bfs  = bfo               as BFShortcutControl;

      // Only entries feed the group database, while entries and shortcuts both count toward
      // NumBFEntries and labels count toward neither.
      if (bfe != null  ||  bfs != null)
      {
        if (bfe != null)
        {
          groupDB.AddEntry (bfe.IBFObject_GetGuid (), bfe.viewModel.BFEntry.groups);
        }
        tabEntry.NumBFEntries += 1;
      }
    }

    /// <summary>
    /// Reverses DBs_AddEntry, including the group and count updates.
    /// </summary>
    private void DBs_RemoveEntry (IBFObject bfo)
    {
      entries.Remove (bfo.IBFObject_GetGuid ());
      bfo.IBFObject_Tab = null;

      parent.bfTabs.EntryRemoved (bfo);

      var  bfe  = bfo               as BFEntryControl;
      var  bfs  = bfo               as BFShortcutControl;
      if (bfe != null  ||  bfs != null)
      {
        if (bfe != null)
        {
          groupDB.RemoveEntry (bfo.IBFObject_GetGuid (), bfe.viewModel.BFEntry.groups);
        }
        tabEntry.NumBFEntries -= 1;
      }
    }

    /// <summary>
    /// Updates group membership for entries only, using both the new and the previous group lists.
    /// </summary>
    private void DBs_GroupChangedForEntry (IBFObject bfo, IGroup[] oldGroups)
    {
      var bfe = bfo as BFEntryControl;
      if (bfe != null)
      {
        groupDB.GroupChangedForEntry (bfe.IBFObject_GetGuid (), bfe.viewModel.BFEntry.groups, oldGroups);
      }
    }
    
    /// <summary>
    /// Places an object at explicit pixel coordinates, used by persistence reading and by adding
    /// labels and shortcuts at a point.
    /// </summary>
    private void Canvas_AddEntry (IBFObject bfo, double left, double top)
    {
      // Off-grid coordinates only flag the index for realignment, for example left 130 with pitch
      // 60 leaves 10 and sets the flag; ReadPersistenceInfo acts on it.
      if (((ulong)(left) % rasterParams.itemAlignX) > 0  ||  
          ((ulong)(top) % rasterParams.itemAlignY) > 0)
      {
        sortedPositions.IsRealignmentNeeded = true;
      }
      
      // add to Sorted Entries list (containing current positions)
      sortedPositions.Update (bfo, left, top, rasterParams);

      // Order: position index, then tables, then visual tree, then the insertion point, which may
      // just have been taken by this object.
      DBs_AddEntry (bfo);
      canvas.Children.Add (bfo as UserControl);

      InsertPos_Reset ();
    }
    
    /// <summary>
    /// Places an object at the current insertion point after applying the current layout, which the
    /// positioned overload does not do.
    /// </summary>
    private void Canvas_AddEntry (IBFObject bfo)
    {
      bfo.IBFObject_LayoutChanged (curBFLayout);

      // add to Sorted Entries list (containing current positions)
      sortedPositions.Update (bfo, insertX, insertY, rasterParams);

      DBs_AddEntry (bfo);
      canvas.Children.Add (bfo as UserControl);
      
      InsertPos_Reset ();
    }

    /// <summary>
    /// Applies a user change from the PBX to the matching entry control, if any.
    /// </summary>
    internal void GuiUserDBUpdate (string ip, string location, IUser user, IUserDBUpdateAction action, IGroup [] oldGroups)
    {
      BFEntryControl bfeControl  = (entries [user.guid]) as BFEntryControl;
      bool  groupChange  = false;
      switch (action)
      {
      case IUserDBUpdateAction.remove:
        {
          // Removal only marks the entry as removed; the control stays on the canvas and in all
          // tables.
          bfeControl.viewModel.bfEntry.Removed = true;
        }
        break;

      case IUserDBUpdateAction.add:
      case IUserDBUpdateAction.update:
        {
          // Unknown users are added as new entries at the insertion point; known ones are updated
          // in place and lose their removed mark.
          if (bfeControl == null)
          {
            bfeControl = new BFEntryControl (this);
            bfeControl.viewModel.bfEntry = new BFEntry (user, location);
            Canvas_AddEntry (bfeControl);
          }
          else
          {
            bfeControl.viewModel.bfEntry.Update (user, location);
            if (bfeControl.viewModel.bfEntry.Removed)
            {
              bfeControl.viewModel.bfEntry.Removed = false;
            }
            
            // for users, groups are reported along with an add/modify action
            if (action == IUserDBUpdateAction.add)
            {
              groupChange = true;
            }
          }

          // Diversion state is refreshed on every add or update, and a user without configuration
          // clears it.
          ReadDiversions (bfeControl, user.userCfg != null ? user.userCfg.diversions : null);
        }
        break;
      
      case IUserDBUpdateAction.groupsHaveChanged:
        {
          groupChange = true;
        }
        break;
      }

      // For a known user reported with add, or for an explicit group change, the new groups are
      // copied and the group database is told about the old ones.
      if (groupChange)
      {
        bfeControl.viewModel.BFEntry.groups = user.groups;
        DBs_GroupChangedForEntry (bfeControl, oldGroups);
      }
    }

    /// <summary>
    /// Derives forwarding state from the user's diversion list: unconditional busy (CFB) and
    /// unconditional forwarding (CFU) entries set cfnr and cfu.
    /// </summary>
    private void ReadDiversions (BFEntryControl bfeControl, IDiversion[] diversions)
    {
      var bfEntry  = bfeControl != null ? bfeControl.viewModel.bfEntry : null;
      if (bfEntry == null)
      {
        return;
      }
      
      if (diversions == null)
      {
        bfEntry.HasDiversion = false;
        bfEntry.cfnr = null;
        bfEntry.cfu  = null;
      }
      else
      {
        int cfnrNum  = 0;
        int cfuNum   = 0;
        foreach (var diversion in diversions)
        {
          if (diversion == null)
          {
            // Processing stops at the first null element; diversions after it are ignored.
            break;
          }
          
          // Only diversions with an empty boolean condition count, and for each type the last one
          // listed wins.
          if (String.IsNullOrEmpty (diversion.boolean))
          {
            switch (diversion.type)
            {            
            case IDiversionType.CFU:
              cfuNum++;
              bfEntry.cfu = diversion.dest;
              break;

            case IDiversionType.CFB:
              cfnrNum++;
              bfEntry.cfnr = diversion.dest;
              break;
            }
          }
        }
        
        // A type with no counted diversion is cleared, for example a list holding only a
        // conditional CFU and an unconditional CFB to 300 leaves cfu null, cfnr "300" and
        // HasDiversion true.
        if (!String.IsNullOrEmpty (bfEntry.cfu) && cfuNum <= 0)
        {
          bfEntry.cfu = null;
        }
        
        if ( !String.IsNullOrEmpty (bfEntry.cfnr) && cfnrNum <= 0)
        {
          bfEntry.cfnr = null;
        }

        bfEntry.HasDiversion = cfuNum > 0 || cfnrNum > 0;
      }
    }
    
    /// <summary>
    /// Marks every entry control as removed; labels and shortcuts are not affected.
    /// </summary>
    private void MarkAllAsRemoved ()
    {
      foreach (DictionaryEntry entry in entries)
      {
        var bfe = entry.Value as BFEntryControl;
        if (bfe != null)
        {
          if (!bfe.viewModel.bfEntry.Removed)
          {
            bfe.viewModel.bfEntry.Removed = true;
          }
        }
      }
    }

    /// <summary>
    /// Only a lost PBX session is handled here, and it marks all entries as removed rather than
    /// deleting them.
    /// </summary>
    internal void GuiNotify (IPbxNotify notification, string info)
    {
      switch (notification)
      {
      case IPbxNotify.SessionLost:
      {
        MarkAllAsRemoved ();
      }
      break;
      }
    }
    
    /// <summary>
    /// Removes an object from the position index, tables and visual tree; it does not move the
    /// insertion point, which callers do afterwards.
    /// </summary>
    private void Canvas_RemoveEntry (IBFObject bfo)
    {
      // remove from Sorted Entries list (containing current positions)
      sortedPositions.Remove (bfo);

      DBs_RemoveEntry (bfo);
      canvas.Children.Remove (bfo as UserControl);
    }

    /// <summary>
    /// Moves every selected object to the named tab, where each lands at that tab's insertion point
    /// with that tab's layout; an unknown name does nothing.
    /// </summary>
    private void MoveSelectedEntriesToOtherBF (string targetBFName)
    {
      BFCanvasControl  tabTarget = parent.bfTabs.GetTabByName (targetBFName);
      if (tabTarget != null)
      {
        foreach (DictionaryEntry d in selection)
        {
          var bfo = d.Value as IBFObject;
          if (bfo == null)
          {
            break;
          }

          Canvas_RemoveEntry (bfo);
          tabTarget.Canvas_AddEntry (bfo);

          bfo.IBFObject_Selected = false;
        }

        // Canvas_RemoveEntry changes entries but not selection, so the selection can be enumerated
        // above and is emptied only afterwards.
        selection.Clear ();

        InsertPos_Reset ();
      }
    }

    #endregion
 
    #region Raster and Dragging stuff

    /// <summary>
    /// Rounds each component toward zero to a multiple of the cell pitch, for example 130 with
    /// pitch 60 becomes 120 and -130 becomes -120, because % keeps the sign of the dividend.
    /// </summary>
    private void Canvas_SnapToGrid (ref Vector vec)
    {
      vec.X = vec.X - (vec.X % rasterParams.itemAlignX);
      vec.Y = vec.Y - (vec.Y % rasterParams.itemAlignY);
    }
    
    private void Canvas_SnapToGrid (ref Point pos)
    {
      pos.X = pos.X - (pos.X % rasterParams.itemAlignX);
      pos.Y = pos.Y - (pos.Y % rasterParams.itemAlignY);
    }
    
    private void Canvas_SnapToGrid (ref double left, ref double top)
    {
      left = left - (left % rasterParams.itemAlignX);
      top  = top  - (top  % rasterParams.itemAlignY);
    }
    
    /// <summary>
    /// Derives the cell pitch from curBFLayout, which must already be set.
    /// </summary>
    private void CalcRasterParams ()
    {      
      rasterParams.Calculate (curBFLayout);
    }

    internal string   canvasName;
    internal string   Guid;    // consider it a "remote" name

    /// <summary>
    /// Owning busy-field control; it supplies bfTabs, the layout button, its view model and the
    /// height used for the scroll bar decision.
    /// </summary>
    internal BFControl  parent;
    /// <summary>
    /// Set only when the main window is a Window1 when this tab starts up, and stays null
    /// otherwise.
    /// </summary>
    private ISwitchboardApp   swApp;

    internal bool   isMainTab = false;

    /// <summary>
    /// Tab descriptor whose NumBFEntries counts this tab's entries and shortcuts.
    /// </summary>
    internal BFTabsViewModel.BFTabEntry  tabEntry;

    internal BFContextMenu  bfContextMenu;

    /// <summary>
    /// Group membership for entries on this tab, used by the byGroup selection.
    /// </summary>
    internal BFGroupDB  groupDB = new BFGroupDB ();

    internal BFCanvasControlViewModel viewModel;

    /// <summary>
    /// The tab starts hidden, and the context menu is created before Startup because it takes this
    /// control.
    /// </summary>
    public BFCanvasControl (BFControl parent, string canvasName, string Guid, bool isMainTab)
    {
      InitializeComponent ();
      
      this.Visibility = Visibility.Hidden;
      
      bfContextMenu = new BFContextMenu (this);

      Startup (parent, canvasName, Guid, isMainTab);
    }
    #endregion

    /// <summary>
    /// Loads the layout table from the "EntryLayoutData" resource, then selects layout 0 and the
    /// raster derived from it.
    /// </summary>
    private void Startup (BFControl parent, string canvasName, string Guid, bool isMainTab)
    {
      this.canvasName = canvasName;
      this.Guid       = Guid;
      this.parent     = parent;
      
      this.isMainTab = isMainTab;

      var entryLayoutDataProvider = parent.FindResource ("EntryLayoutData") as XmlDataProvider;
      if (entryLayoutDataProvider != null  &&
          entryLayoutDataProvider.Document != null)
      {
        SetEntryLayoutData (entryLayoutDataProvider.Document.ChildNodes [0]);
      }
      // Order matters: the selector indexes bfLayouts, and CalcRasterParams reads the curBFLayout
      // that the selector sets.
      BFEntryLayOutSelector = 0;
      CalcRasterParams ();

      if (Application.Current.MainWindow != null  &&  Application.Current.MainWindow.GetType () == typeof (Window1))
      {
        swApp   = (ISwitchboardApp)Application.Current.MainWindow;
      }
      
      viewModel = new BFCanvasControlViewModel ();
      this.DataContext = viewModel;
    }

    #region == BFCanvasControl persistence ==

    internal void SetDefaultPersistenceInfo ()
    {
    }

    internal void WritePersistenceInfo (XmlDocument bfDoc, XmlNode statesNode)
    {
      BusyFieldWriteToFile (bfDoc, statesNode);
    }

    /// <summary>
    /// Reads layouts and objects, then realigns everything once if any loaded position was off the
    /// grid.
    /// </summary>
    internal void ReadPersistenceInfo (XmlDocument bfDoc, XmlNode bfEntriesNode)
    {
      BusyFieldReadFromFile (bfDoc, bfEntriesNode);
      
      // Check if a realignment is needed, i.e. 
      // - up until this point, we were unable to read the persistence file
      // and thus set up default BF entries for an unknown layout.
      // - read layout information is different from what we used for generating default entries.
      if (sortedPositions.IsRealignmentNeeded)
      {
        sortedPositions.RealignAll (curBFLayout, rasterParams);
        InsertPos_Reset ();
      }
    }
    
    /// <summary>
    /// Set when reading the persistence data fails; writing is then skipped so the file is not
    /// replaced by the partial set read before the failure.
    /// </summary>
    private bool  fatalError_ConfigRead = false;
    /// <summary>
    /// Set once file layouts were loaded; SetEntryLayoutData and ReadLayoutsFromFile then ignore
    /// further layout input.
    /// </summary>
    private bool  hasLayoutsReadFromFile = false;
    /// <summary>
    /// The layouts element read from the file, kept so WriteLayoutsToFile can copy it into a
    /// document that lacks one.
    /// </summary>
    private XmlNode  nodeLayouts = null;
    
    /// <summary>
    /// Appends a "bf-entries" element describing this tab and its objects to statesNode, then
    /// copies the layouts into the document if needed. Exceptions are logged, not propagated.
    /// </summary>
    private void BusyFieldWriteToFile  (XmlDocument bfDoc, XmlNode  statesNode)
    {
      try
      {
        if (fatalError_ConfigRead)
        {
          return;
        }
        
        // An empty tab writes nothing, not even the tab element.
        if (this.entries == null  ||  this.entries.Count <= 0)
        {
          return;
        }
        
        XmlNode     bfEntriesNode = bfDoc.CreateNode (XmlNodeType.Element, "bf-entries", null);
        
        XmlAttribute attr1 = bfDoc.CreateAttribute ("tab");
        attr1.Value        = canvasName;
        bfEntriesNode.Attributes.Append (attr1);
        
        // The main tab is marked with isMainTab and other tabs with their guid, so each element
        // carries exactly one of the two.
        if (isMainTab)
        {
          attr1 = bfDoc.CreateAttribute ("isMainTab");
          attr1.Value        = isMainTab.ToString ();
          bfEntriesNode.Attributes.Append (attr1);
        }
        
        if (!isMainTab)
        {
          attr1       = bfDoc.CreateAttribute ("guid");
          attr1.Value = this.Guid;
          bfEntriesNode.Attributes.Append (attr1);
        }
        
        attr1        = bfDoc.CreateAttribute ("layout");
        attr1.Value  = BFEntryLayOutSelector.ToString ();
        bfEntriesNode.Attributes.Append (attr1);
        
        // Objects are written in sortedPositions order, so reading adds them back in the same
        // order.
        List<IBFObject>  entries = sortedPositions.QueryAll ();
        if (entries != null)
        {
          foreach (IBFObject bfo in entries)
          {
            var bfe = bfo as BFEntryControl;
            var bfl = bfo as BFLabelControl;
            var bfs = bfo as BFShortcutControl;
            var bfUc = bfo.IBFObject_GetUserControl ();
            
            string  name = null;
            if (bfe != null)
            {
              name = "bf-entry";
            }
            else if (bfl != null)
            {
              name = "bf-label";
            }
            else if (bfs != null)
            {
              name = "bf-shortcut";
            }
            // The element name follows the control type: "bf-entry", "bf-label" or "bf-shortcut".
            XmlNode node = bfDoc.CreateNode (XmlNodeType.Element, name, null);
            
            // Guid
            if (bfe != null)
            {
              attr1       = bfDoc.CreateAttribute ("guid");
              attr1.Value = bfo.IBFObject_GetGuid ();
              node.Attributes.Append (attr1);
            }
            
            // Position
            attr1       = bfDoc.CreateAttribute ("col");
            // col and row are grid cells, not pixels; reading multiplies them by the current cell
            // pitch.
            attr1.Value = bfo.IBFObject_Col.ToString ();
            node.Attributes.Append (attr1);
            
            attr1       = bfDoc.CreateAttribute ("row");
            attr1.Value = bfo.IBFObject_Row.ToString ();
            node.Attributes.Append (attr1);
            
            // Location and Name
            if (bfe != null)
            {
              if (!String.IsNullOrEmpty (bfe.viewModel.BFEntry.location))
              {
                attr1       = bfDoc.CreateAttribute ("loc");
                attr1.Value = bfe.viewModel.BFEntry.location.ToString ();
                node.Attributes.Append (attr1);
              }
              
              attr1       = bfDoc.CreateAttribute ("name");
              attr1.Value = bfe.viewModel.BFEntry.Name.ToString ();
              node.Attributes.Append (attr1);
            }
            
            if (bfl != null)
            {
              attr1       = bfDoc.CreateAttribute ("name");
              // A label saves its edited text when the edit box has any, and its initial content
              // otherwise.
              attr1.Value = ((bfl.editControl != null  &&  !String.IsNullOrEmpty (bfl.editControl.Text)) ? bfl.editControl.Text : bfl.initContent);
              node.Attributes.Append (attr1);
            }
            
            if (bfs != null)
            {
              attr1       = bfDoc.CreateAttribute ("name");
              attr1.Value = bfs.viewModel.Name;
              node.Attributes.Append (attr1);
              
              attr1       = bfDoc.CreateAttribute ("number");
              attr1.Value = bfs.viewModel.Dest;
              node.Attributes.Append (attr1);
            }
            
            bfEntriesNode.AppendChild (node);
          }
          entries.Clear ();
        }
        
        statesNode.AppendChild (bfEntriesNode);
        
        // write current layout in file unless plist file contains layouts already 
        WriteLayoutsToFile (bfDoc);
      }
      catch (Exception ex)
      {
        if (swApp != null)
        {
          swApp.GuiLogException ("BusyFieldWriteToFile:", ex);
        }
      }
    }
    
    /// <summary>
    /// Replaces the layout table with the file's layouts at "//switchboard/layouts", once per
    /// control; a missing or empty element keeps the current table.
    /// </summary>
    private void  ReadLayoutsFromFile (XmlDocument bfDoc)
    {
      if (hasLayoutsReadFromFile)
      {
        return;
      }
      
      nodeLayouts = bfDoc.SelectSingleNode ("//switchboard/layouts");
      if (nodeLayouts == null  ||  nodeLayouts.ChildNodes == null  ||  nodeLayouts.ChildNodes.Count <= 0)
      {
        return;
      }
      
      SetEntryLayoutData (nodeLayouts);
      hasLayoutsReadFromFile = true;
    }
    
    /// <summary>
    /// Copies the remembered layouts into the document only when it has none yet and a switchboard
    /// element exists.
    /// </summary>
    private void  WriteLayoutsToFile (XmlDocument bfDoc)
    {
      if (bfDoc.SelectSingleNode ("//switchboard/layouts") != null)
      {
        return;
      }
      
      if (nodeLayouts == null  ||  nodeLayouts.ChildNodes == null  ||  nodeLayouts.ChildNodes.Count <= 0)
      {
        return;
      }
      
      XmlNode nodeSwitchboard = bfDoc.SelectSingleNode ("//switchboard");
      if (nodeSwitchboard == null)
      {
        return;
      }
      
      // The remembered node belongs to another document, so it is deep-imported before appending,
      // as XmlDocument requires.
      XmlNode nodeLayoutsCopy = bfDoc.ImportNode (nodeLayouts, true);
      nodeSwitchboard.AppendChild (nodeLayoutsCopy);
    }
    
    /// <summary>
    /// Restores layouts, the tab's layout index and all objects from a "bf-entries" element; on an
    /// exception the error flag is set and the objects added so far stay on the canvas.
    /// </summary>
    private void BusyFieldReadFromFile (XmlDocument bfDoc, XmlNode bfEntriesNode)
    {
      try
      {
        fatalError_ConfigRead = false;
        
        ReadLayoutsFromFile (bfDoc);
        
        if (bfEntriesNode == null)
        {
          return;
        }
        
        foreach (XmlAttribute attr in bfEntriesNode.Attributes)
        {
          if ("layout".Equals (attr.Name))
          {
            // The layout attribute is applied before the children, so cell positions below use the
            // saved layout's pitch.
            SetBFEntryLayOut (int.Parse (attr.Value));
          }
        }
        
        foreach (XmlNode node in bfEntriesNode.ChildNodes)
        {
          string    name     = null;
          string    location = null;
          string    number   = null;
          string    guid     = null;
          double    posLeft  = 0;
          double    posTop   = 0;
          ulong     row      = 0;
          ulong     col      = 0;
          // Becomes true when a row or col attribute is present; cell coordinates then replace any
          // left and top values.
          bool      colRow   = false;
          
          if (String.Compare (node.Name, "bf-entry", true) == 0)
          {
            foreach (XmlAttribute attr in node.Attributes)
            {
              if ("guid".Equals (attr.Name))
              {
                guid = attr.Value;
              }
              else if ("name".Equals (attr.Name))
              {
                name = attr.Value;
              }
              else if ("loc".Equals (attr.Name))
              {
                location = attr.Value;
              }
              else if ("left".Equals (attr.Name))
              {
                posLeft = double.Parse (attr.Value);
              }
              else if ("top".Equals (attr.Name))
              {
                posTop = double.Parse (attr.Value);
              }
              else if ("row".Equals (attr.Name))
              {
                row    = ulong.Parse (attr.Value);
                colRow = true;
              }
              else if ("col".Equals (attr.Name))
              {
                col    = ulong.Parse (attr.Value);
                colRow = true;
              }
            }

            // When the tab collection refuses further items, reading stops for all remaining
            // children, not just this one.
            if (!parent.bfTabs.CanAdd ())
            {
              break;
            }

            // Add entry to end of current list, if not already in
            var bfe = (entries [guid]) as BFEntryControl;
            // An entry whose guid is already on this tab is skipped and keeps its current
            // position.
            if (bfe == null)
            {
              bfe = new BFEntryControl (this);
              bfe.viewModel.bfEntry = new BFEntry (guid, location, name);
              
              // We've got 'calcParams.itemAlignX' and 'calcParams.itemAlignY' from 
              // In ReadLayoutsFromFile () or already set default values.
              if (colRow)
              {
                // For example, col 3 and row 2 with a 60 × 36 pitch give left 180 and top 72.
                posLeft = col * rasterParams.itemAlignX;
                posTop  = row * rasterParams.itemAlignY;
              }

              Canvas_AddEntry (bfe, posLeft, posTop);
            }
          }
          else if (String.Compare (node.Name, "bf-label", true) == 0)
          {
            foreach (XmlAttribute attr in node.Attributes)
            {
              if ("name".Equals (attr.Name))
              {
                name = attr.Value;
              }
              else if ("left".Equals (attr.Name))
              {
                posLeft = double.Parse (attr.Value);
              }
              else if ("top".Equals (attr.Name))
              {
                posTop = double.Parse (attr.Value);
              }
              else if ("row".Equals (attr.Name))
              {
                row    = ulong.Parse (attr.Value);
                colRow = true;
              }
              else if ("col".Equals (attr.Name))
              {
                col    = ulong.Parse (attr.Value);
                colRow = true;
              }
            }

            if (!parent.bfTabs.CanAdd ())
            {
              break;
            }

            // Labels have no identity in the file, so each element creates a new label.
            var bfl = new BFLabelControl (this, name);
            
            // We've got 'calcParams.itemAlignX' and 'calcParams.itemAlignY' from 
            // In ReadLayoutsFromFile () or already set default values.
            if (colRow)
            {
              posLeft = col * rasterParams.itemAlignX;
              posTop  = row * rasterParams.itemAlignY;
            }
            
            Canvas_AddEntry (bfl, posLeft, posTop);
          }
          else if (String.Compare (node.Name, "bf-shortcut", true) == 0)
          {
            foreach (XmlAttribute attr in node.Attributes)
            {
              if ("name".Equals (attr.Name))
              {
                name = attr.Value;
              }
              else if ("number".Equals (attr.Name))
              {
                number = attr.Value;
              }
              else if ("left".Equals (attr.Name))
              {
                posLeft = double.Parse (attr.Value);
              }
              else if ("top".Equals (attr.Name))
              {
                posTop = double.Parse (attr.Value);
              }
              else if ("row".Equals (attr.Name))
              {
                row    = ulong.Parse (attr.Value);
                colRow = true;
              }
              else if ("col".Equals (attr.Name))
              {
                col    = ulong.Parse (attr.Value);
                colRow = true;
              }
            }

            if (!parent.bfTabs.CanAdd ())
            {
              break;
            }

            var bfs = new BFShortcutControl (this, name, number);

            // We've got 'calcParams.itemAlignX' and 'calcParams.itemAlignY' from 
            // In ReadLayoutsFromFile () or already set default values.
            if (colRow)
            {
              posLeft = col * rasterParams.itemAlignX;
              posTop  = row * rasterParams.itemAlignY;
            }

            Canvas_AddEntry (bfs, posLeft, posTop);
          }
        }
      }
      catch (Exception ex)
      {
        // Blocks BusyFieldWriteToFile until a later read succeeds, since this flag is reset at the
        // start of every read.
        fatalError_ConfigRead = true;

        if (swApp != null)
        {
          swApp.GuiLogException ("BusyFieldReadFromFile:", ex);
        }
      }
    }
    #endregion

    #region == selection ==

    /// <summary>
    /// Ignores null and objects whose guid is already selected; otherwise sets the object's flag
    /// and stores it under its guid.
    /// </summary>
    internal void SelectionAdd (IBFObject bfo)
    {
      if (bfo == null)
      {
        return;
      }
      
      if (selection.ContainsKey (bfo.IBFObject_GetGuid ()))
      {
        return;
      }
      
      bfo.IBFObject_Selected = true;
      selection.Add (bfo.IBFObject_GetGuid (), bfo);
    }

    /// <summary>
    /// Removing an object that is not selected is harmless; Hashtable.Remove ignores missing keys.
    /// </summary>
    internal void SelectionRemove (IBFObject bfo)
    {
      if (bfo == null)
      {
        return;
      }

      selection.Remove (bfo.IBFObject_GetGuid ());
      bfo.IBFObject_Selected = false;
    }

    /// <summary>
    /// Chooses between add and remove using the object's own selected flag.
    /// </summary>
    private void SelectionToggle (IBFObject bfo)
    {
      if (bfo == null)
      {
        return;
      }

      if (!bfo.IBFObject_Selected)
      {
        SelectionAdd (bfo);
      }
      else
      {
        SelectionRemove (bfo);
      }
    }

    /// <summary>
    /// Clears every object's flag before emptying the table, then hides the selection rectangle.
    /// </summary>
    private void SelectionClear ()
    {
      foreach (DictionaryEntry d in selection)
      {
        var bfo = d.Value as IBFObject;
        if (bfo == null)
        {
          break;
        }

        bfo.IBFObject_Selected = false;
      }

      selection.Clear ();
      dragState. SelRectHide (canvas);
    }

    /// <summary>
    /// Raises selected objects one level so they draw above others while dragged; DraggingStop
    /// lowers them again.
    /// </summary>
    private void SelectionIncZIndex ()
    { 
      foreach (DictionaryEntry d in selection)
      {
        var uiElem = d.Value as UIElement;
        if (uiElem == null)
        {
          return;
        }

        int zIndex = Panel.GetZIndex (uiElem);
        zIndex++;
        Panel.SetZIndex (uiElem, zIndex);
      }
    }

    /// <summary>
    /// Lowers selected objects one level, but never below zero.
    /// </summary>
    private void SelectionDecZIndex ()
    {
      foreach (DictionaryEntry d in selection)
      {
        var uiElem = d.Value as UIElement;
        if (uiElem == null)
        {
          return;
        }

        int zIndex = Panel.GetZIndex (uiElem);
        zIndex--;
        if (zIndex < 0)
        {
          zIndex = 0;
        }
        Panel.SetZIndex (uiElem, zIndex);
      }
    }

    /// <summary>
    /// Removes every selected object from this tab, then empties the selection, hides the rectangle
    /// and moves the insertion point.
    /// </summary>
    internal void SelectionDeleteFromDB ()
    {
      foreach (DictionaryEntry d in selection)
      {
        var bfo = d.Value as IBFObject;
        if (bfo == null)
        {
          break;
        }

        Canvas_RemoveEntry (bfo);
      }

      selection.Clear ();
      dragState. SelRectHide (canvas);
      InsertPos_Reset ();
    }
    
    /// <summary>
    /// Adds objects to the current selection without clearing it: all objects, or the entries of
    /// the named group whose guids are present on this tab.
    /// </summary>
    internal void SelectionAdd (Select what, string param)
    {
      switch (what)
      {
      case Select.all:
        foreach (DictionaryEntry d in entries)
        {
          var bfo = d.Value as IBFObject;
          if (bfo == null)
          {
            break;
          }

          SelectionAdd (bfo);
        }
        break;

      case Select.byGroup:
        BFGroupDBEntry bfGroupDB = groupDB.GetGroup (param);
        
        // The group's usersByGuid values are guid strings, and guids with no object here are
        // skipped.
        foreach (string entryGuid in bfGroupDB.usersByGuid.Values)
        {
          IBFObject bfo = entries [entryGuid] as IBFObject;
          if (bfo != null)
          {
            SelectionAdd (bfo);
          }
        }
        break;
      }
    }

    internal int SelectionGetCount ()
    {
      if (selection == null)
      {
        return 0;
      }

      return selection.Count;
    }

    /// <summary>
    /// Moves the selection by whole cells following the mouse; sub-cell movement is left in the
    /// offset and builds up until a full cell is reached.
    /// </summary>
    private void SelectionDrag (object sender, MouseEventArgs e)
    {
      Point endPoint = e.GetPosition (canvas);

      Vector vec = endPoint - dragState.startPoint;
      Canvas_SnapToGrid (ref vec);
      
      // Nothing moves until the snapped offset reaches one cell on either axis.
      if (Math.Abs (vec.X) < rasterParams.itemAlignX  &&
          Math.Abs (vec.Y) < rasterParams.itemAlignY)
      {
        return;
      }
      
      // When dragState.RectTranslate rejects the offset, neither the rectangle nor the objects
      // move and the baseline stays unchanged.
      if (!dragState. RectTranslate (vec))
      {
        return;
      }
      dragState. SelRectTranslate (canvas, vec);

      foreach (DictionaryEntry d in selection)
      {
        var bfo = d.Value as IBFObject;
        if (bfo == null)
        {
          break;
        }

        double  left = Canvas.GetLeft (bfo.IBFObject_GetUserControl ()) + vec.X;
        double   top = Canvas.GetTop (bfo.IBFObject_GetUserControl ()) + vec.Y;
        sortedPositions.Update (bfo, left, top, rasterParams);

        InsertPos_Reset ();
      }

      // Only the applied part of the offset is consumed, for example with pitch 60, start
      // (100,100) and mouse (175,110), the offset (75,10) snaps to (60,0), and the new start
      // becomes (160,100), leaving 15 px toward the next cell.
      dragState.startPoint = dragState.startPoint + vec;
    }

    /// <summary>
    /// Computes the selection's bounding box into dragState, sizes and places the selection border,
    /// adds it to the canvas once, and caches the canvas size.
    /// </summary>
    private void SelectionCalcRect ()
    {
      // NaN marks the box as unset, so the first object initialises it; with an empty selection it
      // stays NaN.
      dragState.rectLeft  = dragState.rectTop    = Double.NaN;
      dragState.rectRight = dragState.rectBottom = Double.NaN;
 
      foreach (DictionaryEntry d in selection)
      {
        var  bfo  = d.Value as IBFObject;
        if (bfo == null)
        {
          break;
        }

        double l = Canvas.GetLeft (bfo.IBFObject_GetUserControl ());
        double t = Canvas.GetTop (bfo.IBFObject_GetUserControl ());
        double r = l + bfo.IBFObject_GetUserControl ().DesiredSize.Width;
        double b = t + bfo.IBFObject_GetUserControl ().DesiredSize.Height;

        if (Double.IsNaN (dragState.rectLeft))
        {
          dragState.rectLeft   = l;
          dragState.rectTop    = t;
          dragState.rectRight  = r;
          dragState.rectBottom = b;
        }
        else
        {
          // Only later objects are clamped to the canvas, so the first object's bounds are taken
          // as they are.
          if (l < 0)
          {
            l = 0;
          }
          if (t < 0)
          {
            t = 0;
          }
          if (r > canvas.Width)
          {
            r = canvas.Width;
          }
          if (b > canvas.Height)
          {
            b = canvas.Height;
          }
          if (l < dragState.rectLeft)
          {
            dragState.rectLeft   = l;
          }
          if (t < dragState.rectTop)
          {
            dragState.rectTop    = t;
          }
          if (r > dragState.rectRight)
          {
            dragState.rectRight  = r;
          }
          if (b > dragState.rectBottom)
          {
            dragState.rectBottom = b;
          }
        }
      }
      dragState.selBorder.Height = dragState.rectBottom - dragState.rectTop;
      dragState.selBorder.Width  = dragState.rectRight  - dragState.rectLeft;

      Canvas.SetLeft (dragState.selBorder, dragState.rectLeft);
      Canvas.SetTop (dragState.selBorder, dragState.rectTop);

      if (!canvas.Children.Contains (dragState.selBorder))
      {
        canvas.Children.Add (dragState.selBorder);
      }

      dragState.canvHeight = canvas.ActualHeight;
      dragState.canvWidth  = canvas.ActualWidth;
    }

    /// <summary>
    /// After a drag, makes room for the dropped selection: a single object swaps with one object it
    /// overlaps, and a group pushes lines below it down.
    /// </summary>
    private void SelectionResolveCollisions ()
    {
      // Case A: 1 entry selected
      if (selection.Count == 1)
      {
        // Case A:
        // 'Fit-In/Detect-Collision!'

        // Get single element in selection
        IEnumerator        e = selection.GetEnumerator ();
        e.MoveNext ();

        DictionaryEntry  d  = (DictionaryEntry)(e.Current);
        IBFObject      one  = d.Value as IBFObject; 
        // Only the first overlapping object found is moved.
        IBFObject    other  = (one  != null) ? (SearchIntersectingEntry (one)) : null;
        if (other != null)
        {
          // Move both to position 'one' occupied initially
          PerformAnimatedTranslation (other as UserControl, 
                                      one.IBFObject_PosOfSelection.X,
                                      one.IBFObject_PosOfSelection.Y);
        }
      }
      // Case B: N entries selected
      else if (selection.Count > 1)
      {
        // Rows are shifted only when the rectangle starts on an occupied line and holds objects
        // outside the selection.
        Rect  rc  = dragState.GetSelRect (canvas);

        // BF optimization : move existing entries below selection out of way
        ulong firstLineOfCanvasMove;
        if (sortedPositions.QueryFirstLineWithinRect (rc, out firstLineOfCanvasMove))
        {
          var entriesWithinRect = sortedPositions.QueryWithinRect (rc, selection);
          if (entriesWithinRect != null)
          {
            entriesWithinRect.Clear ();

            int numFreedRows = 1 + (int)((rc.Bottom - firstLineOfCanvasMove) / rasterParams.itemAlignY); 
            if (numFreedRows > 0)
            {
              sortedPositions.MoveLineAndLinesBelow (rc.Top, 
                                                     (ulong)(numFreedRows * (long)rasterParams.itemAlignY),
                                                     selection,
                                                     rasterParams);
            }
          }
        }
      }
    }
 
    /// <summary>
    /// Reorders the selected entries and shortcuts alphabetically over the grid cells they already
    /// occupy; labels and entries without a name are left in place.
    /// </summary>
    internal void SortEntriesByDisplayName (ref bool hasDoublettes)
    {
      hasDoublettes = false;
      int index = 0;

      // sorted entries
      SortedList<string, IBFObject>    se = new SortedList<string, IBFObject> ();

      // sorted positions
      SortedList<ulong, SortContext>   bm = new SortedList <ulong, SortContext> ();
      
      foreach (DictionaryEntry d in selection)
      {
        var  bfUserDetails  = d.Value as BFEntryControl;
        var  bfShorty       = d.Value as BFShortcutControl;
        var  bfo = d.Value as IBFObject;

        // An entry's key is its display name, falling back to its name, and a shortcut's key is
        // its name.
        if (bfUserDetails != null  ||  bfShorty != null)
        {
          string key = null;
          if (bfUserDetails != null)
          {
            key = bfUserDetails.viewModel.BFEntry.Display;
            if (String.IsNullOrEmpty (key))
            {
              key = bfUserDetails.viewModel.BFEntry.Name;
              if (String.IsNullOrEmpty (key))
              {
                continue;
              }
            }
          }
          else if (bfShorty != null)
          {
            key = bfShorty.viewModel.Name;
          }
          
          SortContext  ctx = new SortContext (bfo);

          // We assume no two group users with identical name can exist and just seek for equal names other than group users here!
          if (se.ContainsKey (key))
          {
            // A repeated key gets a running number, for example a second "Miller" becomes
            // "Miller1" and the next repeat of any key gets 2.
            key += (++ index);
          }
          se.Add (key, bfo);
          // Two selected objects in one cell abort the sort before anything moves, and the caller
          // then resolves the shared cells.
          if (bm.ContainsKey (ctx.index_LeftToRight_UpToDown))
          {
            hasDoublettes = true;
            break;
          }
          bm.Add (ctx.index_LeftToRight_UpToDown, ctx);
        }
      }

      if (!hasDoublettes)
      {
        // The i-th name in sorted order receives the i-th occupied cell in reading order.
        Sort_ApplyNewOrder (se.Values, bm.Values);
      }

      se.Clear ();
      bm.Clear ();
    }

    /// <summary>
    /// Same scheme as SortEntriesByDisplayName, keyed by phone number; entries without a number are
    /// left in place.
    /// </summary>
    internal void SortEntriesByNumber (ref bool hasDoublettes)
    {
      hasDoublettes = false;
      int index = 0;

      // sorted entries
      SortedList<string, IBFObject>    se = new SortedList<string, IBFObject> ();

      // sorted positions
      SortedList<ulong, SortContext>   bm = new SortedList <ulong, SortContext> ();
      
      foreach (DictionaryEntry d in selection)
      {
        var      bfUserDetails  = d.Value as BFEntryControl;
        var      bfShorty       = d.Value as BFShortcutControl;

        if (bfUserDetails != null  ||  bfShorty != null)
        {
          var        bfo        = d.Value as IBFObject;
          var        ctx        = new SortContext (bfo);
          string     num        = null;
          if (bfUserDetails != null)
          {
            if (String.IsNullOrEmpty (bfUserDetails.viewModel.BFEntry.Number))
            {
              continue;
            }
            else
            {
              num = bfUserDetails.viewModel.BFEntry.Number;
            }
          }
          else if (bfShorty != null)
          {
            num = bfShorty.viewModel.Dest;
          }

          // move purely symbolic labels and shortcuts with empty tel.nos to end of list
          if (String.IsNullOrEmpty (num))
          {
            // Shortcuts with an empty destination get a placeholder key made of nines.
            num = "999999999";
          }

          // We assume no two group users with identical name can exist and just seek for equal names other than group users here!
          if (se.ContainsKey (num))
          {
            // Keys compare as strings, not numbers, for example "100" sorts before "20".
            num += (++ index);
          }
          se.Add (num, bfo);
          if (bm.ContainsKey (ctx.index_LeftToRight_UpToDown))
          {
            hasDoublettes = true;
            break;
          }
          bm.Add (ctx.index_LeftToRight_UpToDown, ctx);
        }
      }

      if (!hasDoublettes)
      {
        Sort_ApplyNewOrder (se.Values, bm.Values);
      }

      se.Clear ();
      bm.Clear ();
    }

    /// <summary>
    /// Pairs sorted objects with sorted positions by index and moves only those whose cell changes.
    /// </summary>
    private void Sort_ApplyNewOrder (IList<IBFObject> sortedEntriesList, IList<SortContext> posList)
    {      
      int            index = 0;
      // The first 100 moves are animated, since limit-- > 0 holds for 100 through 1, and further
      // moves are placed without animation.
      int            limit = 100;
      SortContext    ctx;
      foreach (IBFObject bfo in sortedEntriesList)
      {
        ctx =  posList [index++];
        if (bfo.IBFObject_Col != ctx.col  ||  bfo.IBFObject_Row  != ctx.row)
        {
          if (limit-- > 0)
          {
            PerformAnimatedTranslation (bfo.IBFObject_GetUserControl (), ctx.left, ctx.top);
          }
          else
          {
            sortedPositions.Update (bfo, ctx.left, ctx.top, rasterParams);
          }
        }
      }
    }


    /// <summary>
    /// Marks every entry at the given location, compared case-insensitively, as having lost its
    /// proxy when the proxy was removed or excluded.
    /// </summary>
    internal void GuiUpdateLocationProxy (string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot)
    {
      foreach (DictionaryEntry entry in entries)
      {
        var bfe = entry.Value as BFEntryControl;
        if (bfe != null)
        {
          if (String.Compare (location, bfe.viewModel.BFEntry.location, true) == 0)
          {
            // no more idx pages for given location on proxy
            if (removed  ||  soapExclude)
            {
              bfe.viewModel.BFEntry.ProxyLost ();
            }
          }
        }
      }
    }

    #endregion

    #region == layout ==
    
    /// <summary>
    /// Items per row follow the control width with integer division, for example width 610 with
    /// pitch 60 gives 10, and the insertion point is recomputed for the new wrap.
    /// </summary>
    private void Calc_PostSizeChanged ()
    {
      rasterParams.itemsPerRow = (ulong)this.Width / rasterParams.itemAlignX;
      InsertPos_Reset ();
    }

    /// <summary>
    /// Sizes the control and recomputes the row width right away instead of waiting for a size
    /// change event.
    /// </summary>
    internal void SetSize (double Width, double Height)
    {
      this.Width  = Width;
      this.Height = Height;

      Calc_PostSizeChanged ();
    }

    private void Canvas_SizeChanged (object sender, SizeChangedEventArgs e)
    {
      Calc_PostSizeChanged ();
    }
    #endregion

    #region == misc ==

    /// <summary>
    /// Returns the first object other than the given one, compared by guid, whose bounds (canvas
    /// top-left plus desired size) intersect its bounds, or null.
    /// </summary>
    private IBFObject SearchIntersectingEntry (IBFObject one)
    {
      if (one == null)
      {
        return null;
      }

      double       leftOne;
      double       topOne;  
      UserControl  ucOne = one as UserControl;
      one.IBFObject_GetCanvasTopLeft (out leftOne, out topOne);
      var bounds  = new Rect ();
      bounds.Location = new Point (leftOne, topOne);
      bounds.Size     = new Size (ucOne.DesiredSize.Width,
                                  ucOne.DesiredSize.Height);
    
      var    bounds2  = new Rect ();

      foreach (DictionaryEntry entry in entries)
      {
        var   other = entry.Value as IBFObject; 
        if (other == null)
        {
          break;
        }

        var ucOther  = other.IBFObject_GetUserControl ();
        bounds2.Location = new Point (Canvas.GetLeft (ucOther), Canvas.GetTop (ucOther));
        bounds2.Size     = new Size (ucOther.DesiredSize.Width,
                                     ucOther.DesiredSize.Height);

        bool isIntersecting = bounds.IntersectsWith (bounds2);
        if (isIntersecting  &&  String.Compare (one.IBFObject_GetGuid (), other.IBFObject_GetGuid ()) != 0)
        {
          return other;
        }
      }

      return  null;
    }

    /// <summary>
    /// Records the new position at once and animates a render offset from the old spot back to zero
    /// over 400 ms, so the control slides from where it was.
    /// </summary>
    private void PerformAnimatedTranslation (UserControl uc, double newLeft, double newTop)
    {
      double originLeft = Canvas.GetLeft (uc);
      double originTop  = Canvas.GetTop (uc);
      // The offset is old minus new, so once the control sits at the new position, a transform
      // starting at this value shows it at its old spot.
      double distLeft   = originLeft - newLeft;
      double distTop    = originTop  - newTop;

      IBFObject  bfo  = uc as IBFObject;

      TranslateTransform translation = new TranslateTransform ();
      uc.RenderTransform = translation;
      if (translation != null)
      {
        TimeSpan duration = TimeSpan.FromMilliseconds (400);
        DoubleAnimation horzAnim = new DoubleAnimation (distLeft, 0, duration);
        DoubleAnimation vertAnim = new DoubleAnimation (distTop,  0, duration);

        // update position entry
        sortedPositions.Update (bfo, newLeft, newTop, rasterParams);
        
        // A fresh TranslateTransform replaces any earlier render transform, so an unfinished slide
        // ends at its starting offset.
        translation.BeginAnimation (TranslateTransform.XProperty, horzAnim);
        translation.BeginAnimation (TranslateTransform.YProperty, vertAnim);
      }
    }
    
    private bool  IsKeyCtrlPressed ()
    {
      return (Keyboard.IsKeyDown (Key.LeftCtrl) ||
              Keyboard.IsKeyDown (Key.RightCtrl));
    }

    /// <summary>
    /// Mouse position when the hold timer started; TryAddLabel compares the position at tick time
    /// against it.
    /// </summary>
    private Point            addLabelPos1;
    private DispatcherTimer  addLabelTimer;

    /// <summary>
    /// Creates the four-second timer once and restarts it from zero on each call, recording where
    /// the mouse is.
    /// </summary>
    internal void AddLabelTimerStart ()
    {
      if (addLabelTimer == null)
      {
        addLabelTimer = new DispatcherTimer ();
        addLabelTimer.Tick += new EventHandler (AddLabelTimer_Tick);
        addLabelTimer.Interval = new TimeSpan (0, 0, 4);
      }

      addLabelPos1 = Mouse.GetPosition (canvas);
      addLabelTimer.Start ();
    }

    private void AddLabelTimerStop ()
    {
      if (addLabelTimer != null)
      {
        addLabelTimer.Stop ();
      }
    }

    /// <summary>
    /// One-shot: the timer stops before trying, and exceptions from adding are swallowed.
    /// </summary>
    private void AddLabelTimer_Tick (object sender, EventArgs e)
    {
      try
      {
        AddLabelTimerStop ();
        TryAddLabel ();
      }
      catch
      {
      }
    }

    private void TryAddLabel ()
    {
      var addLabelPos2 = Mouse.GetPosition (canvas);
      // Exact point equality: any movement during the hold cancels the label.
      if (addLabelPos1 == addLabelPos2)
      {
        AddLabel (addLabelPos1);
      }
    }

    /// <summary>
    /// Adds a label at the snapped point without checking whether the cell is taken.
    /// </summary>
    private void AddLabel (Point p)
    {
      if (!parent.bfTabs.CanAdd ())
      {
        return;
      }

      var bfl = new BFLabelControl (this, "label");
      Canvas_SnapToGrid (ref p);    
      Canvas_AddEntry (bfl, p.X, p.Y);
    }

    /// <summary>
    /// Adds a label at the snapped mouse position only within the tab limit and when the cell is
    /// empty.
    /// </summary>
    private void AddLabel ()
    {
      if (!parent.bfTabs.CanAdd ())
      {
        return;
      }

      if (!CanAddLabel ())
      {
        return;
      }

      Point p = Mouse.GetPosition (canvas);

      var bfl = new BFLabelControl (this, "label");      
      Canvas_SnapToGrid (ref p);    
      Canvas_AddEntry (bfl, p.X, p.Y);
    }
    
    /// <summary>
    /// Grid-snapped mouse point from the last CanAddLabel call; the AddItem command places new
    /// items here.
    /// </summary>
    internal Point   lastCanAddLabelPoint;

    /// <summary>
    /// Records the snapped mouse point and reports whether its cell holds no objects.
    /// </summary>
    internal bool CanAddLabel ()
    {
      lastCanAddLabelPoint = Mouse.GetPosition (canvas);
      Canvas_SnapToGrid (ref lastCanAddLabelPoint);

      // The cell is queried as row offset then column offset, both in pixels, and a non-null
      // result counts as occupied.
      List<IBFObject>  entriesInCell = sortedPositions.QueryAllCellContent ((ulong)lastCanAddLabelPoint.Y,
                                                                             (ulong)lastCanAddLabelPoint.X);
      if (entriesInCell != null)
      {
        entriesInCell.Clear ();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds a shortcut with a default name and number "123" at the snapped mouse position when the
    /// cell is empty, then enables text editing.
    /// </summary>
    private void AddShortcut ()
    {
      if (!parent.bfTabs.CanAdd ())
      {
        return;
      }

      if (!CanAddLabel ())
      {
        return;
      }

      Point p = Mouse.GetPosition (canvas);
      
      var bfs = new BFShortcutControl (this, ResMan.GetString ("strTipShortcut"), "123");
      Canvas_SnapToGrid (ref p);    
      Canvas_AddEntry (bfs, p.X, p.Y);

      parent.viewModel.TextAllowEdit = true;
    }

    /// <summary>
    /// Adds a shortcut at the snapped point without the empty-cell check.
    /// </summary>
    private void AddShortcut (Point p)
    {
      if (!parent.bfTabs.CanAdd ())
      {
        return;
      }

      var bfs = new BFShortcutControl (this, ResMan.GetString("strTipShortcut"), "123");

      Canvas_SnapToGrid (ref p);    
      Canvas_AddEntry (bfs, p.X, p.Y);
      
      parent.viewModel.TextAllowEdit = true;
    }

    /// <summary>
    /// Places a call to an entry through the PBX for the main user, without call forwarding when
    /// the parameter asks for it.
    /// </summary>
    internal void Call_BFEntry (BFEntry bfEntry, string param)
    {
      if (swApp != null  &&  swApp.pbx != null  &&  swApp.mainUser != null)
      {
        bool  noCF  = param != null  &&  param.Contains ("PARAM-CallNoCF");

        IUser       btarg    = swApp.pbx.GetUserByGuid (bfEntry.guid);
        // For a user known to the PBX, the number is converted relative to the main user's
        // location; otherwise the stored number is dialled as is.
        string   targDest    = btarg != null ? swApp.DestNumberToMainUserLocation (btarg.node, btarg.nodenum, bfEntry.Number) : bfEntry.Number;

        // When the number is not to be dialled alone and the entry has an H.323 name, the number
        // is dropped so the call goes by name.
        if (!swApp.ShallNumberOnlyDial (targDest)  &&
            !String.IsNullOrEmpty (bfEntry.h323))
        {
          targDest = null;
        }
        
        swApp.ClearCurrentSearchResults ();

        swApp.pbx.PbxCallAsync (swApp.mainUser.handle, bfEntry.Name, targDest, bfEntry.h323, noCF);
      }
    }
    
    /// <summary>
    /// Dials a shortcut's number with no name or H.323 alias.
    /// </summary>
    internal void Call_BFShortcut (string e164, string param)
    {
      if (swApp != null  &&  swApp.pbx != null  &&  swApp.mainUser != null)
      {
        bool  noCF  = param != null  &&  param.Contains ("PARAM-CallNoCF");

        swApp.ClearCurrentSearchResults ();      
        swApp.pbx.PbxCallAsync (swApp.mainUser.handle, null, e164, null, noCF);
      }
    }

    /// <summary>
    /// Snapshot of an object's grid cell and pixel position, used to sort positions and detect
    /// shared cells.
    /// </summary>
    private class SortContext
    {
      public ulong col;
      public ulong row;
      public ulong index_LeftToRight_UpToDown;
      public double left;
      public double top;
      public SortContext (IBFObject bfo)
      {
        this.col   = bfo.IBFObject_Col;
        this.row   = bfo.IBFObject_Row;
        // Reading-order index, for example row 2 and column 3 give 2 × 50000 + 3 = 100003, which
        // orders row by row while columns stay below 50000.
        this.index_LeftToRight_UpToDown = (row * 50000) + col;
        bfo.IBFObject_GetCanvasTopLeft (out left, out top);
      }
    }

    /// <summary>
    /// Finds selected entries sharing a cell with an earlier one, moves each to the insertion point
    /// by removing and re-adding it, and warns with the count.
    /// </summary>
    private void ResolvePosDoublettes ()
    {
      SortedList<ulong, SortContext>       gridOccupation = new SortedList <ulong, SortContext> ();
      List<BFEntryControl>                 doublettes     = new List<BFEntryControl> ();

      foreach (DictionaryEntry d in selection)
      {
        var     bfe  = d.Value as BFEntryControl;
        if (bfe == null)
        {
          continue;
        }
        var     ctx  = new SortContext (bfe);

        if (gridOccupation.ContainsKey (ctx.index_LeftToRight_UpToDown))
        {
          doublettes.Add (bfe);
        }
        else
        {
          gridOccupation.Add (ctx.index_LeftToRight_UpToDown, ctx);
        }
      }

      ulong  numGridPosViolations  = 0;
      foreach (BFEntryControl bfe in doublettes)
      {
        ulong  oldCol = bfe.IBFObject_Col;
        ulong  oldRow = bfe.IBFObject_Row;
        
        // Remove then add places the entry at the insertion point behind the occupied cells, with
        // the current layout applied.
        Canvas_RemoveEntry (bfe);
        Canvas_AddEntry (bfe);
        
        if (Tracer.traceToBuf)
        {
          string  name = (bfe.viewModel != null  &&  bfe.viewModel.bfEntry != null) ? bfe.viewModel.bfEntry.Name : "?";
          Tracer.WriteLine ("Pos.Doublette: Moved '{0}' oldPos={1},{2} newPos={3},{4}",
                            name, oldCol, oldRow, bfe.IBFObject_Col, bfe.IBFObject_Row);
        }

        numGridPosViolations += 1;
      }

      // The warning takes a formatted count followed by a try-again hint, so the user can repeat
      // the sort.
      if (numGridPosViolations > 0)
      {
        string msgBase = String.Format (ResMan.GetString ("formatStrWarningMovedPosDoublettes"), numGridPosViolations);
        msgBase += String.Format (". {0}.", ResMan.GetString ("strTextTryAgain"));
        swApp.GuiLogWarning (msgBase, null);
      }

      gridOccupation.Clear ();
      doublettes.Clear ();
    }
    #endregion
    
    #region == drag support ==

    /// <summary>
    /// Starts a drag of the selection: raises it, captures the mouse and shows the selection
    /// rectangle around it.
    /// </summary>
    private void DraggingStart ()
    {
      SelectionIncZIndex ();
      
      dragState.IsDragging = true;
      // Capture routes every later move to the canvas, and Canvas_PreviewMouseMove checks
      // IsMouseCaptured for that.
      canvas.CaptureMouse ();
        
      SelectionCalcRect ();
      // A rubber band needs the canvas adorner layer; without one the rectangle is not shown.
      if (dragState.IsRectSelect)
      {
        if (dragState.adornerLayer == null)
        {
          dragState.adornerLayer = AdornerLayer.GetAdornerLayer (canvas);
        }
        if (dragState.adornerLayer == null)
        {
          return;
        }
      }

      dragState. SelRectShow (canvas);
    }
 
    /// <summary>
    /// Ends a drag or rubber band; only a completed drag resolves collisions and moves the
    /// insertion point.
    /// </summary>
    private void DraggingStop ()
    {
      SelectionDecZIndex ();
      
      canvas.ReleaseMouseCapture ();
      dragState.IsDragging = false;
      
      // A rubber band ends by hiding its rectangle, and the selection it built remains.
      if (dragState.IsRectSelect)
      {
        DraggingStopRectSelection ();
        return;
      }
      
      SelectionResolveCollisions ();
      DraggingStop_PostCalculation ();
      
      dragState. SelRectHide (canvas);
    }

    /// <summary>
    /// A rubber band follows the mouse and reselects live; otherwise the selection is moved.
    /// </summary>
    private void DraggingDrag (object sender, MouseEventArgs e)
    {
      if (dragState.IsRectSelect)
      {
        dragState.SelRectResize (canvas, e.GetPosition (canvas));
        DraggingApplyRectSelection ();
        return;
      }

      SelectionDrag (sender, e);
    }

    /// <summary>
    /// Begins a rubber band at startPoint; it sets IsDragging itself instead of calling
    /// DraggingStart.
    /// </summary>
    private void DraggingStartRectSelection ()
    {
      SelectionClear ();

      canvas.CaptureMouse ();

      dragState.IsRectSelect = true;
      dragState.IsDragging   = true;

      dragState.SelRectShow (canvas, dragState.startPoint);
    }

    private void DraggingStopRectSelection ()
    {
      dragState.IsRectSelect = false;
      dragState.SelRectHide (canvas);
    }

    private void DraggingStop_PostCalculation ()
    {
      InsertPos_Reset ();
    }

    /// <summary>
    /// Selects each object whose bounds intersect the rubber band and deselects the others, so
    /// shrinking the band drops objects again.
    /// </summary>
    private void DraggingApplyRectSelection ()
    {
      Rect sel = dragState.GetSelRect (canvas);
      Rect ctl = new Rect ();

      foreach (DictionaryEntry d in entries)
      {
        var bfo = d.Value as IBFObject;
        if (bfo == null)
        {
          break;
        }
        var c = bfo.IBFObject_GetUserControl ();
        ctl.Location = new Point (Canvas.GetLeft (c), Canvas.GetTop (c));
        ctl.Size     = new Size (c.DesiredSize.Width, c.DesiredSize.Height);

        bool b = sel.IntersectsWith (ctl);
      
        if (b)
        {
          SelectionAdd (bfo);
        }
        else
        {
          SelectionRemove (bfo);
        }
      }
    }
    #endregion 
  }
}
