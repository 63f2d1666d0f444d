/*
 * Builds WPF DrawingVisual layers for the map alignment view. It draws query maps anchored to more
 * than one reference map, their match edges and the links between their copies, plus the lasso
 * selection with its label and distance readouts. The two duplicate-map builders share one
 * placement routine. For each reference id and each multi-anchor query under it, they take an x
 * start from the first match position and its orientation, pick a row with GetNextRow, and pass
 * the result to a drawing helper. The lasso builders read the lassoStart and lassoEnd fields and
 * may swap them in place. GetLabelLassoVisual also records StartLassoRefPosition and
 * EndLassoRefPosition.
 */
using Microsoft.Win32;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using NetJSON;
using System.Windows.Documents;
using System.Windows.Controls;
using Utility;

namespace ViewModels
{
	public partial class XmapperViewModel
	{
		/// <summary>
		/// Draws the bodies of multi-anchor query maps, one pass per reference id. Each query sits
		/// where its first matched label lines up with the reference label it matches.
		/// </summary>
		private DrawingVisual GetInnerMatchesDuplicateQryMapsVisual()
		{
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				// Clears RowLengths so that GetNextRow packs rows from scratch for this visual
				// instead of reusing the packing from an earlier one.
				RowLengths.Clear();
				int rowId = 0;
				double dupQStartPos;
				double yPos = qYShift;
				// If the query track would overlap the reference track, the first row is placed
				// 1.5 map heights below the reference. Example: rYShift 100, MapHeight 20 and
				// qYShift 110 give yPos 130.
				if (qYShift < rYShift + this.MapHeight) { yPos = rYShift + 3 * this.MapHeight / 2; }
				MapViewModel refmvm;
				// The gap between the reference and the first row is reused as the row spacing, so
				// row n sits at yPos + n * yStep. With the numbers above, yStep is 30 and row 2 is
				// at 190.
				double yStep = yPos - rYShift;
				double dupYPos;
				Map q;
				// Uses distinctRefMapIds when it has entries; otherwise every reference id that
				// has match groups is used.
				var refIds = this.distinctRefMapIds == null || distinctRefMapIds.Count == 0
					? this.sameQryMatchGroupsByRefId.Keys.ToList()
					: this.distinctRefMapIds;
				MatchGroup firstMg = null;
				foreach (var refId in refIds)
				{
					// The reference view model supplies the XDisplayPosition that converts
					// reference base positions to screen x.
					refmvm = this.AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
					foreach (long sortedQMapId in this.sameQryMatchGroupsByRefId[refId].Keys)
					{
						q = QryCMap.Maps.FirstOrDefault(c => c.CMapId == sortedQMapId);
						// Only queries listed in MultiAnchorsQryIds are drawn here.
						if (MultiAnchorsQryIds.Contains(q.CMapId))
						{
							// The first match group and its first match position anchor the whole
							// query, so the order of the groups decides the placement.
							firstMg = this.sameQryMatchGroupsByRefId[refId][sortedQMapId].FirstOrDefault();
							var firstPos = firstMg.MatchPositions.FirstOrDefault();

							// For a reverse match, the query coordinate is measured from the far
							// end of the map. This is the distance from the left of the flipped
							// map.
							var dupFirstPos = q.Length - firstPos.QryPosition;
							var rMatchStartPos = firstPos.RefPosition * this.PixelsPerBase + refmvm.XDisplayPosition;

							// Example: RefPosition 5000, PixelsPerBase 0.01 and reference x 50
							// give rMatchStartPos 100. With "+" and QryPosition 1000, the start is
							// 100 - 10 = 90. With "-" and q.Length 3000, dupFirstPos is 2000 and
							// the start is 80.
							dupQStartPos = firstMg.Orientation == "+"
								? rMatchStartPos - firstPos.QryPosition * this.PixelsPerBase
								: rMatchStartPos - dupFirstPos * PixelsPerBase;

							// Keeps the smallest left x of any placed query, including starts left
							// of the reference.
							this.StickedOutQryLeftEdge = Math.Min(this.StickedOutQryLeftEdge, dupQStartPos);
							// Asks for the first free row from row 0 for this span. The y position
							// then follows from that row.
							rowId = GetNextRow(rowId, dupQStartPos, q, 1);
							dupYPos = yPos + rowId * yStep;
							DrawMatchesDuplicateQryMaps(dc, q,
								this.sameQryMatchGroupsByRefId[refId][sortedQMapId], dupQStartPos, dupYPos);
							// Resets the row search, so each query starts looking for space from
							// the top row.
							rowId = 0;
						}
					}
				}
			}

			return visual;
		}

		/// <summary>
		/// Draws the match edges for the same multi-anchor queries. The placement steps are
		/// identical to those in GetInnerMatchesDuplicateQryMapsVisual, so the edges land on the
		/// drawn map bodies only while the two copies stay the same.
		/// </summary>
		private DrawingVisual GetMatchEdgesDuplicateQMapsVisual()
		{
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				RowLengths.Clear();
				int rowId = 0;
				double dupQStartPos;
				double yPos = qYShift;
				if (qYShift < rYShift + this.MapHeight) { yPos = rYShift + 3 * this.MapHeight / 2; }
				MapViewModel refmvm;
				double yStep = yPos - rYShift;
				double dupYPos;
				Map q;
				var refIds = this.distinctRefMapIds == null || distinctRefMapIds.Count == 0
					? this.sameQryMatchGroupsByRefId.Keys.ToList()
					: this.distinctRefMapIds;
				MatchGroup firstMg = null;
				foreach (var refId in refIds)
				{
					refmvm = this.AllMapViewModels.FirstOrDefault(v => v.QryRefType == QueryReferenceType.Reference && v.Map.CMapId == refId);
					foreach (long sortedQMapId in this.sameQryMatchGroupsByRefId[refId].Keys)
					{
						q = QryCMap.Maps.FirstOrDefault(c => c.CMapId == sortedQMapId);
						if (MultiAnchorsQryIds.Contains(q.CMapId))
						{
							firstMg = this.sameQryMatchGroupsByRefId[refId][sortedQMapId].FirstOrDefault();
							var firstPos = firstMg.MatchPositions.FirstOrDefault();

							var dupFirstPos = q.Length - firstPos.QryPosition;
							var rMatchStartPos = firstPos.RefPosition * this.PixelsPerBase + refmvm.XDisplayPosition;

							dupQStartPos = firstMg.Orientation == "+"
								? rMatchStartPos - firstPos.QryPosition * this.PixelsPerBase
								: rMatchStartPos - dupFirstPos * PixelsPerBase;

							this.StickedOutQryLeftEdge = Math.Min(this.StickedOutQryLeftEdge, dupQStartPos);
							rowId = GetNextRow(rowId, dupQStartPos, q, 1);
							dupYPos = yPos + rowId * yStep;
							DrawMatchEdgesDuplicateQMaps(dc, q,
								this.sameQryMatchGroupsByRefId[refId][sortedQMapId], dupQStartPos, dupYPos);
							rowId = 0;
						}
					}
				}
			}

			return visual;
		}

		/// <summary>
		/// Groups the query view models by multi-anchor query id and stores the groups in
		/// dupQryVMs, then DrawLinkedDupQMaps draws them. The field is rebuilt on each call.
		/// </summary>
		private DrawingVisual GetDuplicateQryMapsVisual()
		{
			this.dupQryVMs = new Dictionary<long, List<MapViewModel>>();
			foreach (long qMapId in MultiAnchorsQryIds)
			{
				// Dictionary.Add throws if an id occurs twice in MultiAnchorsQryIds. An id with no
				// view models gets an empty list.
				dupQryVMs.Add(qMapId, AllMapViewModels
				.Where(mvm => mvm.QryRefType == QueryReferenceType.Query && mvm.Map.CMapId == qMapId).ToList());
			}

			var visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				DrawLinkedDupQMaps(dc, this.dupQryVMs);
			}
			return visual;
		}

		private DrawingVisual GetLassoVisual()
		{
			// Returns no visual when both lasso points are at the origin or no reference map is
			// selected.
			if (((lassoStart.X == 0 && lassoStart.Y == 0) && (lassoEnd.X == 0 && lassoEnd.Y == 0))
				|| SelectedRefMapId <= 0)
			{
				return null;
			}
			bool drawAsQryLasso = false;
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				// A drag that goes left or up turns on query-lasso colouring. Swap exchanges both
				// points in the fields, so later readers see the swapped order.
				if (lassoStart.X > lassoEnd.X || lassoStart.Y > lassoEnd.Y)
				{
					drawAsQryLasso = true;
					Swap(ref lassoStart, ref lassoEnd);
				}
				// The top and bottom bands trade the query and reference colours according to the
				// drag direction.
				var brush = drawAsQryLasso
					? this.topLassoGradientQryBrush
					: this.topLassoGradientRefBrush;
				var pen = drawAsQryLasso ? this.topLassoQryColorPen : this.topLassoRefColorPen;

				// The top band is 5 px tall and runs from lassoStart to the end x.
				dc.DrawRectangle(brush,
					pen,
					new Rect(lassoStart,
						new Point(lassoEnd.X, lassoStart.Y + 5)));

				brush = drawAsQryLasso
					? this.bottomLassoGradientRefBrush
					: this.bottomLassoGradientQryBrush;
				pen = drawAsQryLasso ? this.bottomLassoRefColorPen : this.bottomLassoQryColorPen;
				// The bottom band is the 5 px strip that ends at lassoEnd.
				dc.DrawRectangle(brush,
						pen,
						new Rect(new Point(lassoStart.X, lassoEnd.Y - 5), lassoEnd));

				//middle
				dc.DrawLine(lassoVertPen, lassoStart, new Point(lassoStart.X, lassoEnd.Y));
				// The two vertical lines close the sides of the lasso box.
				dc.DrawLine(lassoVertPen, new Point(lassoEnd.X, lassoStart.Y), lassoEnd);

				//Draw Match Map Distance
				double gX, gY;
				gX = lassoStart.X + (lassoEnd.X - lassoStart.X) / 2;
				// The distance text is centred horizontally. It sits half a map height above the
				// bottom edge for a query lasso, or above the top edge otherwise.
				gY = drawAsQryLasso ? lassoEnd.Y - (MapHeight / 2) : lassoStart.Y - (MapHeight / 2);
				var startX = Math.Abs(lassoEnd.X - lassoStart.X);
				// Converts the lasso width from pixels to bases. Example: 150 px at 0.01 pixels
				// per base shows "< 15,000 >".
				var mapDist = startX / PixelsPerBase;
				// Create the initial formatted text string.
				FormattedText formattedText = new FormattedText(String.Format("< {0:#,###0} >", mapDist),
					System.Globalization.CultureInfo.GetCultureInfo("en-us"),
					FlowDirection.LeftToRight,
					new Typeface("Arial"),
					this.FontSize, this.darkBlueBrush);

				Geometry geometry = formattedText.BuildGeometry(new Point(0, 0));

				// Uses the DrawingContext to draw the text.
				MapViewModel.ScaleTranslate(dc, this.TextXScale, 1, geometry, gX,
					gY, this.PenSize, false, brush, true);
			}

			return visual;
		}

		/// <summary>
		/// Snaps the lasso to reference labels and draws their ids and positions. It then finds the
		/// matching labels on the query under the lasso, and draws a trapezoid and the difference
		/// between the two spans.
		/// </summary>
		private DrawingVisual GetLabelLassoVisual()
		{
			// Uses the same no-lasso and no-selection guard as GetLassoVisual.
			if (((lassoStart.X == 0 && lassoStart.Y == 0) && (lassoEnd.X == 0 && lassoEnd.Y == 0))
				|| SelectedRefMapId <= 0)
			{
				return null;
			}
			double leftQryLabelPosition = 0, rightQryLabelPosition = 0;

			double leftRefTextX, rightRefTextX, posY;
			leftRefTextX = rightRefTextX = posY = 0;
			Point leftQryPoint = new Point(), leftRefPoint = new Point(), rightQryPoint = new Point(), rightRefPoint = new Point();

			double leftQryTextX = 0, rightQryTextX = 0;
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				// Orders the points by x only and writes them back to the fields. The y order is
				// left as the user dragged it.
				if (lassoStart.X > lassoEnd.X)
				{
					Swap(ref lassoStart, ref lassoEnd);
				}

				posY = lassoStart.Y < lassoEnd.Y ? lassoStart.Y - this.MapHeight / 2 : lassoEnd.Y - this.MapHeight / 2;
				var brush = darkGreenBrush;

				var tempRefMapdId = this.SelectedRefMapId <= 0 ? this.distinctRefMapIds.FirstOrDefault() : this.SelectedRefMapId;
				var refMap = this.RefCMap.Maps.FirstOrDefault(m => m.CMapId == tempRefMapdId);
				var refVM = this.AllMapViewModels.FirstOrDefault(vm => vm.QryRefType == QueryReferenceType.Reference && vm.Map.CMapId == tempRefMapdId);
				// Takes the first label, in list order, whose rounded position is greater than the
				// base under the lasso's left edge. Example: left x 100, reference x 50 and 0.01
				// pixels per base give base 5000.
				var leftRefLabel = refMap.ImmutableLabels.FirstOrDefault(l => Math.Round(l.RelPosition) > Math.Round((lassoStart.X - refVM.XDisplayPosition) / this.PixelsPerBase));
				// With no label inside the lasso on the left, nothing is drawn.
				if (leftRefLabel == null)
				{
					return null;
				}
				// Reference labels are drawn rotated by -90 degrees, 2.5 map heights above the
				// reference map.
				posY = refVM.YDisplayPosition - 2.5 * this.MapHeight;
				leftRefTextX = refVM.XDisplayPosition + (leftRefLabel.RelPosition * this.PixelsPerBase);
				FormattedText formattedText = new FormattedText(String.Format("{0} : {1:#,###0}", leftRefLabel.LabelId,
					leftRefLabel.RelPosition),
					System.Globalization.CultureInfo.GetCultureInfo("en-us"),
					FlowDirection.LeftToRight,
					new Typeface("Arial"),
					this.FontSize, brush);
				formattedText.SetFontStyle(FontStyles.Italic);

				Geometry geometry = formattedText.BuildGeometry(new Point(0, 0));
				MapViewModel.RotateScaleTranslate(dc, TextXScale, 1, geometry, leftRefTextX, posY, this.PenSize, brush, -90);

				// Takes the last label, in list order, whose rounded position is less than the
				// base under the lasso's right edge.
				var rightRefLabel = refMap.ImmutableLabels.LastOrDefault(l => Math.Round(l.RelPosition) < Math.Round((lassoEnd.X - refVM.XDisplayPosition) / this.PixelsPerBase));
				if (rightRefLabel == null)
				{
					return null;
				}
				rightRefTextX = refVM.XDisplayPosition + (rightRefLabel.RelPosition * this.PixelsPerBase);

				formattedText = new FormattedText(
					String.Format("{0} : {1:#,###0}", rightRefLabel.LabelId,
					rightRefLabel.RelPosition),
					System.Globalization.CultureInfo.GetCultureInfo("en-us"),
					FlowDirection.LeftToRight,
					new Typeface("Arial"),
					this.FontSize, brush);
				formattedText.SetFontStyle(FontStyles.Italic);

				geometry = formattedText.BuildGeometry(new Point(0, 0));

				MapViewModel.RotateScaleTranslate(dc, TextXScale, 1, geometry, rightRefTextX, posY, this.PenSize, brush, -90);
				// The snapped reference positions are stored only once both labels have been
				// found.
				this.StartLassoRefPosition = leftRefLabel.RelPosition;
				this.EndLassoRefPosition = rightRefLabel.RelPosition;

				var distMidPos = leftRefTextX + (rightRefTextX - leftRefTextX) / 2;
				posY = refVM.YDisplayPosition - 4 * this.MapHeight;
				// The reference span is the distance between the two snapped labels. It is drawn 4
				// map heights above the reference.
				var distInRef = Math.Abs(rightRefLabel.RelPosition - leftRefLabel.RelPosition);
				formattedText = new FormattedText(String.Format("< {0:#,###0} >", distInRef),
					System.Globalization.CultureInfo.GetCultureInfo("en-us"),
					FlowDirection.LeftToRight,
					new Typeface("Arial"),
					this.FontSize, brush);
				formattedText.SetFontStyle(FontStyles.Italic);
				geometry = formattedText.BuildGeometry(new Point(0, 0));
				MapViewModel.ScaleTranslate(dc, this.TextXScale, 1, geometry, distMidPos, posY, this.PenSize, false, brush, true);
				brush = Brushes.DodgerBlue;
				// A reference with no match groups yields no visual, so the labels drawn above are
				// discarded.
				if (!this.sameRefMatchGroups.ContainsKey(tempRefMapdId))
				{
					return null;
				}
				var refmgs = this.sameRefMatchGroups[tempRefMapdId];
				var qryMaps = refmgs.Where(mg => mg.RefMapId == tempRefMapdId).Select(mg => mg.QryMapId);
				var qryVMs = this.AllMapViewModels.Where(vm => vm.QryRefType == QueryReferenceType.Query && qryMaps.Contains(vm.Map.CMapId)).ToList();

				// start position drawing
				var qryVM = qryVMs.FirstOrDefault(vm => lassoStart.X >= vm.XDisplayPosition && lassoStart.X <= vm.XDisplayPosition + (vm.Map.Length * this.PixelsPerBase)
				&& Math.Abs(Math.Max(lassoStart.Y, lassoEnd.Y) - vm.YDisplayPosition) <= this.MapHeight);
				// The query chosen is the first whose horizontal span holds the lasso's left x and
				// whose y is within one map height of the lower lasso point. If no query
				// qualifies, the method returns null.
				if (qryVM == null)
				{
					return null;
				}

				// Keeps the match groups that contain an exact match at the left reference label
				// position.
				var nQs = refmgs.Where(
					mg => mg.MatchPositions.Any(p => p.RefPosition == leftRefLabel.RelPosition));
				var leftQryMatchgroup = nQs.FirstOrDefault(mg => mg.QryMapId == qryVM.Map.CMapId);
				if (leftQryMatchgroup != null)
				{
					// Reads the query position that is paired with the left reference label in
					// this group.
					leftQryLabelPosition = leftQryMatchgroup.MatchPositions.FirstOrDefault(p => p.RefPosition == leftRefLabel.RelPosition).QryPosition;
					var qryMap = this.QryCMap.Maps.FirstOrDefault(m => m.CMapId == leftQryMatchgroup.QryMapId);
					var qryL = qryMap.ImmutableLabels.FirstOrDefault(l => l.RelPosition == leftQryLabelPosition);
					// On a "-" match, the label x is mirrored across the map length. Example:
					// length 3000 and label 1000 place the label 2000 bases from the query's left
					// edge.
					leftQryTextX = leftQryMatchgroup.Orientation == "+"
						? qryVM.XDisplayPosition + (qryL.RelPosition * this.PixelsPerBase)
						: qryVM.XDisplayPosition + ((qryMap.Length - qryL.RelPosition) * this.PixelsPerBase);
					// The trapezoid corners sit on the reference's bottom edge and on the query's
					// top edge.
					leftRefPoint = new Point(leftRefTextX, refVM.YDisplayPosition + MapHeight / 2);
					leftQryPoint = new Point(leftQryTextX, qryVM.YDisplayPosition - MapHeight / 2);

					formattedText = new FormattedText(String.Format("{0} : {1:#,###0}", qryL.LabelId,
						qryL.RelPosition),
						System.Globalization.CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface("Arial"),
						this.FontSize, brush);
					formattedText.SetFontStyle(FontStyles.Italic);
					geometry = formattedText.BuildGeometry(new Point(0, 0));

					posY = qryVM.YDisplayPosition + 1.2 * this.MapHeight;
					// Query labels are drawn below the query. After the rotation, the text width
					// is added to y so the text hangs downward.
					MapViewModel.RotateScaleTranslate(dc, TextXScale, 1, geometry, leftQryTextX, posY + geometry.Bounds.Width, this.PenSize, brush, -90);
				}

				nQs = refmgs.Where(
					mg => mg.MatchPositions.Any(p => p.RefPosition == rightRefLabel.RelPosition));
				var rightQryMatchgroup = nQs.FirstOrDefault(mg => mg.QryMapId == qryVM.Map.CMapId);
				if (rightQryMatchgroup != null)
				{
					rightQryLabelPosition = rightQryMatchgroup.MatchPositions.FirstOrDefault(p => p.RefPosition == rightRefLabel.RelPosition).QryPosition;
					var qryMap = this.QryCMap.Maps.FirstOrDefault(m => m.CMapId == rightQryMatchgroup.QryMapId);
					var qryL = qryMap.ImmutableLabels.FirstOrDefault(l => l.RelPosition == rightQryLabelPosition);
					rightQryTextX = rightQryMatchgroup.Orientation == "+"
						? qryVM.XDisplayPosition + (qryL.RelPosition * this.PixelsPerBase)
						: qryVM.XDisplayPosition + ((qryMap.Length - qryL.RelPosition) * this.PixelsPerBase);
					rightRefPoint = new Point(rightRefTextX, refVM.YDisplayPosition + MapHeight / 2);
					rightQryPoint = new Point(rightQryTextX, qryVM.YDisplayPosition - MapHeight / 2);

					formattedText = new FormattedText(String.Format("{0} : {1:#,###0}", qryL.LabelId,
						qryL.RelPosition),
						System.Globalization.CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface("Arial"),
						this.FontSize, brush);

					formattedText.SetFontStyle(FontStyles.Italic);
					geometry = formattedText.BuildGeometry(new Point(0, 0));

					posY = qryVM.YDisplayPosition + 1.2 * this.MapHeight;
					MapViewModel.RotateScaleTranslate(dc, TextXScale, 1, geometry, rightQryTextX, posY + geometry.Bounds.Width, this.PenSize, brush, -90);
				}
				#region Draw trapezoid

				// The trapezoid and the distance comparison are drawn only when both lasso edges
				// found a matching query label.
				if (leftQryMatchgroup != null && rightQryMatchgroup != null)
				{
					// Builds path markup: move to the left reference point, go horizontally to the
					// right reference x, draw lines to the right and then the left query points,
					// and close the shape. InvariantCulture keeps the decimal separator as a
					// point.
					var path = string.Format(System.Globalization.CultureInfo.InvariantCulture, "M {0},{1}", leftRefPoint.X, leftRefPoint.Y);
					path += string.Format(System.Globalization.CultureInfo.InvariantCulture, "H {0} L {1},{2}", rightRefPoint.X, rightQryPoint.X, rightQryPoint.Y);
					path += string.Format(System.Globalization.CultureInfo.InvariantCulture, " L {0},{1} Z", leftQryPoint.X, leftQryPoint.Y);
					geometry = Geometry.Parse(path);
					dc.DrawGeometry(lassoLabelPen.Brush, lassoLabelPen, geometry);

					// The query span is taken from the paired query label positions, not from
					// screen x.
					var mapDist = Math.Abs(rightQryLabelPosition - leftQryLabelPosition);

					var gX = leftQryTextX + (rightQryTextX - leftQryTextX) / 2;
					posY = qryVM.YDisplayPosition + 1.5 * this.MapHeight;
					// Create the initial formatted text string.
					formattedText = new FormattedText(String.Format("< {0:#,###0} >", mapDist),
						System.Globalization.CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface("Arial"),
						this.FontSize, qryColorBrush);
					formattedText.SetFontStyle(FontStyles.Italic);
					geometry = formattedText.BuildGeometry(new Point(0, 0));
					MapViewModel.ScaleTranslate(dc, this.TextXScale, 1, geometry, gX, posY + this.MapHeight / 3, this.PenSize, false, qryColorBrush, true);

					// Draw Difference
					var diff = distInRef - mapDist;
					// A reference span longer than the query span shows in orange-red, otherwise
					// in dark green. Example: distInRef 12000 and mapDist 11500 give "| 11,500  -
					// 12,000 | = 500" in orange-red.
					brush = diff > 0 ? orangeRedBrush : darkGreenBrush;
					posY = posY + 1.25 * this.MapHeight;
					var diffFormat = new FormattedText(String.Format("| {0:#,###0}  -  {1:#,###0} | = {2:#,###0}",
						mapDist, distInRef, Math.Abs(diff)),
						System.Globalization.CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface("Arial"), this.FontSize,
						brush);
					diffFormat.SetFontStyle(FontStyles.Italic);

					geometry = diffFormat.BuildGeometry(new Point(0, 0));
					MapViewModel.ScaleTranslate(dc, this.TextXScale, 1, geometry, gX, posY, this.PenSize, false, brush, true);
				}
				#endregion Draw trapezoid
			}
			// The visual is returned only if every lookup succeeded. The query labels and the
			// trapezoid may still be missing when either side had no match.
			return visual;
		}
	}
}
