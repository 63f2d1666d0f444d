using System.Windows.Media;

namespace Models
{
    /// <summary>
    /// Shape of one structural variant, spanning a reference label range and a query label range.
    /// </summary>
    public class Polygon
    {
        /// <summary>
        /// XMap Id that forms the SV
        /// </summary>
        public long XMapId;

        public long RefMapId;

        public long QryMapId;

        /// <summary>
        /// Start Label Id
        /// </summary>
        public long RefStartLabelId;

        /// <summary>
        /// End Label Id
        /// </summary>
        public long RefEndLabelId;    

        /// <summary>
        /// Start Label Position
        /// </summary>
        public double RefStartLabelPosition;

        /// <summary>
        /// End Label Position
        /// </summary>
        public double RefEndLabelPosition;

        public long QryStartLabelId;

        public long QryEndLabelId;

        public double QryStartLabelPosition;

        public double QryEndLabelPosition;

        /// <summary>
        /// Structure variation type
        /// </summary>
        public StructVariantType StructVarType;

        public Color Color;
    }
}
