/*
 * Builds the multi-sample view from an xmap in the query-anchor-query arrangement and saves or
 * restores its state as JSON files named by the xmap file's MD5 hash. Loading follows the same
 * path as the multi-anchor factory, but uses a narrower query margin for a single query track and
 * takes a default anchor from the lowest reference id. SerializeSV copies anchor ids, the SMap
 * path and selected structural variants into the factory itself and writes it, plus a separate
 * cytoband file. Read restores a factory and rejects files older than CurrentJsonFileVersion.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using NetJSON;

using Models;
using Utility;

namespace ViewModels {
    public class XmapperVerticesMultiSamplesFactory: XmapperVerticesFactory {
        #region Members
        /// <summary>
        /// Written into each saved file; Read returns null for anything lower, so raising it
        /// invalidates existing JSON.
        /// </summary>
        public const float CurrentJsonFileVersion = 2.6f;
        /// <summary>
        /// Query margin used for a single query track; otherwise the margin is 1.
        /// </summary>
        private readonly double qryToQryMargin = 0.9;
        #endregion

        #region Json fields
        public float Version { get; set; }
        /// <summary>
        /// Returns the stored list when SerializeSV or deserialization has set one, else a fresh
        /// copy from the model.
        /// </summary>
        public List<long> XmapAnchorIds {
            get {
                if (xmapAnchorIds != null) {
                    return xmapAnchorIds;
                }
                return xmapperVerticesModel.XmapAnchorIds.ToList();
            }
            set {
                xmapAnchorIds = value;
            }
        }
        public string SMap1 { get; set; }
        public List<SVModel> SVModels { get; set; }
        public List<BEDModel> CytoBands;
        private List<long> xmapAnchorIds;
        #endregion

        #region Methods
        /// <summary>
        /// This should be done right after reading Xmap1. If user click yes to delete, this should be executed first to count
        /// how many row smap rows need to be read. 
        /// </summary>
        public bool LoadBedCMapXMap(string xmap1) {
            // True means the model returned a non-empty error message.
            string errorMessage = xmapperVerticesModel.LoadBedCMapXMap(xmap1);
            return !string.IsNullOrEmpty(errorMessage);
        }
        public override bool ProcessXmap1(string _xmap1, int anchorId, bool singleQryTrack, ReloadXmap1 reLoadXmap1) {
            SelectedAnchorMapId = anchorId;
            // The margin is set before loading because InitLayout reads HorizontalQryMapMargin.
            HorizontalQryMapMargin = singleQryTrack ? qryToQryMargin : 1;
            return loadViewModelAndBackgroundVisualLayout1(_xmap1, reLoadXmap1);
        }        
        private bool loadViewModelAndBackgroundVisualLayout1(string xmapFile, ReloadXmap1 reLoadXmap1) {

            string errorMessage;

            if (xmapperVerticesModel.Xmap == null || (xmapFile != null && reLoadXmap1 == ReloadXmap1.True)) {
                errorMessage = xmapperVerticesModel.LoadBedCMapXMap(xmapFile);
                // set regMapId to min to compute list of matches
                if (SelectedAnchorMapId == 1 && xmapperVerticesModel.Xmap.UnFilteredMatchGroups.Any()) {
                    // Only the value 1 is replaced, e.g. reference ids 3, 7 and 12 give 3; this
                    // runs before the error check below.
                    SelectedAnchorMapId = (int)(xmapperVerticesModel.Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Min());
                }
                // Returns true only for a "No matches found" error; other errors go on to
                // filtering.
                if (!string.IsNullOrEmpty(errorMessage) && errorMessage.Contains("No matches found")) {
                    return true;
                }
            }

            // The rest matches the multi-anchor loader except for the QueryAnchorQuery background.
            xmapperVerticesModel.Xmap.MatchGroups.Clear();
            List<long> refIdsToLoad = xmapperVerticesModel.MultiAnchorsRefIds;
            if (refIdsToLoad == null)
                refIdsToLoad = xmapperVerticesModel.Xmap.UnFilteredMatchGroups.Select(mg => mg.RefMapId).Distinct().ToList();
            var filteredMatchGroups = xmapperVerticesModel.FilterMatchgroups(
                xmapperVerticesModel.Xmap.UnFilteredMatchGroups,
                Confidence,
                SelectedAnchorMapId,
                refIdsToLoad,
                AnchorStartCoord,
                AnchorEndCoord
                );
            foreach (var mg in filteredMatchGroups) {
                xmapperVerticesModel.Xmap.MatchGroups.Add((MatchGroup)mg.Clone());
            }

            xmapperVerticesModel.InitLayout(
                Width,
                Height,
                VerticalMapMargin,
                HorizontalRefMapMargin,
                HorizontalQryMapMargin,
                FontSize,
                PenSize,
                TextXScale,
                TextYScale,
                MinFPFNSpacing,
                ShowAllQueryLabels,
                ShowVerticalLayout);


            xmapperVerticesModel.InitHelperCollections();
            xmapperVerticesModel.SetBackgroundVisual1(MultiTrackLayout.QueryAnchorQuery);

            return false;
        }

        #region Serialization
        public void SerializeSV(string xmap1, string jsonDir) {
            
            // Copies the ids into the backing field so the serialized value no longer depends on
            // the model.
            xmapAnchorIds = xmapperVerticesModel.XmapAnchorIds.ToList();

            SMap1 = xmapperVerticesModel.SMap1;
            if (!string.IsNullOrEmpty(SMap1)) {
                // Only the first SV map is used, and only types whose name contains insertion,
                // deletion or inversion (case-sensitive) are kept.
                SVModels = xmapperVerticesModel.SVMaps[0].SVModels.Where(sv => sv.Type.Contains("insertion") || sv.Type.Contains("deletion") || sv.Type.Contains("inversion")).ToList();
            }

            // Naming by the xmap's content hash maps the same file to the same JSON whatever its
            // path.
            string xmapMd5 = Crypto.GetMD5HashFromFile(xmap1);
            string xmapSmapFilename = Path.Combine(jsonDir, xmapMd5 + "_xmap.json");
            save(xmapSmapFilename);


            // Cytobands go to a separate file only when the model has them.
            CytoBands = xmapperVerticesModel.CytoBands;
            if (CytoBands != null) {
                saveCytoBandsJson(xmap1, jsonDir);
            }
        }
        private void save(string filename) {

            // File.CreateText overwrites an existing file; Version is stamped just before
            // serializing so every saved file carries the current version.
            using (StreamWriter sw = File.CreateText(filename)) {
                Version = CurrentJsonFileVersion;
                NetJSON.NetJSON.Serialize(this, sw);
            }
        }
        private void saveCytoBandsJson(string xmap1, string jsonDir) {
            string filename = Path.Combine(jsonDir, Crypto.GetMD5HashFromFile(xmap1) + "_cyto.json");

            var cytoBandsJson = new CytoBandsJson();
            var cytoBandsJsonCollection = new List<ChromCytoBand>();
            // Cytobands are regrouped per chromosome into parallel arrays: chr1 bands 0-100 and
            // 100-200 plus chr2 0-50 give two entries, chr1 with starts [0,100] and ends
            // [100,200]. Order within each array follows the input order.
            foreach (var chrId in CytoBands.Select(c => c.Chrom).Distinct()) {
                var chromCytoBand = new ChromCytoBand() {
                    Chrom = chrId,
                    ChromeStarts = CytoBands.Where(c => c.Chrom == chrId).Select(c => c.ChromeStart).ToArray(),
                    ChromeEnds = CytoBands.Where(c => c.Chrom == chrId).Select(c => c.ChromeEnd).ToArray(),
                    ItemRgbs = CytoBands.Where(c => c.Chrom == chrId).Select(c => c.ItemRgb).ToArray()
                };

                cytoBandsJsonCollection.Add(chromCytoBand);
            }

            cytoBandsJson.ChromCytoBands = cytoBandsJsonCollection.ToArray();
            // Only the cytoband object is serialized; the Version set in save stays on the
            // factory.
            save(cytoBandsJson, filename);
        }
        private void save(CytoBandsJson cytoBandsJson, string filename) {
            using (StreamWriter sw = File.CreateText(filename)) {
                Version = CurrentJsonFileVersion;
                NetJSON.NetJSON.Serialize(cytoBandsJson, sw);
            }
        }
        /// <summary>
        /// Returns null for files written with an older version: 2.5 is rejected, 2.6 accepted.
        /// </summary>
        public static XmapperVerticesMultiSamplesFactory Read(string filename) {
            using (StreamReader sw = File.OpenText(filename)) {
                var obj = NetJSON.NetJSON.Deserialize<XmapperVerticesMultiSamplesFactory>(sw);
                if (obj.Version < CurrentJsonFileVersion)
                    return null;
                return obj;
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// One chromosome's bands, with index i in each array describing the same band.
    /// </summary>
    public class ChromCytoBand {
        public string Chrom { get; set; }
        public long[] ChromeStarts { get; set; }
        public long[] ChromeEnds { get; set; }
        public string[] ItemRgbs { get; set; }
    }
    // using transposed the collection to keep the file size lower
    public class CytoBandsJson {
        public ChromCytoBand[] ChromCytoBands { get; set; }
    }
}
