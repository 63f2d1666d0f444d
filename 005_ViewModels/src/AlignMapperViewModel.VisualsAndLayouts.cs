using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using log4net;
using System.Windows;
using Utility; 
using Models;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace ViewModels {
	public partial class AlignMapperViewModel {
		public void InitIndexedCollections (bool sortConfidence, bool testMode) {

			matchPositions = new List<Pair> ();
			foreach (MatchGroup mg in Xmap.MatchGroups) {
				matchPositions.AddRange (mg.MatchPositions.ToList());
			}
			// Reference ids come from the filtered groups first; if filtering left none, the
			// unfiltered groups still supply ids so reference maps can be drawn.
			distinctRefMapIds = Xmap.MatchGroups.Select (mg => mg.RefMapId).Distinct ().OrderBy (i => i).ToList ();
			if (distinctRefMapIds.Count == 0) {
				distinctRefMapIds = Xmap.UnFilteredMatchGroups.Select (mg => mg.RefMapId).Distinct().OrderBy (i => i).ToList();
			}

			distinctQryMapIds = Xmap.MatchGroups.Select (mg => mg.QryMapId).Distinct ().OrderBy (id => id).ToList ();

			sameQryMatchGroups = testMode ? SortedSameQryMatchgroups(distinctQryMapIds) : SortedSameQryMatchgroups(distinctQryMapIds);
			// Each group list must be non-empty because ordering reads Value[0]; ToDictionary then
			// keeps this order for later enumeration.
			sameQryMatchGroups = sameQryMatchGroups.OrderBy(entry => entry.Value[0].RefStartPos)
				.ToDictionary(pair => pair.Key, pair => pair.Value);
			
			if (StretchMatches) {
				StretchLabels (sameQryMatchGroups);
			} else if (StretchMatchgroup) {
				StretchMatchgroups (sameQryMatchGroups);
			} else {
				HighlightUnmatchedLabels (sameQryMatchGroups);
			}

			sameQryMatchGroupsByRefId = new Dictionary<long,Dictionary<long,List<MatchGroup>>> ();
			foreach (long refId in distinctRefMapIds) {
				var qryIdsSharingRefId = Xmap.MatchGroups.Where (mg => mg.RefMapId == refId).Select (mg => mg.QryMapId).Distinct ().OrderBy (id => id).ToList ();
				var result = testMode ? GetSortedSameQrySameRefMatchgroups (qryIdsSharingRefId, refId) : SortedSameQrySameRefMatchgroups(qryIdsSharingRefId, refId);
				// Within one reference, queries are ordered either by the first group's
				// confidence, highest first, or by its reference start position.
				result = sortConfidence ? result.OrderByDescending(entry => entry.Value[0].Confidence)
					.ToDictionary(pair => pair.Key, pair => pair.Value)
					: result.OrderBy(entry => entry.Value[0].RefStartPos)
					.ToDictionary(pair => pair.Key, pair => pair.Value);

				sameQryMatchGroupsByRefId.Add (refId, result);
			}
		}

		protected Dictionary<long,List<MatchGroup>> SortedSameQryMatchgroups(List<long> distinctQMapIds) {
			Dictionary<long,List<MatchGroup>> finalResult = new Dictionary<long, List<MatchGroup>>();
			// Groups for each query id are built in parallel, but Dictionary is not thread-safe,
			// so every insert is taken under _lock. Duplicate keys would throw, so each query id
			// must yield its own keys.
			Parallel.ForEach (distinctQMapIds, x => {
				var singleResult = GetSortedSameQryMatchgroups(x);
				lock (_lock) {
					foreach (var pair in singleResult) {
						finalResult.Add (pair.Key, pair.Value);
					}
				}
			});
			return finalResult;
		}

		public void SetLassoedRefStartEnd() {

			// A lasso whose two corners are both at the origin counts as no selection.
			if (lassoStart.X == 0 && lassoStart.Y == 0 && lassoEnd.X == 0 && lassoEnd.Y == 0) return;

			// Start is kept on the left so the computed reference range runs from low to high.
			if (lassoStart.X > lassoEnd.X) Swap (ref lassoStart, ref lassoEnd);

			Map r = SelectedRefMapId == 0 ? null : RefCMap.MapsDictionary [SelectedRefMapId];
			if (r == null) return;

			var vm = AllMapViewModels.FirstOrDefault (v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == SelectedRefMapId);
			if (vm == null) return;

			var relativeStart = lassoStart.X - vm.XDisplayPosition;	
			// Screen x minus the reference map's left edge, divided by PixelsPerBase, gives bases.
			// For example, x 350, map edge 50 and 0.01 pixels per base give position 30000.
			var rawStart = relativeStart / PixelsPerBase; 

			var relativeEnd = lassoEnd.X - vm.XDisplayPosition;
			var rawEnd = relativeEnd / PixelsPerBase; 

			// A lasso beginning left of the map would give a negative position, so it is clamped
			// to 0; the end is not clamped to the map length.
			StartLassoRefPosition = Math.Max (0, rawStart);
			EndLassoRefPosition = rawEnd;
		}

		public void SetFakeLassoRange(Point unTransformedLeftScreenEdge, Point unTransformedRightScreenEdge) {
			var vm = AllMapViewModels.FirstOrDefault (v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == SelectedRefMapId);
			if (vm == null) return;

			var relativeStart = unTransformedLeftScreenEdge.X - vm.XDisplayPosition;	
			var rawStart = relativeStart / PixelsPerBase; 

			var relativeEnd = unTransformedRightScreenEdge.X - vm.XDisplayPosition;
			var rawEnd = relativeEnd / PixelsPerBase; 

			// When text is reversed the start and end swap, so the range still follows the
			// displayed direction.
			StartLassoRefPosition = ReverseText ? rawEnd : Math.Max (0, rawStart);
			EndLassoRefPosition = ReverseText ? Math.Max (0, rawStart) : rawEnd;
		}

		public Dictionary<string, List<DrawingVisual>> GetVisuals() {
			var finalResult = new Dictionary<string, List<DrawingVisual>> ();
			finalResult.Add ("Background", new List<DrawingVisual>{backgroundVisual});

			if (innerMatchesVisual != null) finalResult.Add ("InnerMatches", new List<DrawingVisual>{innerMatchesVisual});
			if (matchEdgesVisual != null) finalResult.Add ("MatchEdges", new List<DrawingVisual>{matchEdgesVisual});
			if (coverageVisual != null) finalResult.Add ("Coverage", new List<DrawingVisual>{coverageVisual});
			if (rulerTextVisual != null) finalResult.Add ("RulerText", new List<DrawingVisual>{rulerTextVisual});
			if (mapIdsVisual != null) finalResult.Add ("MapIds", new List<DrawingVisual>{mapIdsVisual});
			if (labelsVisualByChannel != null && labelsVisualByChannel.Count > 0) {
				for (int channel = 1; channel <= NumChannels; channel++) {
					// Keys run from Labels1 to LabelsN, and each channel 1..NumChannels must
					// already have an entry in labelsVisualByChannel or the lookup throws.
					finalResult.Add ("Labels" + channel, new List<DrawingVisual>{labelsVisualByChannel [channel]});
				}
			}
			if (bedTextVisual != null) finalResult.Add ("BedText", new List<DrawingVisual>{bedTextVisual});
			// Every bed model adds its own visual under one key.
			if (BedViewModels.Count > 0) finalResult.Add ("BedVMs", BedViewModels.Select (vm => vm.Visual).ToList());

			return finalResult;
		}

		/// <summary>
		/// Sets visuals to null.
		/// </summary>
		public void SetNullVisuals() {
			backgroundVisual = matchEdgesVisual = innerMatchesVisual = mapIdsVisual = rulerTextVisual = coverageVisual = bedTextVisual = assemblyFPVisual = assemblyFNVisual = null;
			if (labelsVisualByChannel != null) labelsVisualByChannel.Clear ();
		}

		public void SetBackgroundVisual() {
			SetAllMapsVisual();
			SetCoverageVisual();
			SetMapIdsRulerAndBedTextVisuals();
		}

		public void SetUnMatchedRefQryMapsVisual() {
			distinctRefMapIds = RefCMap.Maps.Select (m => m.CMapId).OrderBy (i => i).Distinct ().ToList ();
			distinctQryMapIds = QryCMap.Maps.Select (m => m.CMapId).OrderBy (i => i).Distinct ().ToList ();

			var refLength = RefCMap.Maps.Sum (c => c.Length);
			var canvasWidth = canvasWidthPixels - 2 * RefLeftMargin;

			// One pixel scale is shared by all reference maps laid end to end across the canvas,
			// less a margin on each side.
			PixelsPerBase = canvasWidth / refLength;

			backgroundVisual = new DrawingVisual ();
			using (DrawingContext dc = backgroundVisual.RenderOpen ()) {
				try { 
					DrawRefMaps (dc);
					DrawUnMatchedQryMaps (dc);
					DrawBackgroundRectangle (dc);
				} catch (Exception ex) {
					MessageBox.Show ("Fail to draw. Please check your xmap and cmap files.\r\n\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			SetMapIdsVisual ();
			SetLabelsVisual ();
		}

		private void SetCoverageVisual() {
			coverageVisual = GetCoverageVisual ();
		}

		public void SetAllMapsVisual() {
			backgroundVisual = GetAllMapsVisual ();
		}

		public void SetMatchesAndLabelsVisuals() {
			if (Xmap == null) return;

			var qryIdsInXmap = Xmap.MatchGroups.Select (m => m.QryMapId).Distinct ().ToList ();
			if (qryIdsInXmap.Count != 0) {
				// Aligning on either the start or the end of match groups switches to the
				// edge-justified layouts for both the inner matches and the edges.
				if (AlignMatchgroupStart || AlignMatchgroupEnd) {
					innerMatchesVisual = GetInnerMatchesEdgeJustifiedVisual ();
					matchEdgesVisual = GetMatchEdgesOrderedByOverhangsVisual ();
				} else {
					innerMatchesVisual = GetInnerMatchesVisual ();
					matchEdgesVisual = GetMatchEdgesVisual ();
				}
			} else {
				innerMatchesVisual = null;
				matchEdgesVisual = null;
			}
			SetLabelsVisual ();
		}

		private void SetLabelsVisual() {
			SetPens ();
			Brush bru = new SolidColorBrush ();
			for (int channel = 1; channel <= NumChannels; channel++) {
				// With several channels, channels 1 and 2 take brush entries 2 and 1, while
				// channel 3 keeps entry 3. With a single channel the brush stays a default
				// SolidColorBrush.
				if (NumChannels > 1) {
					if (channel == 1) bru = labelChannelBrushes [2];
					if (channel == 2) bru = labelChannelBrushes [1];
					if (channel == 3) bru = labelChannelBrushes [3];
				}
				// Pen width scales with TextXScale so label strokes follow the horizontal text
				// scale.
				multiChannelBrushPen = new Pen (bru, thickPenSize * TextXScale);//do not divide by 2 here
				Brush bruLowOpacity = new SolidColorBrush ();
				if (NumChannels > 1) {
					if (channel == 1) bruLowOpacity = labelChannelLowOpacityBrushes [2];
					if (channel == 2) bruLowOpacity = labelChannelLowOpacityBrushes [1];
					if (channel == 3) bruLowOpacity = labelChannelLowOpacityBrushes [3];
				}
				multiChannelLowOpacityBrushPen = new Pen (bruLowOpacity, thickPenSize * TextXScale);

				// Pens are frozen before drawing so WPF can share them and skip change tracking;
				// after this point they cannot be modified.
				FreezePens ();
				labelsVisualByChannel [channel] = drawRefLabelsOnly ? GetRefLabelsVisual (channel) : GetLabelsVisual (channel);
			}
		}

		private void SetPens () {
			channel1LabelBrushPen = new Pen (channel1LabelBrush, thickPenSize * TextXScale);//do not divide by 2 here
			darkTurquoiseBrushPen = new Pen (new SolidColorBrush () { Color = UnmatchedLabelsColor }, thickPenSize * TextXScale);
			channel1LabelLowOpacityBrushPen = new Pen (channel1LabelBrushLowOpacity, thickPenSize * TextXScale);
			darkTurquoiseLowOpacityBrushPen = new Pen (new SolidColorBrush () { Color = UnmatchedLabelsColor, Opacity = penLowOpacity }, thickPenSize * TextXScale);
			labelHapsiteColorsPens = new List<Pen> ();
			labelHapsiteColorsLowOpacityPens = new List<Pen> ();

			foreach (SolidColorBrush scb in labelHapsiteColors) {
				labelHapsiteColorsPens.Add (new Pen (scb, thickPenSize * TextXScale));
			}
			foreach (SolidColorBrush scb in labelHapsiteColorsLowOpacity) {
				labelHapsiteColorsLowOpacityPens.Add (new Pen (scb, thickPenSize * TextXScale));
			}
		}

		private void FreezePens () {
			channel1LabelBrushPen.Freeze ();
			darkTurquoiseBrushPen.Freeze ();
			multiChannelBrushPen.Freeze ();
			channel1LabelLowOpacityBrushPen.Freeze ();
			darkTurquoiseLowOpacityBrushPen.Freeze ();
			foreach (Pen p in labelHapsiteColorsPens) {
				p.Freeze ();
			}
			foreach (Pen p in labelHapsiteColorsLowOpacityPens) {
				p.Freeze ();
			}
		}

		public void SetMapIdsRulerAndBedTextVisuals() {
			if (distinctRefMapIds == null) return;

			SetMapIdsVisual ();
			rulerTextVisual = GetRulerTextsVisual ();
			// Bed names are drawn only when a single reference map is selected.
			if (SelectedRefMapId != 0)
				bedTextVisual = GetBedNamesVisual ();
		} 

		private void SetMapIdsVisual() {
			mapIdsVisual = GetMapIdsVisual ();
		}

		public void SetLassoVisual(Point start, Point end) {
			// A click without a drag clears the lasso.
			if (start == end) {
				lassoVisual = null;
				return;
			}

			// A lasso is stored only when a reference is selected or just one reference exists, so
			// positions can be tied to one map.
			if (SelectedRefMapId > 0 || distinctRefMapIds.Count == 1) {
				lassoStart = start;
				lassoEnd = end;
				lassoVisual = GetLassoVisual ();
			}
		} 

		/// <summary>
		/// Draws reference and query maps.
		/// </summary>
		/// <returns> dc is used to create a DrawingVisual object. </returns>
		private DrawingVisual GetAllMapsVisual() {
			var qryIds = Xmap.MatchGroups.Select (m => m.QryMapId).Distinct ().ToList ();
			// Max throws on an empty sequence, so the length falls back to 0 when no query ids are
			// matched.
			var qryLength = qryIds.Count > 0 ? QryCMap.Maps.Where (q => qryIds.Contains (q.CMapId)).Max (m => m.Length) : 0;

			var refIds = Xmap.UnFilteredMatchGroups.Select (m => m.RefMapId).Distinct ().ToList ();
			var refLength = RefCMap.Maps.Where (r => refIds.Contains (r.CMapId)).Sum (c => c.Length);

			// The widest query gets 1.3 times its length so maps that stick out past the reference
			// still fit. For example, a 100 kb query beside an 80 kb reference total gives an
			// overall length of 130 kb.
			var overallLength = Math.Max (qryLength * 1.3, refLength);

			//chose 1.3 so the subset and superset maps are always on the canvas.
			PixelsPerBase = canvasWidthPxl / overallLength;

			DrawingVisual dw = new DrawingVisual ();
			using (DrawingContext dc = dw.RenderOpen()) {
				try { 
					DrawRefMaps (dc);
					if (qryIds.Count != 0) {
						if (AlignMatchgroupStart)
							DrawQryMapsStartLayout (dc);
						else if (AlignMatchgroupEnd)
							DrawQryMapsEndLayout (dc);
						else
							DrawQryMapsLayout (dc);
					}
					SetBedVMs ();
					DrawBackgroundRectangle (dc);
				} catch (Exception ex) {
					MessageBox.Show ("Fail to draw. Please check your xmap and cmap files.\r\n\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			return dw;
		}

		private DrawingVisual GetSingleBedModelVisual(MapViewModel mVM, BEDModel bModel) {
			DrawingVisual dw = new DrawingVisual ();
			using (DrawingContext dc = dw.RenderOpen()) {
				DrawSingleBedModel (dc, mVM, bModel);
			}
			return dw;
		}

		private DrawingVisual GetCoverageVisual () {			
			DrawingVisual dw = new DrawingVisual ();
			// With no reference ids the returned visual is empty and was never opened for drawing.
			if (distinctRefMapIds == null) return dw;

			using (DrawingContext dc = dw.RenderOpen()) {
				foreach (long rMapId in distinctRefMapIds) {
					var vm = AllMapViewModels.FirstOrDefault (v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == rMapId);
					DrawCoverage (dc, vm);
				}
			}
			return dw;
		}

		private DrawingVisual GetInnerMatchesVisual() {
			DrawingVisual dw = new DrawingVisual ();
			using (DrawingContext dc = dw.RenderOpen()) {
				MapViewModel singleRefVM;
				Map qryMap;
				int rowNumber = 0;
				RowLengths.Clear ();
				double newYShift;

				//minqyshift fudge factor so qry maps won't overlap
				double specialMinQYShift = qYShift;
				if (qYShift < minQYShift) {
					specialMinQYShift = minQYShift;
				}

				var debugPen = new Pen (System.Windows.Media.Brushes.Gray, thickPenSize * TextXScale / 3);
				debugPen.Freeze ();

				foreach (var refId in sameQryMatchGroupsByRefId.Keys) {
					singleRefVM = AllMapViewModels.FirstOrDefault (v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);

					foreach (long qryId in sameQryMatchGroupsByRefId [refId].Keys) {					
						qryMap = QryCMap.MapsDictionary [qryId];
						var sample = sameQryMatchGroupsByRefId [refId] [qryId].FirstOrDefault ();

						//in XmapEntry when orientation is -, qrystartpos is qrymaplength - qrystartpos
						double distFromRightOfQMapToQStart =  qryMap.Length - sample.MatchPositions.FirstOrDefault ().QryPosition;

						var distFromLeftOfRefAlignment = (sample.MatchPositions.FirstOrDefault ().RefPosition) * PixelsPerBase + singleRefVM.XDisplayPosition;
						// For "+" orientation the query's left edge sits QryPosition bases left of
						// the first matched reference position; for "-" it is measured from the
						// query's right end instead, since the query is drawn flipped.
						var initialXShift = sample.Orientation == "+" ? distFromLeftOfRefAlignment - sample.MatchPositions.FirstOrDefault ().QryPosition * PixelsPerBase : distFromLeftOfRefAlignment - distFromRightOfQMapToQStart * PixelsPerBase;						
						StickedOutQryLeftEdge = Math.Min (StickedOutQryLeftEdge, initialXShift);
						// Scaling the shift by HorizontalMapMargin happens after
						// StickedOutQryLeftEdge is recorded, so that edge keeps the unscaled
						// position.
						initialXShift = initialXShift * HorizontalMapMargin; //prevent overlaps by shifting to the right

						rowNumber = GetNextRow (rowNumber, initialXShift, qryMap);
	
						// Each row sits ctrToCtrQrySpacing below the first; row 0 starts at
						// qYShift, or minQYShift when qYShift is smaller. For example, with
						// qYShift 40, minQYShift 60 and spacing 20, row 2 lands at 100.
						newYShift = specialMinQYShift + rowNumber * ctrToCtrQrySpacing;

						DrawMatches (dc, qryMap, sameQryMatchGroupsByRefId [refId] [qryId], initialXShift, newYShift, debugPen);

						// Row search restarts at 0 for every query, so a later query may fill a
						// gap left in an earlier row.
						rowNumber = 0;
					}
				}
			}
			return dw;
		}
	

		// 24-09-2016 renderer is supposed to read & act on AllMapViewModels information
		protected void DrawQryMapsLayout(DrawingContext dc = null)
		{
			var yShift = qYShift;
			// yShift is clamped so query rows never start above minQYShift.
			if (qYShift < minQYShift) yShift = minQYShift;
			int nextRow = 0;
			RowLengths.Clear();
			Map qry;
			MatchGroup mg;
			Pair mp;
			double nextY;
			foreach (var refId in sameQryMatchGroupsByRefId.Keys)
			{
				// At this stage, reference map coordinates for Start or End positions of matched qry maps are unknown,
				// so is known the global supremum of qry maps coordinates, which we need to determine the coordinates for the starting point
				// Need to maintain correspondence between the (global)MatchGroup and its mapviewmodel(particular maps, on qry and ref canvases) coordinates for ttr.mouseover to work properly
				// Hence AllMapViewModels record param must contain reference cmap id as well

				MapViewModel refMapM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
				// Set start position coordinates of qry maps - The following case is most complex since HorizontalShift needs to be applied
				foreach (var qId in sameQryMatchGroupsByRefId[refId].Keys)
				{
					qry = QryCMap.MapsDictionary[qId];
					mg = sameQryMatchGroupsByRefId[refId][qId][0];
					// Element [0] is the first match group in reference order. Its first match
					// position anchors the query.
					if (mg == null) continue;
					mp = mg.MatchPositions.FirstOrDefault();

					// This is the pixel x of the anchoring match on the reference.
					double xpos = refMapM.XDisplayPosition + mp.RefPosition * PixelsPerBase;
					// Distance from qry end
					var unmatchedLength = qry.Length - mp.QryPosition;
					// The query start is found by stepping back from the anchor. On "+" strands
					// the step is the query offset of the match; on "-" strands it is the
					// remaining length, because the query is drawn mirrored. For example, an
					// anchor at 500 px, a query offset of 20,000 bp at 0.01 px/bp and a "+" strand
					// place the start at 300 px.
					var XRend = mg.Orientation == "+"
									? xpos - mp.QryPosition * PixelsPerBase
									: xpos - unmatchedLength * PixelsPerBase;
					// Used later to adjust canvas width
					StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, XRend);
					// Make qry maps closer to each other
					XRend *= HorizontalMapMargin;

					// tentative
					nextRow = GetNextRow(nextRow, XRend, qry);
					nextY = yShift + nextRow * ctrToCtrQrySpacing;
					DrawQryMapLayout(dc, qry.CMapId, XRend, nextY, mg.Orientation, nextRow);
					// Reset
					nextRow = 0;

				}
			}

			var maxQryMapWidth = RowLengths.Count > 0 ? RowLengths.Values.Max(l => l) : 0;
			var refs = Xmap.MatchGroups.Select(m => m.RefMapId).Distinct().ToList();
			var totalRefLength = RefCMap.Maps.Where(r => refs.Contains(r.CMapId)).Sum(c => c.Length);
			// Due to taking into account of reference length, ActualWidth will be greater than canvasWidth
			// However, when there is only one map at the top canvas, below formula is not enough, how?
			ActualWidth = Math.Max(ActualWidth, Math.Max(maxQryMapWidth, totalRefLength * PixelsPerBase + (refs.Count - 1) * RefLeftMargin));
			// StickedOutQryLeftEdge is usually zero or negative, so subtracting it widens the
			// canvas to fit queries hanging past the left edge.
			ActualWidth -= StickedOutQryLeftEdge;

			// RefLeftMargin is not a margin for guide purposes, but to view maps more clearly. since refs would collide without a shift
			ActualWidth += 2 * RefLeftMargin;

			// Height grows by one row spacing for each row beyond the first. It is added to the
			// existing ActualHeight rather than assigned.
			ActualHeight += yShift + (RowLengths.Count - 1) * ctrToCtrQrySpacing;

		}

		protected void DrawQryMapsStartLayout(DrawingContext dc = null)
		{
			var yShift = qYShift;
			var nextRow = 0;
			if (qYShift < minQYShift) yShift = minQYShift;
			RowLengths.Clear();
			// Collect those query- and reference maps which have a match, preserving order
			Dictionary<long, Pair> sStartsToDisplayForQrys = new Dictionary<long, Pair>();
			
		
			// Used to recompute verticalOrderedQryMaps
			verticallySortedQmaps = new Dictionary<long, IEnumerable<KeyValuePair<long, Pair>>>();
			foreach (var refId in sameQryMatchGroupsByRefId.Keys)
			{
				// At this stage, reference map coordinates for Start or End positions of matched qry maps are unknown
				// Also the global supremum of qry maps coordinates, which we need to determine the coordinates for the starting point
				// Need to maintain correspondence between the (global)MatchGroup and its mapviewmodel(particular maps, on qry and ref canvases) coordinates for ttr.mouseover to work properly
				// Hence AllMapViewModels record param must contain reference cmap id as well

				MapViewModel refMapVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
				// Set start position coordinates of qry maps - The following case is most complex since HorizontalShift needs to be applied
				foreach (var qId in sameQryMatchGroupsByRefId[refId].Keys)
				{
					var qry = QryCMap.MapsDictionary[qId];
					var mg = sameQryMatchGroupsByRefId[refId][qId][0];
					if (mg != null)
					{
						var mp = mg.MatchPositions.FirstOrDefault();
						var unmatchedLength = qry.Length - mp.QryPosition;
						var xpos = refMapVM.XDisplayPosition + mp.RefPosition * PixelsPerBase;
						var XRend = mg.Orientation == "+"
										? xpos - mp.QryPosition * PixelsPerBase
										: xpos - unmatchedLength * PixelsPerBase;
						StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, XRend);

						XRend *= HorizontalMapMargin;

						if (!sStartsToDisplayForQrys.ContainsKey(qry.CMapId))
						{
							// In this layout a Pair holds the query start x in QryPosition and the
							// allele in RefPosition.
							sStartsToDisplayForQrys.Add(qry.CMapId, new Pair(XRend, mg.Allele));
						}

					}
				}
				
				// To get qry maps sorted(qrystartpos)	
				if (GroupByGenotype)
				{
					// When grouping by genotype with a hapsite chosen, only queries whose allele
					// equals Hapsite are kept, ordered by start x. Without a hapsite, the genotype
					// group order is used.
					verticallySortedQmaps.Add(refId, Hapsite != 0
						? sStartsToDisplayForQrys.Where(m => m.Value.RefPosition == Hapsite).OrderBy(m => m.Value.QryPosition).Select(
							m => m)
						: orderedGenotypeGroups(sStartsToDisplayForQrys) );
				}
				else
				{
					// Each reference's list is a deferred query over the shared dictionary. It is
					// evaluated in the loop below and sees the entries added so far.
					verticallySortedQmaps.Add(refId, sStartsToDisplayForQrys.OrderBy(m => m.Value.QryPosition).Select(m => m));
				}
		

				foreach (var entry in verticallySortedQmaps[refId])
				{
					var qry = QryCMap.MapsDictionary[entry.Key];
					var mg = sameQryMatchGroupsByRefId[refId][entry.Key][0];
					nextRow = GetNextRow(nextRow, entry.Value.QryPosition, qry);
					// The stored allele is passed on as a short. It is not used for x or y.
					DrawQryMapLayout(dc, qry.CMapId, entry.Value.QryPosition, yShift + nextRow * ctrToCtrQrySpacing, mg.Orientation, nextRow, (short)entry.Value.RefPosition);
				}
			}
			
			var maxQryMapWidth = RowLengths.Count > 0 ? RowLengths.Values.Max(l => l) : 0;
			var refs = Xmap.MatchGroups.Select(m => m.RefMapId).Distinct().ToList();
			var totalRefLength = RefCMap.Maps.Where(r => refs.Contains(r.CMapId)).Sum(c => c.Length);

			// Due to taking into account of reference length, ActualWidth will be greater than canvasWidth
			ActualWidth = Math.Max(ActualWidth, Math.Max(maxQryMapWidth, totalRefLength * PixelsPerBase + (refs.Count - 1) * RefLeftMargin));
			ActualWidth -= StickedOutQryLeftEdge;

			// RefLeftMargin is not a margin for guide purposes, but to view maps more clearly. since refs would collide without a shift
			ActualWidth += 2 * RefLeftMargin;
			// Unlike the other layouts, height here follows the last row reached, not the number
			// of rows.
			ActualHeight += yShift + (nextRow - 1) * ctrToCtrQrySpacing;
		}

		protected void DrawQryMapsEndLayout(DrawingContext dc = null)
		{
			var yShift = qYShift;
			var nextRow = 0;
			if (qYShift < minQYShift) yShift = minQYShift;
			RowLengths.Clear();
			Dictionary<long, Pair> sStartsToDisplayForQrys = new Dictionary<long, Pair>();

			// Used to recompute verticalOrderedQryMaps
			verticallySortedQmaps = new Dictionary<long, IEnumerable<KeyValuePair<long, Pair>>>();
			foreach (var refId in sameQryMatchGroupsByRefId.Keys)
			{
				// At this stage, reference map coordinates for Start or End positions of matched qry maps are unknown
				// Also the global supremum of qry maps coordinates, which we need to determine the coordinates for the starting point
				// Need to maintain correspondence between the (global)MatchGroup and its mapviewmodel(particular maps, on qry and ref canvases) coordinates for ttr.mouseover to work properly
				// Hence AllMapViewModels record param must contain reference cmap id as well

				MapViewModel refMapVM = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
				// Set start position coordinates of qry maps - The following case is most complex since HorizontalShift needs to be applied
				foreach (var qId in sameQryMatchGroupsByRefId[refId].Keys)
				{
					var qry = QryCMap.MapsDictionary[qId];
					var stMg = sameQryMatchGroupsByRefId[refId][qId][0];
					// The last match group gives the right end of the query, and the first gives
					// the left end.
					var endMg = sameQryMatchGroupsByRefId[refId][qId].LastOrDefault();
					if (stMg != null)
					{
						var stMp = stMg.MatchPositions.FirstOrDefault();
						var unmatchedLength = qry.Length - stMp.QryPosition;
						var xpos = refMapVM.XDisplayPosition + stMp.RefPosition * PixelsPerBase;
						var XRend = stMg.Orientation == "+"
										? xpos - stMp.QryPosition * PixelsPerBase
										: xpos - unmatchedLength * PixelsPerBase;
						StickedOutQryLeftEdge = Math.Min(StickedOutQryLeftEdge, XRend);

						XRend *= HorizontalMapMargin;


						// The end x is found by stepping forward from the last match. The step is
						// the unmatched tail on "+" strands and the query offset on "-" strands.
						var qEp = endMg.MatchPositions.LastOrDefault();
						unmatchedLength = qry.Length - qEp.QryPosition;
						var xEpos = refMapVM.XDisplayPosition + qEp.RefPosition * PixelsPerBase;
						var XRendEnd = endMg.Orientation == "+"
										? xEpos + unmatchedLength * PixelsPerBase
										: xEpos + qEp.QryPosition * PixelsPerBase;

						// MaxQmapXShift records the rightmost scaled start among queries.
						MaxQmapXShift = Math.Max(MaxQmapXShift, XRend);
						XRendEnd *= HorizontalMapMargin;

						if (!sStartsToDisplayForQrys.ContainsKey(qry.CMapId))
						{
							// In this layout a Pair holds the start x in QryPosition and the end x
							// in RefPosition.
							sStartsToDisplayForQrys.Add(qry.CMapId, new Pair(XRend, XRendEnd));
						}

					}

				}


				// Queries are stacked by end x. Row packing below also uses the end x, but
				// placement uses the start x.
				verticallySortedQmaps.Add(refId, sStartsToDisplayForQrys.OrderBy(m => m.Value.RefPosition).Select(m => m));


				foreach (var entry in verticallySortedQmaps[refId])
				{
					var qry = QryCMap.MapsDictionary[entry.Key];
					var mg = sameQryMatchGroupsByRefId[refId][entry.Key][0];
					nextRow = GetNextRow(nextRow, entry.Value.RefPosition, qry);
					DrawQryMapLayout(dc, qry.CMapId, entry.Value.QryPosition, yShift + nextRow * ctrToCtrQrySpacing, mg.Orientation, nextRow);
				}
			}

			var maxQryMapWidth = RowLengths.Count > 0 ? RowLengths.Values.Max(l => l) : 0;
			var refs = Xmap.MatchGroups.Select(m => m.RefMapId).Distinct().ToList();
			var totalRefLength = RefCMap.Maps.Where(r => refs.Contains(r.CMapId)).Sum(c => c.Length);

			// Due to taking into account of reference length, ActualWidth will be greater than canvasWidth
			ActualWidth = Math.Max(ActualWidth, Math.Max(maxQryMapWidth, totalRefLength * PixelsPerBase + (refs.Count - 1) * RefLeftMargin));
			ActualWidth -= StickedOutQryLeftEdge;

			// RefLeftMargin is not a margin for guide purposes, but to view maps more clearly. since refs would collide without a shift
			ActualWidth += 2 * RefLeftMargin;
			ActualHeight += yShift + (RowLengths.Count - 1) * ctrToCtrQrySpacing;
		}
	
		// 26-09-2016 Same as GetQryMapVM method in GLMap, except the scaling factor 'mv.Map.Length * PixelsPerBase'
		// 10-03-2016 'orientation', 'xShift' & 'yShift' set here
		/// <summary>
		/// Set query position and specs (length, orientation etc) globally - Doesn't set position for rendering
		/// </summary>
		/// <param name="dc">where the query's body is drawn; null for the layout alone</param>
		/// <param name="qryCMapId"></param>
		/// <param name="xShift">represents drawn along x-axis, ie regular distance from left hand edge</param>
		/// <param name="yShift">represents drawn along y-axis, ie regular distance from top edge</param>
		/// <param name="orientation"></param>
		/// <param name="row"></param>
		/// <param name="allele"></param>
		private void DrawQryMapLayout(DrawingContext dc, long qryCMapId, double xShift, double yShift, string orientation, int row, short allele = 1)
		{
			var qry = QryCMap.MapsDictionary[qryCMapId];
			// The current length is copied into ImmutableLength each time a query view model is
			// prepared.
			qry.ImmutableLength = qry.Length;
			var v = new MapViewModel(qry) { QryRefType = QueryReferenceType.Query, Orientation = orientation, XDisplayPosition = xShift, YDisplayPosition = yShift, Row = row, XScaleFactor = PixelsPerBase};
			// Only the first view model per query id is kept, so a later call with a new position
			// is ignored while the earlier one exists.
			if (!AllMapViewModels.Exists(vM => vM.QryRefType == QueryReferenceType.Query && vM.Map.CMapId == qryCMapId))
				AllMapViewModels.Add(v);
			// The layout alone is wanted where no drawing context is given.
			if (dc != null)
				DrawMapBody(dc, v, allele);
		}

		/// <summary>
		/// Orders the query start positions by allele, then by start x.
		/// </summary>
		private static IEnumerable<KeyValuePair<long, Pair>> orderedGenotypeGroups(Dictionary<long, Pair> startsAndAlleles)
		{
			return startsAndAlleles.OrderBy(m => m.Value.RefPosition).ThenBy(m => m.Value.QryPosition);
		}
	}
}
