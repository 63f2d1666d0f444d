/*
 * Loads an xmap file into an AlignMapperVerticesModel, lays out its match groups, and can write
 * the model's label vertex lists to text files beside the xmap. ProcessXmap2 takes an anchor map
 * id from the file name and passes it with this object's Confidence and SortConfidence to
 * AsyncLaunchWorkerLayout1. That method sets stretch and alignment flags on the model and then
 * runs the load and layout directly. The public fields act as settings that are read only when the
 * layout runs, so they must be set before ProcessXmap2 or AsyncLaunchWorkerLayout1 is called. The
 * layout methods return false on success and true on failure.
 */
using Models;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
namespace ViewModels
{
    public class AlignMapperVerticesFactory
    {
        /// <summary>
        /// Of the three patterns, only pattern3 is read in this class, by getMapId.
        /// </summary>
        private readonly Regex pattern1, pattern2, pattern3;        
        public bool SortConfidence;
        public float Confidence;
        public double AnchorStartCoord;
        /// <summary>
        /// The default of positive infinity is larger than any finite coordinate passed to
        /// FilterMatchgroups as the end bound.
        /// </summary>
        public double AnchorEndCoord = double.PositiveInfinity;
        public long SelectedAnchorMapId { get; set; }
        /// <summary>
        /// The margin, pen, text, font, label and size fields below are passed unchanged to
        /// InitLayout, so a change takes effect at the next layout.
        /// </summary>
        public double VerticalMapMargin = 1.5;
        public double HorizontalMapMargin = 1;
        public string XmapDirectory { get { return Path.GetDirectoryName(XmapFile); } }
        public double PenSize = 0.025;
        public double TextXScale = 1;
        public double TextYScale = 1;
        public double FontSize = 14;
        public bool ShowAllQueryLabels = true;
        public int RefMapHeight = 150;
        public int Width = 1928;
        public int Height = 1062;
        public string XmapFile;
        public string XmapError;

        public bool Stretch, ShowCoverage ;
        public AlignMapperVerticesModel alignMapperVerticesModel;
        public AlignMapperVerticesFactory()
        {
            TextXScale = 1;
            TextYScale = 1;
            pattern1 = new Regex(@"(.+contig)(\d*)[\w_-]*$");
            pattern2 = new Regex(@"^(.+)(_contig)(\d*)([\w_-]*)$");
            pattern3 = new Regex(@"^(.+contig)(\d+)([\w_-]*)$");
            alignMapperVerticesModel = new AlignMapperVerticesModel();
        }

        private long getMapId(string xmapFile)
        {
            if (string.IsNullOrEmpty(xmapFile))
                return 0;
            // The greedy group ends at the last "contig" that is followed by digits, so
            // "a_contig3_contig45_x" gives "45". A name with no digits after "contig" does not
            // match, the group value is empty, and the id is 0. A digit run too long for a long
            // makes long.Parse throw an OverflowException.
            var mapIdString = pattern3.Match(Path.GetFileNameWithoutExtension(xmapFile)).Groups[2].Value;
            if (!string.IsNullOrEmpty(mapIdString))
                return long.Parse(mapIdString);
            return 0;
        }

        /// <summary>
        /// Extracts selectedAnchorMapId from xmap2. Then calls AsyncLaunchWorkerLayout1.
        /// </summary>
        /// <param name="xmap2"></param>
        public void ProcessXmap2(string xmap2, MoleculeAlignment moleculeAlignment, StretchMatches stretchMatches, StretchMatchgroups stretchMatchgroups, bool testMode)
        {
            // The id is stored in SelectedAnchorMapId so that FilterMatchgroups can read it later
            // during the load.
            SelectedAnchorMapId = getMapId(xmap2);
            AsyncLaunchWorkerLayout1(xmap2, SelectedAnchorMapId, Confidence, moleculeAlignment, stretchMatches, stretchMatchgroups,
                SortConfidence, testMode);
        }
        /// <summary>
        /// Sets the stretch and alignment options of alignMapperVerticesModel, then computes the layout.
        /// </summary>
        /// <param name="fileName"></param>
        public void AsyncLaunchWorkerLayout1(string fileName, long anchorId, float confidence, MoleculeAlignment moleculeAlignment, StretchMatches stretchMatches, StretchMatchgroups stretchMatchgroups,
            bool sortConfidence = false, bool testMode = false)
        {
            alignMapperVerticesModel.SortConfidence = sortConfidence;
            // Pack aligns neither the start nor the end, Left aligns the match group start, and
            // Right aligns the match group end. Any other value leaves the model's flags as they
            // were from the last call, and the layout still runs.
            switch (moleculeAlignment)
            {
                case MoleculeAlignment.Pack:
                    alignMapperVerticesModel.StretchMatches = stretchMatches == StretchMatches.On;
                    alignMapperVerticesModel.StretchMatchgroup = stretchMatchgroups == StretchMatchgroups.On;
                    alignMapperVerticesModel.AlignMatchgroupStart = false;
                    alignMapperVerticesModel.AlignMatchgroupEnd = false;
                    break;
                case MoleculeAlignment.Left:
                    alignMapperVerticesModel.StretchMatches = stretchMatches == StretchMatches.On;
                    alignMapperVerticesModel.StretchMatchgroup = stretchMatchgroups == StretchMatchgroups.On;
                    alignMapperVerticesModel.AlignMatchgroupStart = true;
                    alignMapperVerticesModel.AlignMatchgroupEnd = false;
                    break;
                case MoleculeAlignment.Right:
                    alignMapperVerticesModel.StretchMatches = stretchMatches == StretchMatches.On;
                    alignMapperVerticesModel.StretchMatchgroup = stretchMatchgroups == StretchMatchgroups.On;
                    alignMapperVerticesModel.AlignMatchgroupStart = false;
                    alignMapperVerticesModel.AlignMatchgroupEnd = true;
                    break;
                default:
                    break;
            }

            // This runs in the calling thread and returns only after the load and layout finish.
            computeAllVisualsLayout1(fileName, testMode);
        }
        private bool computeAllVisualsLayout1(string xmapFile, bool testMode)
        {
            try
            {
                return loadViewModelAndBackgroundVisualLayout1(xmapFile, !string.IsNullOrEmpty(xmapFile), testMode);
            }
            catch (System.Exception)
            {
            }
            // Any exception while loading or laying out is reported as true, the same value as a
            // failed load.
            return true;
        }
        private bool loadViewModelAndBackgroundVisualLayout1(string xmapFile, bool loadXMap, bool testMode)
        {
            // The load is always asked for a single confidence.
            bool singleConfidence = true;
            string xmapLoadError = null;
                xmapLoadError = alignMapperVerticesModel.LoadBedCMapXMap(xmapFile, singleConfidence);
            // A "No matches found" error is tolerated, so an xmap with no matches still gets a
            // background and an empty layout. Any other error stops the load before the model is
            // changed further.
            if (!string.IsNullOrEmpty(xmapLoadError) && !xmapLoadError.Contains("No matches found"))
            {
                return true;
            }
            //Span nulls are expected for xmaps with 0 matches.
            alignMapperVerticesModel.ResetBackgroundRectangle();
            // The steps below must stay in this order: filtering, then layout sizing, then the
            // helper collections and the background. This filter uses the factory's Confidence and
            // anchor range, not the confidence parameter of AsyncLaunchWorkerLayout1.
            alignMapperVerticesModel.FilterMatchgroups(Confidence, AnchorStartCoord, AnchorEndCoord, SelectedAnchorMapId);
            alignMapperVerticesModel.InitLayout(Width, Height, VerticalMapMargin, HorizontalMapMargin, FontSize, PenSize, TextXScale, TextYScale, ShowAllQueryLabels, RefMapHeight);
            // This passes the factory's SortConfidence field. AsyncLaunchWorkerLayout1 copied its
            // own sortConfidence argument to the model, and ProcessXmap2 supplies the same field
            // for both.
            alignMapperVerticesModel.InitHelperCollections1(SortConfidence, testMode);
            alignMapperVerticesModel.SetBackgroundVisual();
            return false;
        }
        public void SetGLViewModel2(GLMap qryMap, bool testMode)
        {
            alignMapperVerticesModel.SetGLViewModel2(qryMap, testMode);
        }
        /// <summary>
        /// Each of the three redraw methods recomputes LabelVertices on the model and then writes
        /// them to the Packed, SortStart or SortEnd folder.
        /// </summary>
        private void reDrawPackedMatchesLayout1(long selectedAnchorMapId, string stretchType)
        {
            alignMapperVerticesModel.SetLabelsVertices();
            saveLabelVertices1(alignMapperVerticesModel.LabelVertices, selectedAnchorMapId, stretchType);
        }
        private void reDrawStartMatchesLayout1(long selectedAnchorMapId, string stretchType)
        {
            alignMapperVerticesModel.SetLabelsVertices();
            saveStartVertices1(alignMapperVerticesModel.LabelVertices, selectedAnchorMapId, stretchType);
        }
        private void reDrawEndMatchesLayout1(long selectedAnchorMapId, string stretchType)
        {
            alignMapperVerticesModel.SetLabelsVertices();
            saveEndVertices1(alignMapperVerticesModel.LabelVertices, selectedAnchorMapId, stretchType);
        }
        private void saveLabelVertices1(List<System.Tuple<float, float>> labelVertices, long selectedAnchorMapId, string stretchType)
        {
            // A null or empty list leaves the disk untouched: no folder is created, and an earlier
            // file is kept.
            if (labelVertices == null || labelVertices.Count == 0)
                return;
            // Example: XmapFile "C:\data\s_contig5.xmap" with stretchType "On" gives the file
            // "C:\data\On\Packed\s_contig5_LabelsVertices.txt".
            var packedDirectory = XmapDirectory + "\\" + stretchType + "\\Packed";
            if (!Directory.Exists(packedDirectory))
                Directory.CreateDirectory(packedDirectory);
            var labelsFileName = Path.Combine(packedDirectory, Path.GetFileNameWithoutExtension(XmapFile) +
                "_LabelsVertices.txt");
            // File.CreateText replaces any existing file, so each save keeps only the latest
            // vertices.
            using (TextWriter writer = File.CreateText(labelsFileName))
                foreach (var label in labelVertices)
                {
                    // Each line holds one vertex as x, a tab, then y. string.Format uses the
                    // current culture, so the decimal separator follows the machine's locale.
                    writer.WriteLine(string.Format("{0}\t{1}", label.Item1, label.Item2));
                }
        }
        private void saveStartVertices1(List<System.Tuple<float, float>> labelVertices, long selectedAnchorMapId, string stretchType)
        {
            if (labelVertices == null || labelVertices.Count == 0)
                return;
            // This is the same layout as the packed save, under SortStart with the suffix
            // "_StartVertices.txt".
            var packedDirectory = XmapDirectory + "\\" + stretchType + "\\SortStart";
            if (!Directory.Exists(packedDirectory))
                Directory.CreateDirectory(packedDirectory);
            var labelsFileName = Path.Combine(packedDirectory, Path.GetFileNameWithoutExtension(XmapFile) +
                "_StartVertices.txt");
            using (TextWriter writer = File.CreateText(labelsFileName))
                foreach (var label in labelVertices)
                {
                    writer.WriteLine(string.Format("{0}\t{1}", label.Item1, label.Item2));
                }
        }
        private void saveEndVertices1(List<System.Tuple<float, float>> labelVertices, long selectedAnchorMapId, string stretchType)
        {
            if (labelVertices == null || labelVertices.Count == 0)
                return;
            // This is the same layout as the packed save, under SortEnd with the suffix
            // "_EndVertices.txt".
            var packedDirectory = XmapDirectory + "\\" + stretchType + "\\SortEnd";
            if (!Directory.Exists(packedDirectory))
                Directory.CreateDirectory(packedDirectory);
            var labelsFileName = Path.Combine(packedDirectory, Path.GetFileNameWithoutExtension(XmapFile) +
                "_EndVertices.txt");
            using (TextWriter writer = File.CreateText(labelsFileName))
                foreach (var label in labelVertices)
                {
                    writer.WriteLine(string.Format("{0}\t{1}", label.Item1, label.Item2));
                }
        }
    }
}
