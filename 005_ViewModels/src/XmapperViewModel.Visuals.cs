/*
 * Builds WPF DrawingVisual layers for a comparison view of reference and query maps. Most
 * Get...Visual methods create a DrawingVisual, open its DrawingContext in a using block, find
 * reference or query MapViewModels in AllMapViewModels by CMapId and QryRefType, and pass them to
 * Draw... helpers. Shared fields decide which maps are drawn: distinctRefMapIds,
 * distinctQryMapIds, SelectedRefMapId, MultiAnchorsQrys and MultiAnchorsQryIds.
 * GetDuplicateQMapsVisual sets PixelsPerBase first and then rebuilds several layer fields, so
 * those layers are built at the scale it chose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Models;
using Utility;
using System.Windows.Media;
using NetJSON;
using System.IO;
using System.Windows;

namespace ViewModels
{
    public partial class XmapperViewModel 
    {
        #region MapIds
        /// <summary>
        /// Draws map ids for every distinct reference id, taking the first reference view model
        /// with that id. It then draws ids for matching query view models, but only when a
        /// reference map is selected.
        /// </summary>
        private DrawingVisual GetMapIdsVisual()
        {
            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRefMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawMapIds(dc, refVM);
                }
                // Returning inside the using block still closes the DrawingContext. When
                // SelectedRefMapId is 0, the visual therefore holds reference ids only.
                if (SelectedRefMapId == 0) return ret;

                foreach (long qMapId in distinctQryMapIds)
                {
                    // Unlike the reference loop, this draws every query view model that carries
                    // the id, not just the first one.
                    foreach (MapViewModel qMapVM in AllMapViewModels.Where(v => v.QryRefType == QueryReferenceType.Query 
                                                                                 && v.Map.CMapId == qMapId))
                    {
                        // SelectedRefMapId is known to be nonzero here, so the test reduces to
                        // this: in multi-anchor mode, only ids listed in MultiAnchorsQryIds are
                        // drawn; otherwise every query id is drawn.
                        if ((MultiAnchorsQrys && MultiAnchorsQryIds.Contains(qMapId)) || (SelectedRefMapId != 0 && !MultiAnchorsQrys))
                        {
                            DrawMapIds(dc, qMapVM); 
                        }
                    }
                }
            }
            return ret;
        }
        #endregion
        #region Labels
        /// <summary>
        /// Reference labels are clipped to the given anchor coordinate range. Query labels are
        /// always passed 0 to positive infinity, so their range is never narrowed.
        /// </summary>
        private DrawingVisual GetLabelsVisual(double clippedAnchorStartCoord, double clippedAnchorEndCoord)
        {
            // If distinctRefMapIds is empty, every map id in RefCMap is used instead, with
            // Distinct removing repeats.
            var distinctRMapIds = distinctRefMapIds.Count != 0 ? distinctRefMapIds : RefCMap.Maps.Select(m => m.CMapId).Distinct();

            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawLabels(dc, refVM, clippedAnchorStartCoord, clippedAnchorEndCoord);
                }

                foreach (long qMapId in distinctQryMapIds)
                {
                    foreach (MapViewModel qMapVM in AllMapViewModels.Where(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == qMapId))
                    {
                        // In multi-anchor mode, queries not listed in MultiAnchorsQryIds are left
                        // out. Outside that mode, every query view model is drawn.
                        if (MultiAnchorsQrys && !MultiAnchorsQryIds.Contains(qMapId)) continue; //skip
                        DrawLabels(dc, qMapVM, 0, double.PositiveInfinity);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The default arguments 0 and positive infinity leave the reference labels unclipped. This
        /// layer draws no query labels.
        /// </summary>
        private DrawingVisual GetRefLabelsVisual(double clippedAnchorStartCoord =0, double clippedAnchorEndCoord = double.PositiveInfinity)
        {
            var distinctRMapIds = distinctRefMapIds.Count != 0 ? distinctRefMapIds : RefCMap.Maps.Select(m => m.CMapId).Distinct();

            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawLabels(dc, refVM, clippedAnchorStartCoord, clippedAnchorEndCoord);
                }
            }
            return ret;
        }

        /// <summary>
        /// Draws only the label text of reference maps. It uses the same fallback to all RefCMap
        /// ids when distinctRefMapIds is empty.
        /// </summary>
        private DrawingVisual GetRefLabelTextVisual()
        {
            var distinctRMapIds = distinctRefMapIds.Count != 0 ? distinctRefMapIds : RefCMap.Maps.Select(m => m.CMapId).Distinct();

            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawLabelText(dc, refVM);
                }
            }
            return ret;
        }

        /// <summary>
        /// Ruler ticks and text for reference maps are clipped to the given range. Query rulers are
        /// passed the full 0 to infinity range.
        /// </summary>
        private DrawingVisual GetRulerTextsVisual(double clippedAnchorStartCoord, double clippedAnchorEndCoord)
        {
            var distinctRMapIds = distinctRefMapIds.Count != 0 ? distinctRefMapIds : RefCMap.Maps.Select(m => m.CMapId).Distinct();

            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                // With no reference map selected, the visual is returned empty, for references and
                // queries alike.
                if (SelectedRefMapId == 0) { return ret; }

                foreach (long rMapId in distinctRMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawRulerTickAndText(dc, refVM, clippedAnchorStartCoord, clippedAnchorEndCoord);
                }

                foreach (long qMapId in distinctQryMapIds)
                {
                    // The third clause checks distinctRefMapIds itself, not the fallback list.
                    // With exactly one reference id, every query id gets a ruler even in
                    // multi-anchor mode. Only the first query view model per id is drawn here.
                    if( (MultiAnchorsQrys && MultiAnchorsQryIds.Contains(qMapId)) || (SelectedRefMapId != 0 && !MultiAnchorsQrys) || (distinctRefMapIds.Count == 1))
                    {
                        MapViewModel qMapVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == qMapId);
                        DrawRulerTickAndText(dc, qMapVM, 0, double.PositiveInfinity);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// BED names are drawn only for ids in distinctRefMapIds. There is no RefCMap fallback, so
        /// an empty list gives an empty visual.
        /// </summary>
        private DrawingVisual GetBedNamesVisual()
        {
            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRefMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawBedNames(dc, refVM);
                }
            }
            return ret;
        }
        #endregion
        #region Coverage
        /// <summary>
        /// Coverage follows the same selection as labels: all reference ids, plus query view models
        /// that the multi-anchor filter keeps.
        /// </summary>
        private DrawingVisual GetCoverageVisual()
        {
            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRefMapIds)
                {
                    MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    DrawCoverage(dc, refVM);
                }

                foreach (long qMapId in distinctQryMapIds)
                {
                    foreach (MapViewModel qMapVM in AllMapViewModels.Where(v => v.QryRefType == QueryReferenceType.Query  
                                                                                 && v.Map.CMapId == qMapId))
                    {
                        if (MultiAnchorsQrys && !MultiAnchorsQryIds.Contains(qMapId)) continue; //Skip if disapear
                          
                        DrawCoverage(dc, qMapVM);
                    }
                }
            }
            return ret;
        }
        #endregion
        #region cnVCF
        /// <summary>
        /// Only the view model of the selected reference map is passed, with a third argument of 0.
        /// If no reference view model has SelectedRefMapId, refVM is null.
        /// </summary>
        private DrawingVisual GetCopyNumberVisual()
        {
            DrawingVisual ret = new DrawingVisual();

            using (DrawingContext dc = ret.RenderOpen())
            {
                MapViewModel refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == SelectedRefMapId);
                DrawCopyNumber(dc, refVM, 0);
            }

            return ret;
        }

        /// <summary>
        /// The drawing goes into the DrawingContext the caller supplies, not into the DrawingVisual
        /// created here.
        /// </summary>
        private DrawingVisual GetGenomeCopyNumberVisual( DrawingContext dc)
        {
            DrawingVisual ret = new DrawingVisual();

            DrawGenomeCopyNumber(dc);
            
            return ret;
        }
        #endregion
        #region FPFN
        /// <summary>
        /// Marks query labels whose MatchType is "I" with dark blue vertical lines. Each line spans
        /// bulbHeight above and below the map's y position. For example, MapHeight 20 gives
        /// halfMapHeight 10 and bulbHeight 15, so a line runs from y−15 to y+15.
        /// </summary>
        private DrawingVisual GetAssemblyFalsePositivesVisual()
        {
            double xShift;
            double halfMapHeight = MapHeight / 2;
            double bulbHeightRatio = 1.5;
            double bulbHeight = halfMapHeight * bulbHeightRatio;

            DrawingVisual ret = new DrawingVisual();
            Pen penRed = new Pen(Brushes.DarkBlue, thickPenSize);
            penRed.Freeze();
            using (DrawingContext dc = ret.RenderOpen())
            {
                double lineX0;
                double yShift;
                foreach (long qMapId in distinctQryMapIds)
                {
                    foreach (MapViewModel qMapVM in AllMapViewModels.Where(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == qMapId))
                    {
                        if (qMapVM == null) continue;

                        lineX0 = qMapVM.XDisplayPosition;
                        yShift = qMapVM.YDisplayPosition;
                        foreach (Label label in qMapVM.Map.LabelsByPosition.Values.Where(la => la.MatchType == "I"))
                        {
                            List<Label> candLabels = qMapVM.Map.LabelsByPosition.Values.ToList();
                            // A label is skipped if any other label on the same map lies less than
                            // minFPFNSpacing bases away. Both labels of a close pair are therefore
                            // left unmarked.
                            if (candLabels.Exists(l => l != label && (Math.Abs((l.RelPosition - label.RelPosition)) < minFPFNSpacing))) continue;

                            // For "+" orientation, x is the map start plus the position scaled by
                            // PixelsPerBase. Otherwise the position is mirrored from the map end.
                            // Example: Length 1000, RelPosition 200, PixelsPerBase 0.5 and
                            // XDisplayPosition 100 give x = 200 for "+" and x = 500 for any other
                            // orientation.
                            xShift = (qMapVM.Orientation == "+") ? lineX0 + label.RelPosition * PixelsPerBase :
                                    lineX0 + (qMapVM.Map.Length - label.RelPosition) * PixelsPerBase;

                            dc.DrawLine(penRed, new Point(xShift, yShift - bulbHeight), new Point(xShift, yShift + bulbHeight));
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Marks reference labels whose MatchType is "D" with red lines, using the same spacing
        /// filter and x mapping as the query marks. The y position comes from rYShift, not from the
        /// view model.
        /// </summary>
        private DrawingVisual GetAssemblyFalseNegativesVisual()
        {
            MapViewModel refVM;
            double xShift;
            double halfMapHeight = MapHeight / 2;
            double bulbHeightRatio = 1.5;
            double bulbHeight = halfMapHeight * bulbHeightRatio;

            DrawingVisual ret = new DrawingVisual();
            Pen penRed = new Pen(Brushes.Red, thickPenSize);
            penRed.Freeze();
            double lineX0;
            double yShift;
            using (DrawingContext dc = ret.RenderOpen())
            {
                foreach (long rMapId in distinctRefMapIds)
                {
                    refVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
                    // Reference ids with no matching view model are skipped, not drawn.
                    if (refVM == null) continue;
                    lineX0 = refVM.XDisplayPosition;
                    yShift = rYShift;
                    foreach (Label label in refVM.Map.LabelsByPosition.Values.Where(la => la.MatchType == "D"))
                    {
                        List<Label> candLabels = refVM.Map.LabelsByPosition.Values.ToList();
                        if (candLabels.Exists(l => l != label && (Math.Abs((l.RelPosition - label.RelPosition)) < minFPFNSpacing))) continue;

                        // Same mirroring as for queries: any orientation other than "+" counts
                        // positions back from Map.Length.
                        xShift = (refVM.Orientation == "+") ? lineX0 + label.RelPosition * PixelsPerBase :
                                lineX0 + (refVM.Map.Length - label.RelPosition) * PixelsPerBase;

                        dc.DrawLine(penRed, new Point(xShift, yShift - bulbHeight), new Point(xShift, yShift + bulbHeight));

                    }
                }
            }

            return ret;
        }
        #endregion
        #region UI
        /// <summary>
        /// Renders one BED model of one map into its own visual, so it can be drawn or replaced
        /// separately.
        /// </summary>
        private DrawingVisual GetSingleBedModelVisual(MapViewModel mVM, BEDModel bModel)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                DrawSingleBedModel(dc, mVM, bModel);
            }
            return visual;
        }

        private DrawingVisual GetSingleSVModelVisual(MapViewModel mVM, SVModel svModel)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                DrawSingleSVModel(dc, mVM, svModel);
            }
            return visual;
        }

        /// <summary>
        /// Highlights one match group in three steps: the label interval on the reference, the
        /// group's inner matches, and then the label interval on the query.
        /// </summary>
        private DrawingVisual GetSingleMatchgroupVisual(MatchGroup matchGroup)
        {
            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                MapViewModel refVm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == matchGroup.RefMapId);
                // The labels marked run from the group's first to its last match (0: none).
                var first = matchGroup.Matches.FirstOrDefault() ?? new Match();
                // With a single match, first and last are the same match. With none, both are the
                // new Match placeholder.
                var last = matchGroup.Matches.LastOrDefault() ?? first;
                IntervalViewModel refInt = new IntervalViewModel() { ColorBrush = null, DashStyle = DashStyles.Solid, StartCoordinate = matchGroup.RefStartPos, EndCoordinate = matchGroup.RefEndPos,
                    StartLabelId = (int) first.RefLabelId, EndLabelId = (int) last.RefLabelId };
                DrawSingleMatchgroupIntervalLabels(dc, refVm, refInt); //reference interval label

                DrawSingleMatchgroupInnerMatches(dc,new List<MatchGroup>() { matchGroup });


                MapViewModel qryVm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == matchGroup.QryMapId);
                // Min and Max put the query label ids in order, so StartLabelId is never above
                // EndLabelId, whatever order the first and last matches hold them in. For example,
                // 40 and 12 give start 12 and end 40. Reference ids are used in the order they
                // come.
                IntervalViewModel qryInt = new IntervalViewModel() { ColorBrush = null, DashStyle = DashStyles.Solid, StartCoordinate = matchGroup.QryStartPos, EndCoordinate = matchGroup.QryEndPos,
                    StartLabelId = (int) Math.Min(first.QryLabelId, last.QryLabelId), EndLabelId = (int) Math.Max(first.QryLabelId, last.QryLabelId) };
                DrawSingleMatchgroupIntervalLabels(dc, qryVm, qryInt);
            }
            return ret;
        }
        #endregion
        #region ForDuplicate
        /// <summary>
        /// For duplicate composite view
        /// </summary>
        /// <returns></returns>
        public DrawingVisual GetDuplicateQMapsVisual()
        {
            // The scale must fit both the longest query map in any match group and all matched
            // reference maps laid side by side.
            List<long> distinctQMapIds = Xmap.MatchGroups.Select(m => m.QryMapId).Distinct().ToList();
            // With no match-group query id present in QryCMap the width is 0.
            double maxWidth = QryCMap.Maps.Where(q => distinctQMapIds.Contains(q.CMapId)).Select(m => m.Length).DefaultIfEmpty().Max();

            List<long> distinctRMapIds = Xmap.MatchGroups.Select(m => m.RefMapId).Distinct().ToList();
            double totalLen = RefCMap.Maps.Where(r => distinctRMapIds.Contains(r.CMapId)).Select(c => c.Length).Sum();

            double overallMaxWidth = Math.Max(maxWidth, totalLen);
           
            // Example: with a canvas width of 1000 pixels, a longest query of 400000 and
            // references of 300000 + 200000 = 500000, the scale is 1000 / 500000 = 0.002 pixels
            // per base.
            PixelsPerBase = noMarginCanvasWidthPxl / overallMaxWidth;

            DrawingVisual ret = new DrawingVisual();
            using (DrawingContext dc = ret.RenderOpen())
            {
                // If drawing fails, a message box reports the error. The visual is still returned
                // with whatever was drawn before the exception.
                try
                {
                    DrawRefMaps(dc);
                    DrawDuplicateQryMaps(dc);
                    // When ComputeSVs is set, SV view models are computed for each reference view
                    // model after both sets of maps have been drawn.
                    if (ComputeSVs) AllMapViewModels.Where(vm => vm.QryRefType == QueryReferenceType.Reference).ToList().ForEach(ComputeSVVMs);
                    DrawBackgroundRectangle(dc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Fail to draw. Please check your xmap and cmap files.\r\n\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // These layer fields are rebuilt only after PixelsPerBase has been set and the main
            // drawing is done.
            dupQrysVisual = GetDuplicateQryMapsVisual();
            innerMatchesVisual = GetInnerMatchesDuplicateQryMapsVisual();
            matchEdgesVisual = GetMatchEdgesDuplicateQMapsVisual();

            #region Map ids, Labels and Coverage
            mapIdsVisual = GetMapIdsVisual();
            // Passing 0 to positive infinity leaves reference labels unclipped in the duplicate
            // view.
            labelsVisual = GetLabelsVisual(0, double.PositiveInfinity);
            coverageVisual = GetCoverageVisual();

            #endregion

            return ret;
        }
        #endregion
    }
}
