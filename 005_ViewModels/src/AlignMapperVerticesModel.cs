using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModels;
using System.IO;
using System.Collections.Concurrent;
using Models;

namespace ViewModels
{
	public class AlignMapperVerticesModel : AlignMapperViewModel
	{
		object _lock = new object();
	
		public bool SortConfidence;
		public double ActualCanvasLeftEdgePxl;
		public List<Tuple<float, float>> LabelVertices { get; set; }

		public void InitHelperCollections1(bool sortConfidence, bool testMode)
		{
			// Both QryMap (GL), QryMapVM and GL.Query need to be instantiated before this method is invoked
			
			ClearVMCollections();
			matches = FindHitPairs(QryCMap, RefCMap);
			initIndexedCollections1(sortConfidence, testMode);
		}

		// 22-09-2016 Slower way of doing things
		private void initIndexedCollections1(bool sortConfidence, bool testMode)
		{
			// matchPositions: Used in SetBackground method to expand the rectangle around matched qry-ref pairs
			matchPositions = new List<Pair>();
			// Match positions from every match group are pooled into one flat list, in group
			// order.
			foreach (var item in Xmap.MatchGroups)
			{
				matchPositions.AddRange(item.MatchPositions.ToList());
			}
			distinctRefMapIds = Xmap.MatchGroups.Select(mg => mg.RefMapId).Distinct().OrderBy(i => i).ToList();
			
			// When filtering leaves no match groups, reference ids come from the unfiltered set so
			// a reference can still be laid out. This fallback list is not sorted.
			if (distinctRefMapIds.Count == 0)
			{
				distinctRefMapIds = Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Distinct().ToList();
			}

			distinctQryMapIds = Xmap.MatchGroups.Select(mg => mg.QryMapId).Distinct().OrderBy(id => id).ToList();

			// Find all the sets of matchgroups belonging to the same qryMapId ordered by refstartpos and store them in dictionary
			sameQryMatchGroups = testMode ? GetSortedSameQryMatchgroups(distinctQryMapIds) : SortedSameQryMatchgroups(distinctQryMapIds);
			
			// Query entries are rebuilt in order of the reference start of their first match
			// group. Later loops enumerate these keys, and element [0] is treated as the leftmost
			// group.
			sameQryMatchGroups = sameQryMatchGroups.OrderBy(entry => entry.Value[0]
				.RefStartPos).ToDictionary(pair => pair.Key, pair => pair.Value);
			// Only one label treatment is applied. StretchMatches takes priority over
			// StretchMatchgroup, and highlighting is the fallback.
			if (StretchMatches)
			{
				StretchLabels(sameQryMatchGroups);	
			}
			else if (StretchMatchgroup)
			{
				StretchMatchgroups(sameQryMatchGroups);
			}
			else
			{
				HighlightUnmatchedLabels(sameQryMatchGroups);	
			}
			

			// Need two matchgroups now since reference maps could be merged
			// 14-11-2016 To keep the ref maps in order
			

			sameQryMatchGroupsByRefId = new Dictionary<long, Dictionary<long, List<MatchGroup>>>();
			// Find an index for each such that refId is key and all the qryId and matchgroups pointing to it are value
			foreach (var refId in distinctRefMapIds)
			{
				// The query ids matched against one reference are collected per reference. A query
				// matching several references appears under each of them.
				var qIds = Xmap.MatchGroups.Where(mg => mg.RefMapId == refId).Select(mg => mg.QryMapId).Distinct()
					.OrderBy(id => id).ToList();
				Dictionary<long, List<MatchGroup>> sameQryMatchGroupsByRef = testMode
					? GetSortedSameQrySameRefMatchgroups(qIds, refId)
					: SortedSameQrySameRefMatchgroups(qIds, refId);

				// The sort key is the first match group of each query: highest confidence first,
				// or else leftmost reference start first.
				sameQryMatchGroupsByRef = sortConfidence ?
						sameQryMatchGroupsByRef.OrderByDescending(entry => entry.Value[0].Confidence).ToDictionary(pair => pair.Key, pair => pair.Value)
						: sameQryMatchGroupsByRef.OrderBy(entry => entry.Value[0].RefStartPos).ToDictionary(pair => pair.Key, pair => pair.Value);
				sameQryMatchGroupsByRefId.Add(refId, sameQryMatchGroupsByRef);
			}
		}
		
		public void SetBackgroundVisual()
		{
			SetAllMapsVisual();
		}
		public void SetAllMapsVisual()
		{
			GetAllMapsVisualLayout();
		}

		// 24-09-2016 Compute layout (the 2 step visual calculation result) for both rendering and ToolTip hit testing
		public void GetAllMapsVisualLayout() // (side effects: yShift, ActualHeight, ActualWidth, PixelsPerBase)
		{
			// This stays 0 when there are no match groups, so the scale then depends on reference
			// length alone.
			double maxQLength = 0;
			List<long> distinctQryIds = Xmap.MatchGroups.Select(m => m.QryMapId).Distinct().ToList();
			if (distinctQryIds.Count > 0)
			{
				maxQLength = QryCMap.Maps.Where(q => distinctQryIds.Contains(q.CMapId)).Max(m => m.Length);
			}
			List<long> refs = Xmap.UnFilteredMatchGroups.Select(m => m.RefMapId).Distinct().ToList();
			double totalRefLength = RefCMap.Maps.Where(r => refs.Contains(r.CMapId)).Sum(c => c.Length);
			// Query length gets 30% headroom so a query overhanging the reference still fits. For
			// example, a 1000 px canvas, a 500,000 bp query and 400,000 bp of references give
			// max(650,000, 400,000) = 650,000, so about 0.00154 px per base.
			double maxTotalLength = Math.Max(maxQLength * 1.3, totalRefLength);
			// A zero maxTotalLength here gives an infinite scale.
			PixelsPerBase = canvasWidthPxl / maxTotalLength;
			try
			{
				// No change to caclulate subsequent positions
				DrawRefMapLayout();
				// Query layouts are skipped when nothing matched, which leaves only the reference
				// and the background.
				if (distinctQryIds.Count != 0)
				{
					// Choose qry mapping approach
					if (AlignMatchgroupStart)
					{
						DrawQryMapsStartLayout();
					}
					else if (AlignMatchgroupEnd)
					{
						DrawQryMapsEndLayout();
					}
					else
						DrawQryMapsLayout();
				}
				// Execute only after sticked out left edge have been computed
				DrawBackgroundRectangleLayout();
			}
			catch (Exception ex)
			{
				// There might have been an exception raised in case of 'temp-' files causing a mismatch on 'sameQryMatchGroups.Count'
			}

		}

		/// <summary>
		/// Compute background rect length to make it cover over all qry and ref maps, also matched rect str-end pairs are covered over
		/// </summary>
		private void DrawBackgroundRectangleLayout()
		{
			// This must run after the query layouts, because they lower StickedOutQryLeftEdge to
			// the leftmost query start.
			BackgroundRectangleLeftEdge = StickedOutQryLeftEdge;
			RefEndCoord = SetRefEndCoord();
			var selectedRefMap = SelectedRefMapId == 0 ? null : RefCMap.MapsDictionary[SelectedRefMapId];
			if (selectedRefMap == null)
			{
				return;
			}
			// ActualWidth is recomputed only when there are no match groups: the reference length
			// in pixels plus a margin on both sides. Otherwise the width from the query layout is
			// kept.
			var actualWidth = Xmap.MatchGroups.Count == 0
				? SelectedRefMapId == 0 ? RefCMap.Maps.Sum(m => m.Length)*PixelsPerBase + 2*RefLeftMargin: selectedRefMap.Length * PixelsPerBase + 2 * RefLeftMargin
				: ActualWidth;
			// Set back-ground rectangle scroll position to be inferred by drawQueryMaps method
			ActualCanvasLeftEdgePxl = BackgroundRectangleLeftEdge - RefLeftMargin;
			ActualWidth = actualWidth;
		}
        
		/// <summary>
		/// Set ref map position and orientation - Only ref maps which are subject to comparison is displayed
		/// </summary>
		public void DrawRefMapLayout()
		{
			// Specific ref maps are being drawn
			Map refMap = null;
			refMap = RefCMap.Maps.FirstOrDefault(c => c.CMapId == SelectedRefMapId);
			if (refMap == null) return;
			int xShift = 0;
			var yShift = rYShift;

			// Create a new VM, to be added to collection 'AllMapViewModels' later, which will be used by both the renderer and ToolTip
			var v = new MapViewModel(refMap) { QryRefType = QueryReferenceType.Reference, Orientation = "+", XDisplayPosition = xShift, YDisplayPosition = yShift, XScaleFactor = PixelsPerBase };
			// The Exists check stops repeated layout passes from adding a second view model for
			// the same reference.
			if (!AllMapViewModels.Exists(mvm => mvm.QryRefType == QueryReferenceType.Reference && mvm.Map.CMapId == refMap.CMapId))
				AllMapViewModels.Add(v);
		}


		/// <summary>
		/// Draws to the screen
		/// </summary>
		/// <param name="mVM"></param>
		/// <param name="channel"></param>
		/// <returns></returns>
		public List<Tuple<float, float>> DrawLabels(MapViewModel mVM, int channel = 1)
		{
			List<Tuple<float, float>> vertices = new List<Tuple<float, float>>();

			// local coords, no zooming yet
			double xpos;

			// Draw labels separately as a detail level of ref maps
			var xShift = mVM.XDisplayPosition;
			// Reference labels always sit at rYShift, whatever the stored y.
			var yShift = mVM.QryRefType == QueryReferenceType.Query ? mVM.YDisplayPosition : rYShift;
			double qHeight = 1 * 0.8;
			// Reference ticks are 80% of half the map height. Query ticks use half the query
			// height.
			double length = mVM.QryRefType == QueryReferenceType.Reference ? RefMapHeight / 2 * qHeight : QryMapHeight / 2;
			List<Label> allQLabels = mVM.QryRefType == QueryReferenceType.Reference ? mVM.Map.ImmutableLabels : mVM.Map.MutableLabels;
			// The label list is copied, so the filtering below leaves the map's own list
			// untouched.
			var qLabels = allQLabels.ToList();
			// Set Level2 labels based on chosen Hapsite
			if (mVM.QryRefType == QueryReferenceType.Reference)
			{
				// With a hapsite chosen, reference labels on that site are kept along with those
				// marked 3, which appear shared by both sites.
				qLabels = Hapsite == 0 ? qLabels : qLabels.Where(l => l.HapSite == Hapsite || l.HapSite == 3).ToList();
			}

            var channels = qLabels.Where(l => l.Channel == channel);

            // Each label becomes a vertical line of two vertices, top then bottom. Query lines
            // reach 3×length above the centre and length below, so they stand taller than the map
            // body.
            if (mVM.QryRefType == QueryReferenceType.Query)
				{
                    var qryPeaks = channels.Where(l => l.MatchType == "N");
					if (qryPeaks.Count() > 0)
					{
						foreach (var label in qryPeaks)
						{
							// On "-" strands positions are mirrored: a label at 1,000 bp on a
							// 10,000 bp map is drawn 9,000 bp from the start.
							xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
							vertices.Add(Tuple.Create(
								(float)xpos, 
								(float)(yShift - 3 * length)));
							vertices.Add(Tuple.Create(
							(float)xpos, 
							(float)(yShift + length)));
						}
					}
					var qryNicks = channels.Where(l => l.MatchType != "N");
					if (qryNicks.Count() > 0)
					{
						foreach (var label in qryNicks)
						{
							xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
							vertices.Add(Tuple.Create(
							(float)xpos, 
							(float)(yShift - 3 * length)));
							vertices.Add(Tuple.Create(
							(float)xpos, 
							(float)(yShift + length)));
						}
					}
				}
				else
				{
                    // Reference labels are emitted grouped as site 1, then site 2, then common (3
                    // or 0). Labels with other HapSite values are not drawn.
                    var uniqueVtxsSite1ch1 = channels.Where(l => l.HapSite == 1);

					if (uniqueVtxsSite1ch1.Count() > 0)
					{
						foreach (var label in uniqueVtxsSite1ch1)
						{
							xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
							vertices.Add(Tuple.Create((float)xpos, (float)(yShift - length)));
							vertices.Add(Tuple.Create((float)xpos, (float)(yShift + length)));
						}
					}

					var uniqueVtxsSite2ch1 = channels.Where(l => l.HapSite == 2);

					if (uniqueVtxsSite2ch1.Count() > 0)
					{
						foreach (var label in uniqueVtxsSite2ch1)
						{
							xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
							vertices.Add(Tuple.Create((float)xpos, (float)(yShift - length)));
							vertices.Add(Tuple.Create((float)xpos, (float)(yShift + length)));
						}
					}

					var common = channels.Where(l => l.HapSite == 3 || l.HapSite == 0);

					if (common.Count() > 0)
					{

						foreach (var label in common)
						{
							xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
							vertices.Add(Tuple.Create((float)xpos, (float)(yShift - length)));
							vertices.Add(Tuple.Create((float)xpos, (float)(yShift + length)));
						}
					}
				}
            
            return vertices;
		}

        public void SetLabelsVertices()
        {
            LabelVertices = new List<Tuple<float, float>>();
            // Channels are numbered from 1 to NumChannels inclusive. The vertices of all channels
            // are concatenated.
            for (int i = 1; i <= NumChannels; i++)
            {
                LabelVertices.AddRange(GetLabelsVertices(i));
            }
        }

		public List<Tuple<float, float>> GetLabelsVertices(int channel = 1)
		{
			List<Tuple<float, float>> vertices = new List<Tuple<float, float>>();
			foreach (var qMapId in distinctQryMapIds)
			{
				// This relies on every distinct query already having a query view model. A missing
				// one yields null.
				var qMvm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == qMapId);
				vertices.AddRange(DrawLabels(qMvm, channel));
			}
			return vertices;
		}

		public void SetGLViewModel2(GLMap qry, bool testMode)
		{
			// Set Reference glmaps for each matched qry map

			// we have AllMapViewModels & columnValues
			var refVm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == SelectedRefMapId);
			if (refVm == null) return;
			// The reference takes row 1. Query molecules use their layout row plus 1, so reference
			// and queries do not share row numbers.
			GLMolecule selectedRefGLMolecule = new GLMolecule { Id = (int)SelectedRefMapId, Orientation = refVm.Orientation == "+" ? Orientation.Forward : Orientation.Reverse, Row = 1 };
			selectedRefGLMolecule.LengthInBases = (float)refVm.Map.Length;

			// Width is in normalized units, where the full canvas spans 2 (from -1 to 1). For
			// example, 50,000 bp at 0.01 px/bp on a 1000 px canvas gives 2 × 500/1000 = 1.0. The
			// divisor is ActualWidth, as in normalized().
			var width = 2f * (float)(refVm.Map.Length * PixelsPerBase / ActualWidth);

			selectedRefGLMolecule.NormalizedStartPosition = normalized((float)refVm.XDisplayPosition);
			selectedRefGLMolecule.NormalizedEndPosition = selectedRefGLMolecule.NormalizedStartPosition + width;

			List<double> lvtxs = new List<double>();
			List<double> labelVertices  = normalized(drawLabels1(refVm));
			foreach (double i in labelVertices)
			{
				double pos = i;
				// Values within 0.0001 of zero are snapped to exactly 0.
				lvtxs.Add(Math.Abs(pos) < 0.0001 ? 0 : pos);
			}
			// Reference labels all get colour channel 0, from the default values of the new array.
			selectedRefGLMolecule.GlLabels = new GLLabels { NormalizedPositions = lvtxs.ToArray(), ColorChannel = new int[lvtxs.Count] };


            List<GLMolecule> molecules = new List<GLMolecule>();
            // selectedRefGLMolecule will always be in the first index
            molecules.Add(selectedRefGLMolecule);

            // Test mode adds molecules in id order for repeatable output. The parallel path adds
            // them in completion order, so only index 0 has a fixed position.
            if (testMode)
            {
                foreach (var qMapId in distinctQryMapIds)
                {
                    molecules.Add(setMolecule2(qMapId));
                }
            }
            else
            {
                Parallel.ForEach(distinctQryMapIds, (id) =>
                {
                    GLMolecule m = setMolecule2(id);
                    // List<T> is not thread-safe, so parallel adds are serialized through _lock.
                    lock (_lock)
                    {
                        molecules.Add(m);
                    }
                });
            }

            if (qry == null) return;
			qry.GLMolecules = molecules;

			// Group matchgroups by RefMap

			List<GLMatchGroup> matchGroups = new List<GLMatchGroup>();
			if (sameQryMatchGroupsByRefId.ContainsKey(SelectedRefMapId))
			{
				if (sameQryMatchGroupsByRefId[SelectedRefMapId].Count > 0)
				{
					foreach (var groupId in sameQryMatchGroupsByRefId[SelectedRefMapId].Keys)
					{
						foreach (var mgr in sameQryMatchGroupsByRefId[SelectedRefMapId][groupId])
						{
							// Every group starts at the GL map passed in as qry and ends at the
							// query id.
							var mg = new GLMatchGroup { StartMapGlobalId = qry.GlobalId, EndMapGlobalId = (int)mgr.QryMapId, Orientation = mgr.Orientation == "+" ? Orientation.Forward : Orientation.Reverse};
							var apairs = new GLMatchPairs();
							List<int> starts = new List<int>();
							List<int> ends = new List<int>();
							foreach (var match in mgr.Matches)
							{
								// Label ids are converted to zero-based indices into each
								// molecule's label array.
								starts.Add((int)match.RefLabelId - 1);
								ends.Add((int)match.QryLabelId - 1);
							}
							apairs.Starts = starts.ToArray();
							apairs.Ends = ends.ToArray();
							mg.GLMatchPairs = apairs;
							mg.Confidence = mgr.Confidence;
							matchGroups.Add(mg);
						}
					}
				}
			}
			
			qry.Level2MatchGroups = matchGroups.ToArray();



		}

		private List<double> drawLabels1(MapViewModel mVM, int channel = 1)
		{
			// Draws to the screen
			List<double> vertices = new List<double>();

			// local coords, no zooming yet
			double xpos;

			// Draw labels separately as a detail level of ref maps
			var xShift = mVM.XDisplayPosition;
			List<Label> allQLabels = mVM.QryRefType == QueryReferenceType.Reference ? mVM.Map.ImmutableLabels : mVM.Map.MutableLabels;
			var qLabels = allQLabels.ToList();

			foreach (var label in qLabels)
			{
				xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
				// Positions are rounded to float precision before being stored as double.
				vertices.Add((float)xpos);
			}
			return vertices;
		}

		private GLMolecule setMolecule2(long qMapId)
		{
			var qVm = AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Query && v.Map.CMapId == qMapId);
			GLMolecule molecule = new GLMolecule { Id = (int)qMapId, Row = qVm.Row + 1, Orientation = qVm.Orientation == "+" ? Orientation.Forward : Orientation.Reverse, NormalizedStartPosition = normalized((float)qVm.XDisplayPosition) };
			molecule.LengthInBases = (float)qVm.Map.Length;

			// Set vertices

			var width = 2f * (float)(qVm.Map.Length * PixelsPerBase / ActualWidth);

			// This repeats the start set in the initializer. The end is then start plus normalized
			// width.
			molecule.NormalizedStartPosition = normalized((float)qVm.XDisplayPosition);
			molecule.NormalizedEndPosition = molecule.NormalizedStartPosition + width;


            var vtxs = drawLabels2(qVm);

            // Positions and colour channels are taken from the same list, so index i of one
            // matches index i of the other.
            var normalizedVerts = normalized(vtxs.Select(l => l.Item2).ToList());
            var colorChannels = vtxs.Select(l => l.Item1);

            molecule.GlLabels = new GLLabels() { NormalizedPositions = normalizedVerts.ToArray(), ColorChannel = colorChannels.ToArray() };
			
            return molecule;
		}

		private List<Tuple<int, double>> drawLabels2SingleChannel(MapViewModel mVM, int channel = 1)
		{
			// Draws to the screen
			List<Tuple<int, double>> vertices = new List<Tuple<int, double>>();

			// local coords, no zooming yet
			double xpos;

			// Draw labels separately as a detail level of ref maps
			var xShift = mVM.XDisplayPosition;
			List<Label> allQLabels = mVM.QryRefType == QueryReferenceType.Reference ? mVM.Map.ImmutableLabels : mVM.Map.MutableLabels;
			var qLabels = allQLabels.ToList();
			// Set Level2 labels based on chosen Hapsite
			if (mVM.QryRefType == QueryReferenceType.Reference)
			{
				qLabels = Hapsite == 0 ? qLabels : qLabels.Where(l => l.HapSite == Hapsite || l.HapSite == 3).ToList();
			}

			var labels = qLabels.Where(l => l.Channel == channel);

			// Only query labels produce output. A reference view model returns an empty list.
			if (mVM.QryRefType == QueryReferenceType.Query)
			{
				var qryPeaks = labels.Where(l => l.MatchType == "N");
				if (qryPeaks.Count() > 0)
				{
					foreach (var label in qryPeaks)
					{
						xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
						// Labels with MatchType "N" get colour channel 0. All others keep their
						// own channel.
						vertices.Add(Tuple.Create(0, xpos));
					}
				}
				var qryNicks = labels.Where(l => l.MatchType != "N");
				if (qryNicks.Count() > 0)
				{
					foreach (var label in qryNicks)
					{
						xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
						vertices.Add(Tuple.Create(label.Channel, xpos));
					}
				}
			}
		
			return vertices;
		}

		private List<Tuple<int,double>> drawLabels2(MapViewModel mVM)
		{
			// Draws to the screen
			List<Tuple<int, double>> vertices = new List<Tuple<int, double>>();

			// local coords, no zooming yet
			double xpos;

			// Draw labels separately as a detail level of ref maps
			var xShift = mVM.XDisplayPosition;
			List<Label> allQLabels = mVM.QryRefType == QueryReferenceType.Reference ? mVM.Map.ImmutableLabels : mVM.Map.MutableLabels;
			var qLabels = allQLabels.ToList();
			// Unlike the single-channel version, labels of every channel are included here, with
			// no hapsite filter.
			List<Label> labels = qLabels;

			if (mVM.QryRefType == QueryReferenceType.Query)
			{
				// One pass in list order, so vertex k is label id k + 1, as the level-2 match
				// pairs index it; "N" labels get colour channel 0.
				foreach (var label in labels)
				{
					xpos = mVM.Orientation == "+" ? xShift + label.RelPosition * PixelsPerBase : xShift + (mVM.Map.Length - label.RelPosition) * PixelsPerBase;
					vertices.Add(Tuple.Create(label.MatchType == "N" ? 0 : label.Channel, xpos));
				}
			}

			return vertices;
		}

		private List<double> normalized(List<double> vertices)
		{
			// Vertex locations must be normalized wrt canvas size for rendering
			List<double> vtxs = new List<double>();
			double v;
			foreach (double vt in vertices)
			{
				v = vt;
				// Use 'ActualCanvasLeftEdgePxl' instead of 'BackgroundRectangleLeftEdge'
				vtxs.Add(2f * (v - ActualCanvasLeftEdgePxl) / ActualWidth - 1);
			}
			return vtxs;
		}

		private double normalized(double vertexPxl)
		{
			// Vertex locations are normalized wrt canvas size for rendering
			return 2f * (vertexPxl - ActualCanvasLeftEdgePxl) / ActualWidth - 1;
		}
	}
}
