/*
 * Sets up the map-comparison layout and drawing resources, then builds the lookup collections that
 * drawing and export read. InitLayout stores margins, scales and shifts, and ends by calling
 * SetPens, whose pen widths depend on PenSize, TextXScale and legibleFactor being set first.
 * InitHelperCollections finds the hit pairs and, only when some exist, calls
 * InitIndexedCollections to group match groups by reference and by query id. Later calls read the
 * id lists and dictionaries built there: SaveXMap writes them out as a tab-separated xmap,
 * GetVisuals gathers the non-null drawing layers, and GetScaffoldViewModels builds scaffold view
 * models.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;
using Models;

using Utility;


namespace ViewModels
{
   public partial class XmapperViewModel
   {
      /// <summary>
      /// Copies the layout arguments into fields and derives the dependent shifts and margins from
      /// them. It must run before anything draws, because SetPens and the row offsets read the
      /// values stored here.
      /// </summary>
      public void InitLayout(double width, double height, double verticalMapMargin, double horizontalRefMargin, double horizontalQryMargin, 
         double fontSize, double penSize, double textXScale, double textYScale, float _minFPFNSpacing, bool _showAllQueryLabels,
         bool _showVerticalLayout = true)
      {
         canvasWidthPixels = width;
         canvasHeightPixels = 650;
         verticalReftoQrySpacingMultiplier = verticalMapMargin;
         HorizontalReftoRefMarginMultiplier = horizontalRefMargin;
         HorizontalQrytoQryMarginMultiplier = horizontalQryMargin;
         staticMajorTickSpacing = 1000000;
         majorTickSpacing = staticMajorTickSpacing;
         FontSize = fontSize;
         TextXScale = textXScale;
         TextYScale = textYScale;
         PenSize = penSize;
         // Inverse of the pen size, so thicker pens give a smaller factor: PenSize 0.5 gives 0.005
         // and PenSize 1 gives 0.0025. A PenSize of zero yields infinity in double arithmetic.
         legibleFactor = 0.0025 / PenSize;
         minFPFNSpacing = _minFPFNSpacing;
         ShowAllLabels = _showAllQueryLabels;
         showVerticalLayout = _showVerticalLayout;

         MapHeight = 5;

         RefLeftMargin = 10;
         // Base margin of 10 scaled by the caller's multiplier, e.g. a multiplier of 1.5 gives 15.
         RefLeftMargin *= HorizontalReftoRefMarginMultiplier;

         ActualWidth = 0;
         StickedOutQryLeftEdge = 0;

         rXShift = 30;
         rYShift = 30;
         // Starts at twice rYShift (60), the same value ResetBackgroundRectangle restores.
         ActualHeight = rYShift + rYShift;

         // The query row sits a multiple of the reference shift below the top, e.g. a vertical
         // margin of 3 gives 90.
         qYShift = (verticalReftoQrySpacingMultiplier * rYShift);
         RefTopMargin = rYShift;

         StartLassoRefPosition = 0;
         // The lasso spans 0 to infinity, so every reference position counts as inside until a
         // narrower range is set.
         EndLassoRefPosition = double.PositiveInfinity;

         // Called last because the pen widths read PenSize, TextXScale and legibleFactor assigned
         // above.
         SetPens();

         cnRadius = 0.1;
      }

      /// <summary>
      /// Builds every brush and pen from RefMapColor, QryMapColor and the thickness fields, then
      /// freezes them so they can be shared with drawing threads. Rerunning InitLayout replaces
      /// them all with new frozen instances.
      /// </summary>
      private void SetPens()
      {
         // Relative coordinates: white starts just above the top edge (y -0.1) and blends to the
         // reference color at the bottom edge.
         refMapGradientBrush = new LinearGradientBrush()
         {
            Opacity = 1,
            StartPoint = new Point(.0, -0.1),
            EndPoint = new Point(.0, 1.0),
            GradientStops = new GradientStopCollection()
               {
                   new GradientStop{Color = Colors.White,Offset = -.1},
                   new GradientStop{Color = RefMapColor,Offset = 1.0},
               }
         };

         // The top lasso brushes are solid color at the top edge (y 0) and fade to transparent by
         // 20% of the height, staying transparent below.
         topLassoGradientQryBrush = new LinearGradientBrush()
         {
            StartPoint = new Point(0.5, 0.2),
            EndPoint = new Point(0.5, .0),
            Opacity = 0.75,
            GradientStops = new GradientStopCollection
                {
                      new GradientStop { Color = Colors.Transparent, Offset = 0.00 },
                      new GradientStop { Color = QryMapColor, Offset = 1.0 },
                }
         };

         topLassoGradientRefBrush = new LinearGradientBrush()
         {
            StartPoint = new Point(0.5, 0.2),
            EndPoint = new Point(0.5, .0),
            Opacity = 0.75,
            GradientStops = new GradientStopCollection
                {
                      new GradientStop { Color = Colors.Transparent, Offset = 0.00 },
                      new GradientStop { Color = RefMapColor, Offset = 1.0 },
                }
         };

         // The bottom lasso brushes mirror the top ones: transparent down to 80% of the height,
         // reaching full color at the bottom edge.
         bottomLassoGradientQryBrush = new LinearGradientBrush()
         {
            StartPoint = new Point(0.5, 0.8),
            EndPoint = new Point(0.5, 1),
            Opacity = 0.75,
            GradientStops = new GradientStopCollection
                {
                      new GradientStop { Color = Colors.Transparent, Offset = 0.00 },
                      new GradientStop { Color = QryMapColor, Offset = 1.0 },
                }
         };

         bottomLassoGradientRefBrush = new LinearGradientBrush()
         {
            StartPoint = new Point(0.5, 0.8),
            EndPoint = new Point(0.5, 1),
            Opacity = 0.75,
            GradientStops = new GradientStopCollection
                {
                      new GradientStop { Color = Colors.Transparent, Offset = 0.00 },
                      new GradientStop { Color = RefMapColor, Offset = 1.0 },
                }
         };

         // Local brush blending reference color at the top into query color at the bottom;
         // lassoLabelPen is its only user.
         LinearGradientBrush lassoLabelGradientBrush = new LinearGradientBrush()
         {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(0, 1),
            Opacity = 0.5,
            GradientStops = new GradientStopCollection
                {
                      new GradientStop { Color = RefMapColor, Offset = 0.00 },
                      new GradientStop { Color = QryMapColor, Offset = 1.0 },
                }
         };

         lightBlueBrush = Brushes.LightBlue;

         darkBlueBrush = Brushes.DarkBlue;

         darkBluePurpleBrush = new SolidColorBrush()
         {
            Color = (Color)ColorConverter.ConvertFromString("#3333FF")
         };

         qryColorBrush = new SolidColorBrush() { Color = QryMapColor };

         orangeRedBrush = Brushes.OrangeRed;

         darkGreenBrush = Brushes.DarkGreen;

         // These widths scale with TextXScale so strokes grow with text scaling, while
         // darkBluePurplePen, the lasso color pens and lightBluePen use PenSize unscaled.
         blackPen = new Pen(Brushes.Black, thickPenSize * TextXScale);

         blackDashPen = new Pen(Brushes.Black, thickPenSize * TextXScale); 
            blackDashPen.DashStyle = DashStyles.Dash;

         greenPen = new Pen(Brushes.Green, thickPenSize * TextXScale);

         orangeRedPen = new Pen(orangeRedBrush, thickPenSize * TextXScale);

         darkBluePen = new Pen(darkBlueBrush, PenSize * TextXScale);

         darkBluePurplePen = new Pen(darkBluePurpleBrush, PenSize);

         topLassoQryColorPen = new Pen(topLassoGradientQryBrush, PenSize);

         topLassoRefColorPen = new Pen(topLassoGradientRefBrush, PenSize);

         bottomLassoQryColorPen = new Pen(bottomLassoGradientQryBrush, PenSize);

         bottomLassoRefColorPen = new Pen(bottomLassoGradientRefBrush, PenSize);

         // Width is 0.0025 / PenSize * thickPenSize * TextXScale, so this stroke gets thinner as
         // PenSize grows.
         lassoVertPen = new Pen(Brushes.Black, legibleFactor * thickPenSize * TextXScale);

         lassoLabelPen = new Pen(lassoLabelGradientBrush, PenSize * TextXScale);

         darkGrayPen = new Pen(Brushes.DarkGray, thickPenSize);

         lightBluePen = new Pen(lightBlueBrush, PenSize);

         // Like lassoVertPen but without TextXScale: width is legibleFactor * thickPenSize.
         orangePen = new Pen(orangeRedBrush, legibleFactor * thickPenSize); 

         // must do this for drawing in threads not UI thread
         qryColorBrush.Freeze();
         orangeRedBrush.Freeze();
         darkGreenBrush.Freeze();
         blackPen.Freeze();
         blackDashPen.Freeze();
         greenPen.Freeze(); 
         orangeRedPen.Freeze();
         darkBluePen.Freeze();
         darkBluePurplePen.Freeze();
         topLassoQryColorPen.Freeze();
         topLassoRefColorPen.Freeze();
         bottomLassoQryColorPen.Freeze();
         bottomLassoRefColorPen.Freeze();
         lassoVertPen.Freeze();
         darkBlueBrush.Freeze();
         lassoLabelPen.Freeze();
         darkGrayPen.Freeze();
         lightBluePen.Freeze();
         orangePen.Freeze();

      }

      /// <summary>
      /// Clears the existing view models and recomputes the hit pairs between query and reference
      /// maps. When none are found it warns the user and returns, leaving
      /// firstTimeInitHelperCollections and the indexed collections as they were.
      /// </summary>
      public void InitHelperCollections()
      {
         ClearViewModels(); // only applies when not first time
         matches = FindHitPairs(QryCMap, RefCMap, Xmap.MatchGroups);
         if (matches == null || matches.Count == 0)
         {
            string message = "No matches found. Please verify that xmap file and cigar string are valid, lower the confidence threshold, verify cmap's,  or modify the alignment options and try again.";
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
         }

         // The first-time flag is cleared only after matches were found.
         firstTimeInitHelperCollections = false;
         InitIndexedCollections();
      }

      /// <summary>
      /// Rebuilds the id lists and grouping dictionaries from Xmap.MatchGroups; every field
      /// assigned here is replaced on each call except the multi-anchor query lists noted below.
      /// </summary>
      private void InitIndexedCollections()
      {
         matchPositions = new List<Pair>();
         foreach (var mg in Xmap.MatchGroups)
            matchPositions.AddRange(mg.MatchPositions.ToList());

         // Reference ids come from the other view model's filter; they are sorted ascending unless
         // multi-anchor mode is on, where the incoming order is kept.
         distinctRefMapIds = xmapViewModel.RefIdsFilteredByMatchgroups;
         if (!MultiAnchorsQrys)
         {
            distinctRefMapIds = distinctRefMapIds.OrderBy(i => i).ToList();
         }
         // When the filter leaves no reference ids, falls back to every reference id in the
         // unfiltered groups, distinct and ascending.
         if (distinctRefMapIds.Count == 0)
         {
            distinctRefMapIds = Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Distinct().OrderBy(id => id).ToList();
         }
         distinctQryMapIds = Xmap.MatchGroups.Select(mg => mg.QryMapId).Distinct().ToList(); // order after the sameqrooupid and sorting
         matchgroupIds = Xmap.MatchGroups.Select(mg => mg.XMapId).ToList();
         allMatchgroupIds = Xmap.UnFilteredMatchGroups.Select(mg => mg.XMapId).ToList();

         sameRefMatchGroups = SortedSameRefMatchgroups(distinctRefMapIds);
         sameQryMatchGroups = SortedSameQryMatchgroups(distinctQryMapIds);
         // Reorders queries by the RefStartPos of their first group; reading Value[0] needs each
         // list to hold at least one group.
         sameQryMatchGroups = sameQryMatchGroups.OrderBy(entry => entry.Value[0].RefStartPos).ToDictionary(pair => pair.Key, pair => pair.Value);

         sameQryMatchGroupsByRefId = new Dictionary<long, Dictionary<long, List<MatchGroup>>>();

         // Builds, per reference id, a query-to-groups dictionary limited to groups on that
         // reference, ordered by the first group's RefStartPos like the global one.
         foreach (var refId in distinctRefMapIds)
         {
            var distinctQryIdsForRefId = Xmap.MatchGroups.Where(mg => mg.RefMapId == refId).Select(mg => mg.QryMapId).Distinct().OrderBy(id => id).ToList();
            var sameQryMatchGroupsForRefId = SortedSameQrySameRefMatchgroups(distinctQryIdsForRefId, refId);
            sameQryMatchGroupsForRefId = sameQryMatchGroupsForRefId.OrderBy(entry => entry.Value[0].RefStartPos).ToDictionary(pair => pair.Key, pair => pair.Value);
            // Add throws ArgumentException if distinctRefMapIds holds the same reference id twice.
            sameQryMatchGroupsByRefId.Add(refId, sameQryMatchGroupsForRefId);
         }

         // Only MultiAnchorsRefIds is reset to null; MultiAnchorsQryIds and
         // MultiAnchorsRefIdsByQryId are rebuilt only in multi-anchor mode and otherwise keep
         // earlier values.
         MultiAnchorsRefIds = null;
         if (MultiAnchorsQrys)
         {
            MultiAnchorsQryIds = new List<long>();
            MultiAnchorsRefIds = new List<long>();
            MultiAnchorsRefIdsByQryId = new Dictionary<long, List<long>>();
            // A query qualifies when it has more than one match group, e.g. query 7 with three
            // groups on references 1 and 2 adds refs 1 and 2 for it. MultiAnchorsRefIds
            // concatenates per-query lists, so a reference shared by two queries appears twice.
            foreach (var qid in distinctQryMapIds.Where(qid => Xmap.MatchGroups.Count(mg => mg.QryMapId == qid) > 1))
            {
               MultiAnchorsQryIds.Add(qid);
               // The lookup needs qid as a key of sameQryMatchGroups, which was built from the
               // same distinctQryMapIds.
               MultiAnchorsRefIds.AddRange(sameQryMatchGroups[qid].Select(mg => mg.RefMapId).Distinct());
               MultiAnchorsRefIdsByQryId[qid] = sameQryMatchGroups[qid].Select(mg => mg.RefMapId).Distinct().ToList();
            }
         }
      }

      /// <summary>
      ///  Reset background rectangle visual
      /// </summary>
      public void ResetBackgroundRectangle()
      {
         // Restores the same starting extents InitLayout sets.
         ActualWidth = 0;
         ActualHeight = rYShift + rYShift;
         StickedOutQryLeftEdge = 0;

      }

      /// <summary>
      /// Inverts each listed reference (true) and sets every other layout reference to false; with
      /// no list, all LayoutRefIds are set to false.
      /// </summary>
      public void InvertRefMaps(List<long> invertRefIds = null)
      {
         if (invertRefIds != null)
            foreach (var refId in invertRefIds)
            {
               InvertRefMap(refId, true);
            }
         if (LayoutRefIds != null)
         {
            IEnumerable<long> idsOrSelectedIds = invertRefIds != null ? LayoutRefIds.Where(r => !invertRefIds.Contains(r)) : LayoutRefIds;
            foreach (var refid in idsOrSelectedIds)
            {
               InvertRefMap(refid, false);
            }
         }
      }

      /// <summary>
      /// A null argument keeps the current selection.
      /// </summary>
      public void ReSelectMatchgroups(List<long> layoutMatchgroupIds = null)
      {
            matchgroupIds = layoutMatchgroupIds ?? matchgroupIds;
      }

      /// <summary>
      /// Writes the header, source file names and column lines, then one tab-separated row per
      /// match group, grouped in distinctRefMapIds order. Groups whose reference id is not in that
      /// list are not written.
      /// </summary>
      public void SaveXMap()
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(Xmap.Header);
         sb.AppendLine("# Reference Maps From:\t" + RefCMap.FileName);
         sb.AppendLine("# Query Maps From:\t" + QryCMap.FileName);
         sb.AppendLine("#h XmapEntryID\tQryContigID\tRefcontigID\tQryStartPos\tQryEndPos\tRefStartPos\tRefEndPos\tOrientation\tConfidence\tHitEnum");
         sb.AppendLine("#f int\tint\tint\tfloat\tfloat\tfloat\tfloat\tstring\tfloat\tstring");

         foreach (long refId in distinctRefMapIds)
         {
            foreach (MatchGroup mg in Xmap.MatchGroups.Where(m => m.RefMapId == refId))
            {
               // Any orientation other than "+" swaps the query ends, e.g. QryStartPos 100 and
               // QryEndPos 900 are written as 900 then 100.
               string qryStartPos = mg.Orientation == "+" ? mg.QryStartPos.ToString(CultureInfo.InvariantCulture) : mg.QryEndPos.ToString(CultureInfo.InvariantCulture);
               string qryEndPos = mg.Orientation == "+" ? mg.QryEndPos.ToString(CultureInfo.InvariantCulture) : mg.QryStartPos.ToString(CultureInfo.InvariantCulture);
               // Invariant formatting keeps '.' as the decimal separator whatever the user's
               // locale.
               sb.AppendLine(FormattableString.Invariant($"{mg.XMapId}\t{mg.QryMapId}\t{mg.RefMapId}\t{qryStartPos}\t{qryEndPos}\t{mg.RefStartPos}\t{mg.RefEndPos}\t{mg.Orientation}\t{mg.Confidence}\t{mg.HitEnum}"));
               
            }
         }

         string fileName = FileHelper.GetSaveFileName("xmap");
         // A cancelled dialog returns before anything is written.
         if (fileName == null) return;

         FileHelper.WriteStringToFile(sb.ToString(), fileName);
         // Copies each cmap next to the saved xmap under its own file name; a file already there
         // with that name is left as it is.
         string refCopyName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileName(RefCMap.FileName));
         if (!File.Exists(refCopyName))
            File.Copy(RefCMap.FileName, refCopyName);
         string qryCopyName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileName(QryCMap.FileName));
         if (!File.Exists(qryCopyName))
            File.Copy(QryCMap.FileName, qryCopyName);
      }

      /// <summary>
      /// For each selected view model, finds the first entry in MatchgroupViewModels with the same
      /// XMapId and rebuilds its Visual; ids not present are skipped.
      /// </summary>
      public void UpdateMatchgroupViewModelVisuals(IEnumerable<MatchgroupViewModel> selectedMGVMs)
      {
         foreach (var mgVm in selectedMGVMs)
         {
            if (MatchgroupViewModels.FirstOrDefault(m => m.Matchgroup.XMapId == mgVm.Matchgroup.XMapId) != null)
            {
               MatchgroupViewModels.FirstOrDefault(m => m.Matchgroup.XMapId == mgVm.Matchgroup.XMapId).Visual =
                  GetSingleMatchgroupVisual(MatchgroupViewModels.FirstOrDefault(m => m.Matchgroup.XMapId == mgVm.Matchgroup.XMapId).Matchgroup);
            }
         }
      }

      /// <summary>
      /// Returns the selected reference map's length, or 30000000000 when there is no reference
      /// cmap, no matching map or no positive selected id.
      /// </summary>
      public double GetRefMapLength()
      {
         var selectedRefMap = RefCMap?.Maps.FirstOrDefault(m => m.CMapId == SelectedRefMapId);
         if (selectedRefMap == null)
         {
            return 30000000000;
         }
         if (RefCMap == null || SelectedRefMapId <= 0)
         {
            return 30000000000;
         }
         return selectedRefMap.Length;
      }

      /// <summary>
      /// Adds one entry per layer only when that visual exists, in a fixed key order; the
      /// Matchgroups, BedVMs and SVVMs entries hold one visual per view model and are omitted when
      /// their collection is empty.
      /// </summary>
      public Dictionary<string, List<DrawingVisual>> GetVisuals()
      {
         Dictionary<string, List<DrawingVisual>> visuals = new Dictionary<string, List<DrawingVisual>>();

         // background must be at the top of dictionary
         if (backgroundVisual != null)
            visuals.Add("Background", new List<DrawingVisual> { backgroundVisual });
         // black match edges
         if (matchEdgesVisual != null)
            visuals.Add("MatchEdges", new List<DrawingVisual>() { matchEdgesVisual });
         // red/green inner matches
         if (innerMatchesVisual != null)
            visuals.Add("InnerMatches", new List<DrawingVisual>() { innerMatchesVisual });
         // map id's
         if (mapIdsVisual != null)
            visuals.Add("MapIds", new List<DrawingVisual>() { mapIdsVisual });
         // both gray and black label pairs
         if (labelsVisual != null)
            visuals.Add("Labels", new List<DrawingVisual>() { labelsVisual });
         // start end labels
         if (labelTextVisual != null)
            visuals.Add("LabelText", new List<DrawingVisual>() { labelTextVisual });
         // ruler
         if (rulerTextVisual != null)
            visuals.Add("RulerText", new List<DrawingVisual>() { rulerTextVisual });
         // lasso
         if (lassoVisual != null)
            visuals.Add("Lasso", new List<DrawingVisual>() { lassoVisual });
         // copy number
         if (copyNumberVisual != null)
            visuals.Add("CopyNumber", new List<DrawingVisual>() { copyNumberVisual });
         // genome copy number
         if (genomeCopyNumberVisual != null)
            visuals.Add("GenomeCopyNumber", new List<DrawingVisual>() { genomeCopyNumberVisual });
         // coverage
         if (coverageVisual != null)
            visuals.Add("Coverage", new List<DrawingVisual>() { coverageVisual });
         // duplicate qrys
         if (dupQrysVisual != null)
            visuals.Add("DuplicateQryMaps", new List<DrawingVisual>() { dupQrysVisual });
         // bed mapping labels
         if (bedTextVisual != null)
            visuals.Add("BedText", new List<DrawingVisual>() { bedTextVisual });
         // FP
         if (assemblyFPVisual != null)
            visuals.Add("FalsePositive", new List<DrawingVisual>() { assemblyFPVisual });
         // FN
         if (assemblyFNVisual != null)
            visuals.Add("FalseNegative", new List<DrawingVisual>() { assemblyFNVisual });
         // matchgroups
         if (MatchgroupViewModels.Count > 0) visuals.Add("Matchgroups", MatchgroupViewModels.Select(vm => vm.Visual).ToList());

         // bedviewmodels
         if (BedViewModels.Count > 0) visuals.Add("BedVMs", BedViewModels.Select(vm => vm.Visual).ToList());

         // svVisuals
         if (SVMapViewModels.Count > 0) visuals.Add("SVVMs", SVMapViewModels.Select(vm => vm.Visual).ToList());

         return visuals;
      }

      /// <summary>
      /// Rebuilds ScaffoldViewModels from distinctQryMapIds on every call, so
      /// InitIndexedCollections must have run first.
      /// </summary>
      public List<ScaffoldViewModel> GetScaffoldViewModels()
      {
         ScaffoldViewModels = GetScaffoldViewModels(distinctQryMapIds);
         return ScaffoldViewModels;
      }

      #region helper methods

      /// <summary>
      /// Places the query start in reference coordinates. For "+": ref 5000, qry 1200 gives 3801.
      /// Otherwise the query offset is measured from its far end: length 10000, qry 1200, ref 5000
      /// gives 5000 - 8800 = -3800.
      /// </summary>
      private double getObjCoordQryStartPosition0(string orientation, double qryMatchPos, double refMatchPos, double blueMapLength)
      {
         double objCoordQryStartPosition = orientation == "+" ?
            refMatchPos - qryMatchPos + 1 :
            refMatchPos - System.Math.Abs(blueMapLength - qryMatchPos);
         return objCoordQryStartPosition;
      }

      /// <summary>
      /// Builds an AGP gap row of type 'N' spanning start to start + penSize, rounded, with the
      /// reference labels inside that inclusive window. E.g. start 1000.4 and penSize 50 give
      /// ObjectStart 1000, ObjectEnd 1050 and gap length "50".
      /// </summary>
      private AGPModel paintGreen_0based(Map refMap, int partNum, double start, double penSize)
      {
         List<Label> labelPositionsInRefMap = refMap.ImmutableLabels.Where(l => l.RelPosition >= start &&
                                                                                l.RelPosition <= start + penSize).ToList();
         long refMapId = refMap.CMapId;
         AGPModel agpRow = new AGPModel()
         {
            ObjectName = "Super-Scaffold_" + refMapId,
            ObjectStart = Math.Round(start),
            ObjectEnd = Math.Round(start + penSize),
            PartNumber = partNum,
            ComponentType = 'N',
            ComponentId_GapLength = Math.Round(penSize).ToString(),
            ComponentStart_GapType = "scaffold",
            ComponentEnd_Linkage = "yes",
            Orientation_LinkageEvidence = "map",
            ObjectLabels = labelPositionsInRefMap
         };
         return agpRow;
      }
      #endregion

   }
}
