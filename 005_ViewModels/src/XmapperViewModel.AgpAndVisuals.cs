/*
 * Builds AGP records that lay query maps onto each reference map as super-scaffolds, and builds
 * the WPF DrawingVisual layers that the map viewer keeps in fields. GetAGPModels walks every
 * reference id and its query groups, places each query through getObjCoordQryStartPosition, and
 * emits 'N' gap records (paintGreen_1based) and 'W' component records (paintBlue_1based). It then
 * trims overlaps in removeOverlaps and optionally swaps component ids through a loaded key file.
 * The visual methods share distinctRefMapIds, sameRefMatchGroups, AllMapViewModels and
 * PixelsPerBase. Methods that set the scale must run before the layers that draw with it.
 */
using log4net;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ViewModels
{
    public partial class XmapperViewModel
    {
        /// <summary>
        /// Produces one 'W' record that spans the whole query map, from 0 to Length, placed at
        /// [round(start), round(start + penSize)]. The overlap fields are filled only when start
        /// lies before previousStart. Labels are kept as they are, without cloning or rounding.
        /// </summary>
        AGPModel paintBlue_0based(long scaffoldIndex, Map qryMap, MatchGroup mg, int partNum, double previousStart, double start, double penSize)
        {
            var blueMapId = qryMap.CMapId;
            var cmpntStart = 0;
            var cmpntEnd = qryMap.Length;

            //list of label relposition has to be a subset [cmpnStart-cmpnEnd] of qrymap
            var listOfLabel = qryMap.ImmutableLabels.Where(l => l.RelPosition >= cmpntStart && l.RelPosition <= cmpntEnd).ToList();
            // When start < previousStart, OverlapObjStart/OverlapObjEnd record the span from start
            // to previousStart that the previous piece already covers.
            AGPModel agp_blue = new AGPModel { ObjectName = "Super-Scaffold_" + scaffoldIndex, ObjectStart = Math.Round(start), ObjectEnd = Math.Round(start + penSize), PartNumber = partNum, ComponentType = 'W', ComponentId_GapLength = blueMapId.ToString(), ComponentStart_GapType = cmpntStart.ToString(), ComponentEnd_Linkage = cmpntEnd.ToString(), Orientation_LinkageEvidence = mg.Orientation, OverlapObjStart = start < previousStart ? start.ToString() : null, OverlapObjEnd = start < previousStart ? previousStart.ToString() : null, ObjectLabels = listOfLabel };
            return agp_blue;
        }

        /// <summary>
        /// Shifts each record whose object start falls inside the span already covered by earlier
        /// records of the same object, and cuts its component range by the same amount. Records are
        /// grouped by ObjectName. Within a group they are handled in list order, which GroupBy
        /// keeps, so each object's records must already be in object order.
        /// </summary>
        void removeOverlaps(List<AGPModel> agpModels)
        {
            var grouped = agpModels.GroupBy(m => m.ObjectName);

            // objEnd is the first object coordinate not yet covered and is reset to 1 for each
            // object. Example: after a record ending at 100, objEnd is 101.
            double objEnd = 1;
            double overlap;
            foreach (var group in grouped)
            {
                objEnd = 1;
                foreach (var agp in group)
                {
                    if (agp.ObjectStart< objEnd)
                    {
                        // Example: objEnd 101 and ObjectStart 90 give overlap 10, so 11 bases
                        // (90..100) are already covered.
                        overlap = objEnd - 1 - agp.ObjectStart;
                        if(agp.Orientation_LinkageEvidence == "-")
                        {
                            // A reverse-oriented component is trimmed at its end: with overlap 10,
                            // ComponentEnd drops by 11.
                            agp.ComponentEnd_Linkage= (double.Parse(agp.ComponentEnd_Linkage) - overlap-1).ToString();                                
                        }
                        else
                        {
                            // Any other orientation is trimmed at its start: with overlap 10, the
                            // component now begins at 12, which skips the 11 covered bases.
                            agp.ComponentStart_GapType = (overlap+1+1).ToString();
                        }
                        agp.ObjectStart = objEnd;                       
                    }
                    objEnd = agp.ObjectEnd + 1;
                }

            }

        }

        /// <summary>
        /// Returns the object coordinate where the query's first base would land. For "+" that is
        /// refMatchPos - (qryMatchPos - 1); for any other orientation it is refMatchPos -
        /// |blueMapNumBases - qryMatchPos|. Example "+": query position 51 matched at reference
        /// 1000 gives 950. Example "-": length 500, query position 450 at reference 1000 gives 950.
        /// </summary>
        double getObjCoordQryStartPosition(string orientation, double qryMatchPos, double refMatchPos, double blueMapNumBases)
        {
            double objColoredCoord;
            if (orientation == "+")
            {
                objColoredCoord = qryMatchPos - 1;
            }
            else
            {
                objColoredCoord = Math.Abs(blueMapNumBases - qryMatchPos);
            }

            return refMatchPos - objColoredCoord;
        }

        /// <summary>
        /// Produces an 'N' gap record of numBases bases covering start..start+numBases-1 on the
        /// reference object. Reference labels with positions from start to start+numBases inclusive
        /// are attached as clones with rounded positions, so the map's own labels are left
        /// unchanged.
        /// </summary>
        AGPModel paintGreen_1based(Map refMap, int partNum, double start, double numBases)
        {
            var filteredList = refMap.ImmutableLabels.Where(l => l.RelPosition >= start && l.RelPosition <= start + numBases).ToList();

            List<Label> roundedLabels = new List<Label>();
            Label roundedL;
            foreach (var l in filteredList)
            {
                roundedL = (Label)l.Clone();
                roundedL.RelPosition = Math.Round(l.RelPosition, MidpointRounding.AwayFromZero);
                roundedLabels.Add(roundedL);
            }

            var refMapId = refMap.CMapId;

            // The ObjectName here uses the reference id. GetAGPModels passes that same id as
            // scaffoldIndex for 'W' records, so gaps and components of one reference fall in one
            // removeOverlaps group.
            AGPModel agp_green = new AGPModel { ObjectName = "Super-Scaffold_" + refMapId, ObjectStart = start, ObjectEnd = start + numBases-1, PartNumber = partNum, ComponentType = 'N', ComponentId_GapLength = numBases.ToString(), ComponentStart_GapType = "scaffold", ComponentEnd_Linkage = "yes", Orientation_LinkageEvidence = "map", ObjectLabels = roundedLabels };
            return agp_green;
        }

        /// <summary>
        /// Produces a 'W' record for a whole query map placed at start. When the placement begins
        /// at or before previousStart, the component range is narrowed to drop the part that lies
        /// before previousStart.
        /// </summary>
        AGPModel paintBlue_1based(long scaffoldIndex, Map qryMap, MatchGroup mg, int partNum, double previousStart, double start, double numBases)
        {
            var blueMapId = qryMap.CMapId;

            double compSt = 0;
            double compEnd = 0;
            // A placement strictly after previousStart keeps the full component 1..numBases.
            if (start > previousStart)
            {
                compSt = 1;
                compEnd = numBases;
            }
            else if (mg.Orientation == "+")
            {
                // Forward overlap skips the bases before previousStart. Example: previousStart
                // 1000 and start 950 give component 51..numBases.
                compSt = previousStart - start + 1;
                compEnd = numBases;
            }
            else
            {
                compSt = 1;
                // For reverse orientation the end is pulled back instead, by the distance between
                // the match's reference start and previousStart.
                compEnd = mg.QryEndPos - (previousStart - mg.RefStartPos);
            }


            var cmpntStart = Math.Round(compSt, MidpointRounding.AwayFromZero);
            var cmpntEnd = Math.Round(compEnd, MidpointRounding.AwayFromZero);
            // Query labels are filtered against the rounded component range, then cloned and
            // rounded so the source map keeps its fractional positions.
            var filteredList = qryMap.ImmutableLabels.Where(l => l.RelPosition >= cmpntStart && l.RelPosition <= cmpntEnd).ToList();

            List<Label> roundedLabels = new List<Label>();
            Label roundedL;
            foreach (var l in filteredList)
            {
                roundedL = (Label)l.Clone();
                roundedL.RelPosition = Math.Round(l.RelPosition, MidpointRounding.AwayFromZero);
                roundedLabels.Add(roundedL);
            }

            // ObjectStart is never placed before previousStart, while ObjectEnd is still measured
            // from the unclamped start.
            AGPModel agp_blue = new AGPModel { ObjectName = "Super-Scaffold_" + scaffoldIndex, ObjectStart = Math.Max(previousStart, start), ObjectEnd = start + numBases-1, PartNumber = partNum, ComponentType = 'W', ComponentId_GapLength = blueMapId.ToString(), ComponentStart_GapType = cmpntStart.ToString(), ComponentEnd_Linkage = cmpntEnd.ToString(), Orientation_LinkageEvidence = mg.Orientation, OverlapObjStart = start < previousStart ? start.ToString() : null, OverlapObjEnd = start < previousStart ? (previousStart-1).ToString() : null, ObjectLabels = roundedLabels };
            return agp_blue;
        }

        /// <summary>
        /// Returns null only when a key file path is given and its load reports -1. Otherwise it
        /// returns records for every reference id in distinctRefMapIds. Part numbers restart at 1
        /// for each reference object.
        /// </summary>
        public List<AGPModel> GetAGPModels(string agpKeyFile = "")
        {
            if (!string.IsNullOrEmpty(agpKeyFile))
            {
                agpKeyMap = new AGPKeyMap();
                var result = agpKeyMap.Load(agpKeyFile);
                if (result == -1)
                {
                    return null;
                }
            }

            List<AGPModel> agpModels = new List<AGPModel>();
            var partNumber = 0;
            double objectStart;
            double numberOfBases;
            double dif;
            double previousObjectStart;

            Map qryMap, refMap;
            MatchGroup mg;
            double refStart, qryStart, numBases, objectStart2;

            foreach (var refId in distinctRefMapIds)
            {
                partNumber = 0;
                refMap = RefCMap.Maps.FirstOrDefault(m => m.CMapId == refId);

                objectStart = 1;
                previousObjectStart = 1;
                // objectStart is the cursor for the next free object coordinate.
                // previousObjectStart holds the cursor value saved when a query is placed before
                // it.
                foreach (var qryId in sameQryMatchGroupsByRefId[refId].Keys)  //same qry could show up multiple times (not just 2)  
                {
                    qryMap = QryCMap.Maps.FirstOrDefault(m => m.CMapId == qryId);
                    //take first match group just for information
                    mg = sameQryMatchGroupsByRefId[refId][qryId].FirstOrDefault();

                    // integer is needed for displaying on agp
                    refStart = Math.Round(mg.RefStartPos, MidpointRounding.AwayFromZero);
                    // For "-" the query end position is used, which is the value
                    // getObjCoordQryStartPosition expects for reverse orientation.
                    qryStart = mg.Orientation == "+" ? Math.Round(mg.QryStartPos, MidpointRounding.AwayFromZero) : Math.Round(mg.QryEndPos, MidpointRounding.AwayFromZero);
                    numBases = Math.Round(qryMap.Length, MidpointRounding.AwayFromZero);

                    objectStart2 = getObjCoordQryStartPosition(mg.Orientation, qryStart, refStart, numBases);
                    // A query that starts before the cursor overlaps what is already laid out, so
                    // the cursor is saved and moved back to the query start. A query that starts
                    // after the cursor first needs a gap record that fills the space up to it.
                    if (objectStart2 < objectStart)
                    {
                        previousObjectStart = objectStart;
                        objectStart = objectStart2;
                    }
                    else if (objectStart2 > objectStart)
                    {
                        dif = objectStart2 - objectStart;
                        // Example: cursor 1 and query start 950 give a gap of 949 bases covering
                        // 1..949, and the cursor moves to 950.
                        agpModels.Add(paintGreen_1based(refMap, ++partNumber, objectStart, dif));
                        objectStart += dif;
                    }

                    agpModels.Add(paintBlue_1based(refId, qryMap, mg, ++partNumber, previousObjectStart, objectStart, numBases));
                    // The cursor moves to the end of this query plus one, but never back before
                    // the saved previousObjectStart.
                    objectStart = Math.Max(objectStart + numBases, previousObjectStart);
                }

                var lastMapLength = Math.Round(RefCMap.Maps.FirstOrDefault(m => m.CMapId == refId).Length, MidpointRounding.AwayFromZero);

                // The trailing gap runs from the cursor to the reference length inclusive.
                // Example: length 1000 and cursor 951 give 50 bases. Nothing is added once the
                // cursor has passed the end.
                dif = lastMapLength - objectStart + 1;
                if (dif > 0)
                {
                    agpModels.Add(paintGreen_1based(refMap, ++partNumber, objectStart, dif));
                }
            }

            removeOverlaps(agpModels);

            if (!string.IsNullOrEmpty(agpKeyFile))
            {
                // Renaming is skipped without a key file, so agpKeyMap is only read after a
                // successful Load.
                RenameComponentIds(agpModels);
            }

            return agpModels;
        }

        /// <summary>
        /// Replaces the id of every 'W' record with the name that the loaded key map stores under
        /// the current id string. Gap records keep their length in that field.
        /// </summary>
        void RenameComponentIds(List<AGPModel> agpModels)
        {
            foreach (var m in agpModels.Where(m => m.ComponentType == 'W'))
            {
                m.ComponentId_GapLength = agpKeyMap.AGPKeyModels[m.ComponentId_GapLength].ComponentIdName;
            }
        }

        /// <summary>
        /// Builds one linkage entry per scaffold, in ScaffoldViewModels order, with a 1-based
        /// Index. The first entry has only an up neighbour, the last only a down neighbour, and
        /// middle entries have both. Each distance is |next.RefStartCoordinate -
        /// current.RefEndCoordinate|.
        /// </summary>
        public List<LinkageViewModel> GetLinkageViewModels()
        {
            if (ScaffoldViewModels == null || ScaffoldViewModels.Count == 0)
            {
                ScaffoldViewModels = GetScaffoldViewModels(distinctQryMapIds);
            }

            // Fewer than two scaffolds yield null rather than an empty list. With exactly two, the
            // loop below does not run.
            if (ScaffoldViewModels.Count < 2)
            {
                return null;
            }

            List<LinkageViewModel> linkageModels = new List<LinkageViewModel>();

            int index = 1;
            linkageModels.Add(new LinkageViewModel { Index = index, MapId = ScaffoldViewModels[0].QryMapId, UpMapId = ScaffoldViewModels[1].QryMapId, UpDistance = Math.Abs(ScaffoldViewModels[1].RefStartCoordinate - ScaffoldViewModels[0].RefEndCoordinate) });
            index++;

            var len = ScaffoldViewModels.Count;
            for (int i = 1; i < len - 1; i++)
            {
                linkageModels.Add(new LinkageViewModel { Index = index, MapId = ScaffoldViewModels[i].QryMapId, UpMapId = ScaffoldViewModels[i + 1].QryMapId, UpDistance = Math.Abs(ScaffoldViewModels[i + 1].RefStartCoordinate - ScaffoldViewModels[i].RefEndCoordinate), DownMapId = ScaffoldViewModels[i - 1].QryMapId, DownDistance = Math.Abs(ScaffoldViewModels[i].RefStartCoordinate - ScaffoldViewModels[i - 1].RefEndCoordinate) });
                index++;
            }

            linkageModels.Add(new LinkageViewModel { Index = index, MapId = ScaffoldViewModels.Last().QryMapId, DownMapId = ScaffoldViewModels[len - 2].QryMapId, DownDistance = Math.Abs(ScaffoldViewModels.Last().RefStartCoordinate - ScaffoldViewModels[len - 2].RefEndCoordinate) });

            return linkageModels;
        }

        /// <summary>
        /// Nulling all objects for garbage collection.
        /// </summary>
        public void NullAllVisuals()
        {
            // Every cached layer field is cleared in one chained assignment. The per-item visuals
            // held by match group, BED and SV view models are cleared below.
            backgroundVisual = matchEdgesVisual = innerMatchesVisual = mapIdsVisual
                = labelsVisual = labelTextVisual = rulerTextVisual
                = lassoVisual = copyNumberVisual = genomeCopyNumberVisual = coverageVisual = dupQrysVisual = bedTextVisual = assemblyFPVisual = null;
            assemblyFNVisual = null;
            foreach (var mgvm in MatchgroupViewModels)
                mgvm.Visual = null;

            foreach (var bvm in BedViewModels)
                bvm.Visual = null;

            foreach (var svm in SVMapViewModels)
                svm.Visual = null;
        }

        public void SetBackgroundVisual()
        {
            // computeDupQrys is always true, so the else-if branch runs exactly when
            // MultiAnchorsQrys is set.
            bool computeDupQrys = true;

            if (!MultiAnchorsQrys)
            {
                if (ShowGenomeCopyNumber)
                {
                    backgroundVisual = GetGenomeCNVisual();
                }
                else
                    backgroundVisual = SelectedRefMapId == 0L && showVerticalLayout ? GetAllMapsYVisual() : GetAllMapsVisual();
            }
            else if (MultiAnchorsQrys == computeDupQrys)
            {
                backgroundVisual = GetDuplicateQMapsVisual();
            }
        }

        /// <summary>
        /// Draws reference maps and query maps without matches on one background layer. The scale
        /// is set first from total map lengths so that all maps fit the canvas width.
        /// </summary>
        public void SetUnMatchedRefQryMapsVisual()
        {
            // When neither map set is loaded the divisor stays at 1, so PixelsPerBase equals the
            // canvas width.
            double maxRefOrQryMapLength = 1;

            if (RefCMap != null && RefCMap.Maps != null)
            {
                distinctRefMapIds = RefCMap.Maps.Select(m => m.CMapId).OrderBy(i => i).Distinct().ToList();
                // Every reference map gets its own RefLeftMargin. Example: three maps totalling
                // 900 plus a margin of 10 each give 930.
                maxRefOrQryMapLength = RefCMap.Maps.Sum(c => c.Length) + distinctRefMapIds.Count() * RefLeftMargin;
            }
            else if (QryCMap != null && QryCMap.Maps != null)
            {
                maxRefOrQryMapLength = QryCMap.Maps.Max(m => m.Length) + RefLeftMargin;
            }
            PixelsPerBase = noMarginCanvasWidthPxl / maxRefOrQryMapLength;

            if (QryCMap != null && QryCMap.Maps != null)
            {
                distinctQryMapIds = QryCMap.Maps.Select(m => m.CMapId).OrderBy(i => i).Distinct().ToList();
            }

            backgroundVisual = new DrawingVisual();
            // The using block closes the drawing context even when a draw step throws. The error
            // is only shown in a message box, and a partial drawing is kept.
            using (DrawingContext dc = backgroundVisual.RenderOpen())
            {
                try
                {
                    if (RefCMap != null && RefCMap.Maps != null)
                    {
                        DrawRefMaps(dc);
                    }                    

                    if (QryCMap != null && QryCMap.Maps != null)
                    {
                        DrawUnMatchedQryMaps(dc, maxRefOrQryMapLength);
                    }

                    DrawBackgroundRectangle(dc);
                }
                catch (Exception ex1)
                {
                    MessageBox.Show("Fail to draw. Please check your xmap and cmap files.\r\n\r\n" + ex1.Message
                        , "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            mapIdsVisual = GetMapIdsVisual();

            // The range 0 to positive infinity draws labels along the whole map.
            labelsVisual = GetLabelsVisual(0, double.PositiveInfinity);
        }

        /// <summary>
        /// The map-id layer is always rebuilt. The ruler and label lasso are rebuilt only on
        /// request, and the BED text follows its own conditions.
        /// </summary>
        public void SetMapIdsRulerAndBedTextVisuals(double clippedAnchorStartCoord, double clippedAnchorEndCoord, bool computeLabelLasso = false, bool computeRuler = false)
        {
            mapIdsVisual = GetMapIdsVisual();

            if (computeRuler)
            {
                rulerTextVisual = GetRulerTextsVisual(clippedAnchorStartCoord, clippedAnchorEndCoord);
            }

            if (computeLabelLasso)
            {
                lassoVisual = GetLabelLassoVisual();
            }

            SetBedTextVisual();
        }       

        public void SetBedTextVisual()
        {
            //set bedtext
            if (SelectedRefMapId > 0 && ShowBedText && !ShowCopyNumber)
            {
                bedTextVisual = GetBedNamesVisual();
            }
        }

        public void SetLabelPositionsVisual(double start, double end)
        {          
            // Label text is dropped for an empty 0..0 range or when majorTickSpacing is above
            // 250000.
            if (start == 0 && end == 0 || majorTickSpacing > 250000)
            {
                labelTextVisual = null;
                return;
            }

            // GetLabelTextVisual reads this range from these fields, so they must be set before it
            // runs.
            refLabelTextStart = start;
            refLabelTextEnd = end;
            labelTextVisual = GetLabelTextVisual();
        }

        public void SetLabelsMatchesCopyNumVisuals(double clippedAnchorStartCoord, double clippedAnchorEndCoord)
        {
            // Pens are refreshed before any of the layers below are drawn.
            SetPens();

            labelsVisual = GetLabelsVisual(clippedAnchorStartCoord, clippedAnchorEndCoord);

            innerMatchesVisual = GetInnerMatchesVisual(clippedAnchorStartCoord, clippedAnchorEndCoord);

            matchEdgesVisual = GetMatchEdgesVisual();

            // Copy number is shown only with a selected reference, IsHuman and ShowCopyNumber all
            // true. Otherwise the layer is cleared.
            copyNumberVisual = SelectedRefMapId == 0 || !IsHuman || !ShowCopyNumber ? null : GetCopyNumberVisual();
        }

        public void SetLassoVisual(System.Windows.Point start, System.Windows.Point end)
        {
            // Equal points form an empty selection and clear the lasso. With no reference selected
            // the lasso is left unchanged.
            if (start == end)
            {
                lassoVisual = null;
                return;
            }

            if (SelectedRefMapId > 0)
            {
                this.lassoStart = start;
                this.lassoEnd = end;
                lassoVisual = GetLassoVisual();
            }
        }

        public void SetFNVisual()
        {
            if (SelectedRefMapId == 0) { return; }

            // The false-negative layer is built once and reused until NullAllVisuals clears it.
            // Nothing happens while no reference is selected.
            this.assemblyFNVisual = (assemblyFNVisual == null) ? GetAssemblyFalseNegativesVisual() : assemblyFNVisual;
        }

        public void SetFPVisual()
        {
            if (SelectedRefMapId == 0) { return; }

            // Same one-time caching as the false-negative layer.
            assemblyFPVisual = (assemblyFPVisual == null) ? GetAssemblyFalsePositivesVisual() : assemblyFPVisual;
        }

        /// <summary>
        /// Draws all reference maps with their matched query maps. The scale is chosen so that both
        /// the summed reference lengths and 1.3 times the longest matched query fit the canvas.
        /// </summary>
        public DrawingVisual GetAllMapsVisual()
        {
            List<long> qryIds = Xmap.MatchGroups.Where(mg => distinctRefMapIds.Contains(mg.RefMapId)).Select(m => m.QryMapId).Distinct().ToList();

            double maxQryGenomeLength = qryIds.Count > 0 ? QryCMap.Maps.Where(q => qryIds.Contains(q.CMapId)).Max(m => m.Length) : 0;

            var refIds = distinctRefMapIds;
            var sumRefGenomeLength = RefCMap.Maps.Where(r => refIds.Contains(r.CMapId)).Sum(c => c.Length);
            // Example: references summing to 1,000,000 and a longest query of 900,000 give
            // 1,170,000 as the scaled length.
            var maxGenomeLength = Math.Max(maxQryGenomeLength * 1.3, sumRefGenomeLength);

            //for ref legend
            PixelsPerBase = noMarginCanvasWidthPxl / maxGenomeLength;

            DrawingVisual drawingVisual = new DrawingVisual();
            // The context is opened without using, so the finally block must close it even after
            // an error.
            DrawingContext dc = drawingVisual.RenderOpen();

            try
            {
                DrawRefMaps(dc);
                if (qryIds.Count > 0)
                {
                    DrawQryMaps(dc);
                }
                // An SV shape needs its query map's view model, made by DrawQryMaps.
                if (ComputeSVs) AllMapViewModels.Where(vm => vm.QryRefType == QueryReferenceType.Reference).ToList().ForEach(ComputeSVVMs);

                DrawBackgroundRectangle(dc);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Fail to draw. Please check your xmap and cmap files.");
            }
            finally
            {
                dc.Close();
            }

            coverageVisual = GetCoverageVisual();

            // Detailed decorations need a selected reference or ShowAllLabels. Otherwise only
            // reference labels may be drawn, when drawRefLabelsOnly is set.
            if (SelectedRefMapId != 0 || ShowAllLabels)
            {
                DrawDetailDecorations(SelectedRefMapId);
            }
            else if (drawRefLabelsOnly)
            {
                labelsVisual = GetRefLabelsVisual(0, double.PositiveInfinity);
            }

            // AneuploidyModels is refreshed only when an aneuploidy map is loaded. Otherwise it
            // keeps its previous list.
            if (APloidyMap != null)
                AneuploidyModels = APloidyMap.AneuploidyModels.Values.ToList();

            return drawingVisual;
        }

        public DrawingVisual GetAllMapsYVisual()
        {          
            // The scale here comes from the longest single reference map, not the sum.
            var sumRefGenomeLength = RefCMap.Maps.Max(m => m.Length);
            var maxGenomeLength = sumRefGenomeLength;

            //for ref legend
            PixelsPerBase = noMarginCanvasWidthPxl / maxGenomeLength;

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                try
                {
                    DrawRefMapsY(dc);                        

                    DrawQryMapsY(dc);                  

                    DrawBackgroundRectangleY(dc);
                }
                catch (System.Exception ex1)
                {
                    MessageBox.Show("Fail to draw. Please check your xmap and cmap files.\r\n\r\n" + ex1.Message
                        , "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

            coverageVisual = GetCoverageVisual();

            if (drawRefLabelsOnly)
            {
                labelsVisual = GetRefLabelsVisual(0, double.PositiveInfinity);
            }

            return drawingVisual;
        }

        //not using QryCMap.. 
        public DrawingVisual GetGenomeCNVisual()
        {
            // The scale comes from the summed length of all reference maps.
            var sumRefGenomeLength = RefCMap.Maps.Sum(m => m.Length);
            var maxGenomeLength = sumRefGenomeLength;

            PixelsPerBase = noMarginCanvasWidthPxl / maxGenomeLength;

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                try
                {

                    var refIds = RefCMap.Maps.Select(m => m.CMapId).OrderBy(i => i).Distinct();
                    //for each refId, fake it for displaying purpose, just put aneuploidy color
                    foreach (var refId in refIds)
                    {
                        var refMap = RefCMap.Maps.FirstOrDefault(r => r.CMapId == refId);
                        //QryRefType is ref just for refMap to be drawn
                        if (refMap != null)
                        {
                            // A reference view model is made for each map so that the copy-number
                            // drawing has positions. Each map's X position is rXShift plus its own
                            // scaled length.
                            var vm = new MapViewModel(refMap) { QryRefType = QueryReferenceType.Reference, Orientation = "+", XDisplayPosition = rXShift + refMap.Length * PixelsPerBase, YDisplayPosition = rYShift, XScaleFactor = PixelsPerBase };
                            // The existence check stops repeated calls from adding a second
                            // reference view model for the same id.
                            if (!AllMapViewModels.Exists(mvm => mvm.QryRefType == QueryReferenceType.Reference && mvm.Map.CMapId == refMap.CMapId))
                                AllMapViewModels.Add(vm);
                        }
                    }

                    // The genome copy-number drawing is written into this context and also stored
                    // as its own layer.
                    genomeCopyNumberVisual = GetGenomeCopyNumberVisual(dc);
                    DrawBackgroundRectangleGenome(dc);
                }
                catch (System.Exception ex1)
                {
                    MessageBox.Show("Fail to draw. Please check your xmap and cmap files.\r\n\r\n" + ex1.Message
                        , "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return drawingVisual;
        }

        /// <summary>
        /// Draws match lines for each reference in distinctRefMapIds order, skipping references
        /// with no entry or an empty group list.
        /// </summary>
        private DrawingVisual GetInnerMatchesVisual(double clippedAnchorStartCoord, double clippedAnchorEndCoord)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                foreach (long refId in distinctRefMapIds)
                {
                    if (sameRefMatchGroups.ContainsKey(refId) && sameRefMatchGroups[refId].Count > 0)
                    {
                        DrawMatches(dc, sameRefMatchGroups[refId], clippedAnchorStartCoord, clippedAnchorEndCoord);
                    }
                }
            }

            return drawingVisual;
        }

        /// <summary>
        /// Draws match edges for each reference that has an entry in sameRefMatchGroups. Unlike the
        /// inner matches, empty lists are not skipped here.
        /// </summary>
        private DrawingVisual GetMatchEdgesVisual()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                foreach (long refId in distinctRefMapIds)
                {
                    if (sameRefMatchGroups.ContainsKey(refId))
                    {
                        DrawMatchEdges(dc, sameRefMatchGroups[refId]);
                    }
                }
            }

            return drawingVisual;
        }

        /// <summary>
        /// Draws label text for each reference in distinctRefMapIds order, within the range stored
        /// by SetLabelPositionsVisual.
        /// </summary>
        private DrawingVisual GetLabelTextVisual()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                MapViewModel refMvm;

                foreach (long refId in distinctRefMapIds)
                {
                    //order by order of maps
                    refMvm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
                    // refMvm is null when no reference view model exists for that id, and it is
                    // passed on as is.
                    DrawLabelText(dc, refMvm);
                }
            }

            return drawingVisual;
        }
    }
}
