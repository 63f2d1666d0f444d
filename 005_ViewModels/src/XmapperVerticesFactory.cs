/*
 * Abstract base holding an xmap path, layout and drawing settings, and the XmapperVerticesModel
 * that produces multi-sample GLModel3 views. Subclasses supply ProcessXmap1, and
 * GetMultiSamplesGLModel3 forwards to the model that the constructor creates.
 */
using System;
using Models;

namespace ViewModels
{
    public abstract class XmapperVerticesFactory
    {
        public XmapperVerticesFactory()
        {
            // Repeats the field initializers; the model is created here so GetMultiSamplesGLModel3
            // has one before any processing.
            TextXScale = 1.0;
            TextYScale = 1.0;
            xmapperVerticesModel = new XmapperVerticesModel();
        }

        public string XmapFile { get; set; }
        public float Confidence;
        public double AnchorStartCoord;
        /// <summary>
        /// Defaults to positive infinity, while AnchorStartCoord defaults to 0.
        /// </summary>
        public double AnchorEndCoord = Double.PositiveInfinity;
        public double VerticalMapMargin = 1.5; // multiples of MolHeight
        public double PenSize = .00025;
        public double TextXScale = 1.0;
        public double TextYScale = 1.0;
        public double FontSize= 2.0;
        public int RefMapHeight = 150;
        public int Width = 1928;
        public int Height = 1062;
       
        public double HorizontalRefMapMargin = 5.0;
        public double HorizontalQryMapMargin = 1.0;

        public float MinFPFNSpacing = 1450;
        public bool ShowAllQueryLabels = true;
        public string XmapError;
        public XmapperVerticesModel xmapperVerticesModel;
        public bool ShowCoverage;
        public bool ShowVerticalLayout;
        public int SelectedAnchorMapId { get; set; }

        public GLModel3 GetMultiSamplesGLModel3(int sampleId)
        {
            return xmapperVerticesModel.SetMultiSamplesGLViewModel3(sampleId); // returns 0-based
        }

        /// <summary>
        /// The result is an error flag: QueryAnchorQueryFactory builds a model only when this
        /// returns false.
        /// </summary>
        public abstract bool ProcessXmap1(string _xmap1, int anchorId, bool singleQryTrack, ReloadXmap1 reLoadXmap1);
    }
}
